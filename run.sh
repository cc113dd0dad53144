#!/usr/bin/env bash
# bash run.sh test           builds everything and runs all tests
# bash run.sh start <user>   builds and starts the program as that user
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

install() {
    local pkgs="mono-devel libmono-system-windows-forms4.0-cil libmono-system-componentmodel-composition4.0-cil
        libmono-system-data4.0-cil libmono-system-data-datasetextensions4.0-cil libmono-system-servicemodel4.0a-cil
        xvfb xauth netcat-openbsd" need="" p
    for p in $pkgs; do
        dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q "ok installed" || need="$need $p"
    done
    if [ -n "$need" ]; then
        local sudo=""; [ "$(id -u)" = 0 ] || sudo=sudo
        $sudo apt-get update -q
        DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -q $need
    fi
}

# 启动替身：SQL Server（端口 14330，数据目录 $1，建表并写入示例数据）与 PLC；退出时停止
standins() {
    mkdir -p "$1"
    dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 14330 "$1" AutoScale=Start/Sql/Schema.sql AutoScale=Start/Sql/SampleData.sql > "$1/sql.log" 2>&1 &
    pids="$!"
    dotnet stubs/Plc/bin/Debug/net10.0/Plc.dll Start/Xml/OpcServers.xml > "$1/plc.log" 2>&1 &
    pids="$pids $!"
    trap 'kill $pids 2>/dev/null' EXIT
    trap 'exit 1' INT TERM
    for i in $(seq 100); do grep -q listening "$1/sql.log" && return; sleep 0.2; done
    cat "$1/sql.log"; exit 1
}

# 在 X 服务器上运行（没有 DISPLAY 时用 Xvfb）
x() { if [ -n "$DISPLAY" ]; then "$@"; else xvfb-run -a -s "-screen 0 1280x800x24" "$@"; fi; }

case "$1" in
    test)
        install
        dotnet build Controller.sln
        rm -rf .run/test
        standins .run/test
        # MES 替身（端口见 AutoScale.DAL/example/App.config）
        dotnet stubs/Mes/bin/Debug/net10.0/Mes.dll 18733 > .run/test/mes.log 2>&1 &
        pids="$pids $!"
        for i in $(seq 50); do grep -q listening .run/test/mes.log && break; sleep 0.2; done
        x dotnet test tests/Tests.csproj --no-build
        ;;
    start)
        shift
        install
        dotnet build Controller.sln
        standins .run/db
        x mono Start/bin/Debug/net48/Start.exe "$@"
        ;;
    *)
        echo "usage: bash run.sh test | start <user>"; exit 2
        ;;
esac
