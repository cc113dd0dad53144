// Stand-in for the PLCs (a device). Usage: Plc <server list file>. For each <Server> of the file it
// listens on the server's Endpoint and keeps one tag per item NodeId (first value: the item's Init
// attribute, else false). It has no logic of its own: a PC-written item and the RealTime item it is
// read back from share one NodeId in the file, so a write shows on the read-back at once.
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;

// Builds one Plc per Server element, fills its tag table from the items, and starts a listener and
// an accept loop for each server, then keeps the process alive with an infinite delay. Each client
// runs on its own background thread. All reads and writes of the tag and subscription tables
// happen under a lock on the Plc. A changed set value is pushed to every connection subscribed to
// that tag.
foreach (var s in XDocument.Load(args.Length > 0 ? args[0] : "Start/Xml/OpcServers.xml").Root!.Elements("Server"))
{
    var plc = new Plc((string)s.Attribute("Num")!);
    foreach (var i in s.Descendants("Item"))
        plc.Tags.TryAdd((string)i.Attribute("NodeId")!, Plc.Norm((string?)i.Attribute("Init") ?? "false"));
    var listener = new TcpListener(IPEndPoint.Parse((string)s.Attribute("Endpoint")!));
    listener.Start();
    Console.WriteLine($"server {plc.Num} on {listener.LocalEndpoint}: {plc.Tags.Count} tags");
    _ = plc.Accept(listener);
}
await Task.Delay(Timeout.Infinite);

class Plc(string num)
{
    const string Help = """
        # One command a line; <tag> is an item's NodeId in the server list file.
        #   show [<prefix>]     list the tags (that start with <prefix>) and their values
        #   get <tag>           read a tag
        #   set <tag> <value>   write a tag, e.g. "set A_Call.Request true"; a bit takes true or false,
        #                       other tags a number (12, 1.5) or "text" in quotes
        #   sub <tag> ...       subscribe: the values now, then "value <tag> <value>" on each change
        # Items that share a NodeId share the tag: a PC write to Light.ACall is what RealTime handle 8 shows.
        # Each command is answered by one line "ok ..." or "err ...".
        """;

    public readonly string Num = num;
    public readonly Dictionary<string, string> Tags = new();
    readonly Dictionary<StreamWriter, HashSet<string>> subs = new();

    public async Task Accept(TcpListener listener)
    {
        while (true)
        {
            var c = await listener.AcceptTcpClientAsync();
            c.NoDelay = true;
            new Thread(() => Talk(c)) { IsBackground = true }.Start();
        }
    }

    void Talk(TcpClient c)
    {
        using var stream = c.GetStream();
        var r = new StreamReader(stream);
        var w = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
        lock (this) { subs[w] = new(); Send(w, $"# PLC stand-in, server {Num}; type help"); }
        try
        {
            for (string? line; (line = r.ReadLine()) != null;)
                lock (this) Send(w, Do(w, line.Trim()));
        }
        catch (IOException) { }
        lock (this) subs.Remove(w);
        c.Close();
    }

    string? Do(StreamWriter w, string line)
    {
        var p = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        string cmd = p.Length > 0 ? p[0] : "", tag = p.Length > 1 ? p[1] : "";
        switch (cmd)
        {
            case "": return null;
            case "help": return Help + "\nok";
            case "show": return string.Concat(Tags.Where(t => t.Key.StartsWith(tag)).Select(t => $"{t.Key} = {t.Value}\n")) + "ok";
            case "get": return Tags.TryGetValue(tag, out var v) ? $"ok {tag} {v}" : $"err unknown tag {tag}";
            case "sub":
                var unknown = new List<string>();
                foreach (var t in line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1))
                    if (Tags.TryGetValue(t, out var tv)) { subs[w].Add(t); Send(w, $"value {t} {tv}"); }
                    else unknown.Add(t);
                return unknown.Count == 0 ? "ok" : "err unknown tag " + string.Join(" ", unknown);
            case "set":
                if (!Tags.TryGetValue(tag, out var old)) return $"err unknown tag {tag}";
                var nv = Norm(p.Length > 2 ? p[2] : "");
                if (IsBit(old) != IsBit(nv)) return $"err {tag} takes " + (IsBit(old) ? "true or false" : "a number or \"text\"");
                if (nv != old)
                {
                    Tags[tag] = nv;
                    Console.WriteLine($"server {Num}: {tag} = {nv}");
                    foreach (var (sw, set) in subs)
                        if (set.Contains(tag)) Send(sw, $"value {tag} {nv}");
                }
                return $"ok {tag} {nv}";
            default: return "err unknown command; type help";
        }
    }

    public static string Norm(string v) => bool.TryParse(v, out var b) ? (b ? "true" : "false") : v;

    static bool IsBit(string v) => v is "true" or "false";

    static void Send(StreamWriter w, string? text)
    {
        if (text == null) return;
        try { w.WriteLine(text); } catch (Exception) { }
    }
}
