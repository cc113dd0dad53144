// Replacement of the PLC client wrapper library (outside code): configs, sessions, groups and
// subscriptions. ZJ and OPC UA servers alike talk to the PLC stand-in (stubs/Plc) over its text line
// protocol: "set <tag> <value>" and "sub <tag> ..." are answered by one "ok ..."/"err ..." line each,
// and "value <tag> <value>" lines bring the values of subscribed tags.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Event;

namespace Opc.Ua.Reference.Client.Event
{
    public delegate void ConnectCompleteEventHandler(bool Status);
    public delegate void ItemValuesEventHandler(Item[] ItemValues, object requestHandle);
    public delegate void HandshakeValueChangeEventHandler(int AttributeIndex, bool Value);
}

namespace Opc.Ua.Reference.Client.Event.ReceiveEvent
{
    public delegate void DeviceActionEventArgs(object ActionEventArgs, object requestHandle);
}

namespace Opc.Ua.Reference.Client
{
    /// <summary>Client settings of one server; the endpoint itself is read from the session's Server.</summary>
    public interface IOpcuaConfig { }

    public class ZJConfig : IOpcuaConfig
    {
        public ZJConfig(Server server) { }
    }

    public class OpcuaConfig : IOpcuaConfig
    {
        public OpcuaConfig(Server server) { }
    }

    public interface IOpcuaSession
    {
        event ConnectCompleteEventHandler ConnectComplete;
        void Create();
        IOpcuaGroup CreateGroup(List<Item> items, string groupName);
        IOpcuaGroup CreateGroup(Group group);
    }

    public interface IOpcuaGroup
    {
        List<Item> Items { get; }
        void AsyncWrite(Item[] items, object requestHandle);
        event ItemValuesEventHandler AsyncWriteComplete;
        event ItemValuesEventHandler AsyncReadComplete;
    }

    public interface IOpcuaSubscription { }

    public class ZJSession : IOpcuaSession
    {
        readonly Server server;
        volatile Link link; // the live connection; null while disconnected

        public event ConnectCompleteEventHandler ConnectComplete;

        public ZJSession(IOpcuaConfig config, Server server)
        {
            this.server = server;
        }

        /// <summary>Connects in the background and reconnects a second after a loss; raises ConnectComplete(true)
        /// after each connect, never on a loss. Subscriptions (and a group's AsyncReadComplete monitoring) end
        /// with the connection they were made on; the ConnectComplete handlers make them anew.</summary>
        public void Create()
        {
            if (server != null)
                new Thread(Run) { IsBackground = true }.Start();
        }

        void Run()
        {
            int colon = server.Endpoint.LastIndexOf(':');
            while (true)
            {
                var l = new Link();
                try
                {
                    l.Tcp = new TcpClient(server.Endpoint.Substring(0, colon), int.Parse(server.Endpoint.Substring(colon + 1))) { NoDelay = true };
                    var stream = l.Tcp.GetStream();
                    var reader = new StreamReader(stream);
                    l.Writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
                    link = l;
                    Guard(() => ConnectComplete?.Invoke(true));
                    for (string line; (line = reader.ReadLine()) != null;)
                        Guard(() => l.Receive(line));
                }
                catch (Exception) { }
                link = null;
                l.Tcp?.Close();
                l.Fail();
                Thread.Sleep(1000);
            }
        }

        static void Guard(Action a)
        {
            try { a(); } catch (Exception ex) { Console.Error.WriteLine(ex); }
        }

        internal Link Current => link ?? throw new InvalidOperationException("not connected to " + server?.Endpoint);

        public IOpcuaGroup CreateGroup(List<Item> items, string groupName) => new TagGroup(this, items, groupName);

        public IOpcuaGroup CreateGroup(Group group) => CreateGroup(group.Items, group.Name);
    }

    public class OpcuaSession : ZJSession
    {
        public OpcuaSession(IOpcuaConfig config, Server server, string name) : base(config, server) { }
    }

    /// <summary>Calls back with the values of the items: all of them once right after subscribing, then the
    /// changed ones. Each value is a copy of the configured item with Value, ResultID and StatusCode.</summary>
    public class ZJSubscription : IOpcuaSubscription
    {
        public ZJSubscription(IOpcuaSession session, List<Item> items, string name, ItemValuesEventHandler callback)
        {
            var link = ((ZJSession)session).Current;
            bool live = false;
            Item[] Read(IEnumerable<Item> of) => of.Select(i =>
            {
                var r = i.Clone();
                object v = null;
                r.ResultID = i.NodeId != null && link.Values.TryGetValue(i.NodeId, out v);
                r.Value = v;
                r.StatusCode = r.ResultID ? "Good" : "Bad";
                return r;
            }).ToArray();
            link.Changed += tag =>
            {
                var hit = items.Where(i => i.NodeId == tag).ToList();
                if (live && hit.Count > 0) callback(Read(hit), name);
            };
            var tags = items.Select(i => i.NodeId).Where(n => n != null).Distinct();
            link.Send("sub " + string.Join(" ", tags), ok => { live = true; callback(Read(items), name); });
        }
    }

    public class OpcuaSubscription : ZJSubscription
    {
        public OpcuaSubscription(IOpcuaSession session, List<Item> items, string name, ItemValuesEventHandler callback)
            : base(session, items, name, callback) { }
    }

    sealed class TagGroup : IOpcuaGroup
    {
        readonly ZJSession session;
        readonly string name;
        ItemValuesEventHandler read;
        ZJSubscription monitor;

        public List<Item> Items { get; }

        public event ItemValuesEventHandler AsyncWriteComplete;

        /// <summary>The group monitors its items from the first handler on: all values once, then each change.</summary>
        public event ItemValuesEventHandler AsyncReadComplete
        {
            add { read += value; if (monitor == null) monitor = new ZJSubscription(session, Items, name, (v, h) => read?.Invoke(v, h)); }
            remove { read -= value; }
        }

        internal TagGroup(ZJSession session, List<Item> items, string name)
        {
            this.session = session;
            Items = items;
            this.name = name;
        }

        /// <summary>Writes each item's Value; an item without NodeId is found by ClientHandle among the group's
        /// Items; null slots are skipped. AsyncWriteComplete gets one result per item and the caller's handle.</summary>
        public void AsyncWrite(Item[] items, object requestHandle)
        {
            var link = session.Current;
            var results = items.Where(i => i != null).Select(i =>
            {
                var r = ((i.NodeId == null ? Items.FirstOrDefault(g => g.ClientHandle == i.ClientHandle) : null) ?? i).Clone();
                r.Value = i.Value;
                r.StatusCode = "Bad";
                return r;
            }).ToArray();
            int left = results.Length + 1;
            void Done()
            {
                if (Interlocked.Decrement(ref left) == 0) AsyncWriteComplete?.Invoke(results, requestHandle);
            }
            foreach (var r in results)
            {
                if (r.NodeId == null) { Done(); continue; }
                link.Send("set " + r.NodeId + " " + Link.Format(r.Value), ok =>
                {
                    r.ResultID = ok;
                    r.StatusCode = ok ? "Good" : "Bad";
                    Done();
                });
            }
            Done();
        }
    }

    /// <summary>One connection to the PLC: the queue of commands awaiting their reply and the last value of each tag.</summary>
    sealed class Link
    {
        internal TcpClient Tcp;
        internal StreamWriter Writer;
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        internal event Action<string> Changed;
        readonly Queue<Action<bool>> replies = new Queue<Action<bool>>();

        internal void Send(string line, Action<bool> reply)
        {
            lock (this)
            {
                replies.Enqueue(reply);
                try { Writer.WriteLine(line); } catch (IOException) { Tcp.Close(); }
            }
        }

        internal void Receive(string line)
        {
            if (line.StartsWith("value "))
            {
                var p = line.Split(new[] { ' ' }, 3);
                var v = Parse(p.Length > 2 ? p[2] : "");
                if (Values.TryGetValue(p[1], out var old) && Equals(old, v)) return;
                Values[p[1]] = v;
                Changed?.Invoke(p[1]);
            }
            else if (line.StartsWith("ok") || line.StartsWith("err"))
            {
                Action<bool> reply;
                lock (this) reply = replies.Dequeue();
                reply(line.StartsWith("ok"));
            }
        }

        internal void Fail()
        {
            Action<bool>[] left;
            lock (this) { left = replies.ToArray(); replies.Clear(); }
            foreach (var reply in left) reply(false);
        }

        /// <summary>true/false = bool, 12 = int, 1.5 = double, "text" (or anything else) = string.</summary>
        internal static object Parse(string s)
        {
            if (s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"') return s.Substring(1, s.Length - 2);
            if (bool.TryParse(s, out var b)) return b;
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)) return i;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return d;
            return s;
        }

        internal static string Format(object v) =>
            v is string s ? "\"" + s + "\""
            : v is bool b ? (b ? "true" : "false")
            : v is double || v is float ? Convert.ToDouble(v).ToString("0.0###############", CultureInfo.InvariantCulture)
            : Convert.ToString(v, CultureInfo.InvariantCulture);
    }
}
