#!/usr/bin/env bash
# bash run.sh test           builds everything and runs all tests
# bash run.sh start [args]   builds and starts the program
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

install() {
    local pkgs="mono-devel libmono-system-windows-forms4.0-cil libmono-system-componentmodel-composition4.0-cil
        libmono-system-data4.0-cil libmono-system-data-datasetextensions4.0-cil libmono-system-servicemodel4.0a-cil
        xvfb xauth" need="" p
    for p in $pkgs; do
        dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q "ok installed" || need="$need $p"
    done
    if [ -n "$need" ]; then
        local sudo=""; [ "$(id -u)" = 0 ] || sudo=sudo
        $sudo apt-get update -q
        DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -q $need
    fi
}

# 在 X 服务器上运行（没有 DISPLAY 时用 Xvfb）
x() { if [ -n "$DISPLAY" ]; then "$@"; else xvfb-run -a -s "-screen 0 1280x800x24" "$@"; fi; }

case "$1" in
    test)
        install
        dotnet build Controller.sln
        x dotnet test tests/Tests.csproj --no-build
        ;;
    start)
        shift
        install
        dotnet build Controller.sln
        x mono Start/bin/Debug/net48/Start.exe "$@"
        ;;
    *)
        echo "usage: bash run.sh test | start [args]"; exit 2
        ;;
esac
