// Stand-in for SQL Server (for the project's tests and start): entry point and TDS 7.4 protocol.
// Usage: SqlServer <port> <dataFolder> [<database>=<script.sql> ...]
// Creates/updates the given databases by running the scripts, then listens on 127.0.0.1:<port>
// and serves each client connection on its own thread: PRELOGIN (no TLS), LOGIN7, SQL batches,
// RPC sp_executesql and transaction-manager requests, answering with TDS tokens.
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using SqlServerStandIn;

// Runs each named database's script batch by batch, split at GO lines, then gives every accepted
// socket its own TdsConn on a background thread. TdsConn rebuilds messages from packets,
// dispatches on the message type and passes Session output through an ISink: Out turns it into one
// reply of TDS tokens, while NullSink drops it during setup. The later handlers rely on the
// session that Login opens.
if (args.Length < 2) { Console.Error.WriteLine("usage: SqlServer <port> <dataFolder> [<database>=<script.sql> ...]"); return 2; }
int port = int.Parse(args[0]);
Session.Folder = Path.GetFullPath(args[1]);
Directory.CreateDirectory(Session.Folder);
Session.CreateDb("master");
foreach (var a in args.Skip(2))
{
    int eq = a.IndexOf('=');
    if (eq <= 0) { Console.Error.WriteLine($"bad argument '{a}', expected <database>=<script.sql>"); return 2; }
    string db = a[..eq], script = a[(eq + 1)..];
    try
    {
        Session.CreateDb(db);
        using var s = new Session(db);
        foreach (var batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            if (batch.Trim().Length > 0) s.Execute(batch, null, new NullSink());
    }
    catch (Exception e) when (e is SqlErr or IOException)
    {
        Console.Error.WriteLine($"{script}: {(e is SqlErr x ? "error " + x.Number + ": " : "")}{e.Message}");
        return 1;
    }
}
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"listening on 127.0.0.1:{port}");
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => new TdsConn(client).Run()) { IsBackground = true }.Start();
}

sealed class NullSink : ISink
{
    public void Result(Col[] cols, List<object[]> rows) { }
    public void Done(ushort cmd, long? count) { }
    public void Tran(byte type, long id) { }
}

/// <summary>Little-endian token writer.</summary>
sealed class W
{
    public readonly MemoryStream M = new();
    public W U8(int v) { M.WriteByte((byte)v); return this; }
    public W U16(int v) { M.WriteByte((byte)v); M.WriteByte((byte)(v >> 8)); return this; }
    public W U32(long v) { for (int i = 0; i < 4; i++) M.WriteByte((byte)(v >> (8 * i))); return this; }
    public W U64(long v) { for (int i = 0; i < 8; i++) M.WriteByte((byte)(v >> (8 * i))); return this; }
    public W Bytes(byte[] b) { M.Write(b); return this; }
    public W BStr(string s) { U8(s.Length); return Bytes(Encoding.Unicode.GetBytes(s)); }
    public W UsStr(string s) { U16(s.Length); return Bytes(Encoding.Unicode.GetBytes(s)); }
    public int Pos => (int)M.Position;
    public byte[] ToArray() => M.ToArray();
}

/// <summary>Little-endian reader over a request message.</summary>
sealed class R
{
    readonly byte[] b; public int P;
    public R(byte[] b, int p = 0) { this.b = b; P = p; }
    public bool More => P < b.Length;
    public byte U8() => b[P++];
    public int U16() { int v = b[P] | b[P + 1] << 8; P += 2; return v; }
    public uint U32() { uint v = BitConverter.ToUInt32(b, P); P += 4; return v; }
    public ulong U64() { ulong v = BitConverter.ToUInt64(b, P); P += 8; return v; }
    public byte[] Bytes(int n) { var r = b[P..(P + n)]; P += n; return r; }
    public string Utf16(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
    public void SkipAllHeaders() { if (b.Length >= 4) P += (int)BitConverter.ToUInt32(b, 0); }
}

sealed class TdsConn
{
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // Latin1_General CI_AS, code page 1252
    readonly TcpClient client; readonly NetworkStream ns;
    int packetSize = 4096; byte packetId;
    Session sess;

    public TdsConn(TcpClient c) { client = c; ns = c.GetStream(); }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, _, data) = Read();
                if (data == null) break;
                // Attention (cancel) messages and other unlisted types get no reply here, whereas
                // SQL Server answers an attention with a DONE token carrying the attention flag.
                switch (type)
                {
                    case 0x12: Send(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 }); break;
                    case 0x10: if (!Login(data)) return; break;
                    case 0x01: Request(false, s => { var r = new R(data); r.SkipAllHeaders(); sess.Execute(r.Utf16((data.Length - r.P) / 2), null, s); }); break;
                    case 0x03: Rpc(data); break;
                    case 0x0E: Tm(data); break;
                }
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { sess?.Dispose(); client.Close(); }
    }

    (byte type, byte status, byte[] data) Read()
    {
        var ms = new MemoryStream(); var h = new byte[8]; byte type = 0, status = 0; bool first = true;
        while (true)
        {
            if (!ReadExact(h)) return (0, 0, null);
            var body = new byte[((h[2] << 8) | h[3]) - 8];
            if (!ReadExact(body)) return (0, 0, null);
            if (first) { type = h[0]; status = h[1]; first = false; }
            ms.Write(body);
            if ((h[1] & 1) != 0) return (type, status, ms.ToArray());
        }
    }

    bool ReadExact(byte[] b)
    {
        for (int n = 0; n < b.Length;)
        {
            int r = ns.Read(b, n, b.Length - n);
            if (r <= 0) return false;
            n += r;
        }
        return true;
    }

    void Send(byte[] payload)
    {
        int max = packetSize - 8, off = 0;
        do
        {
            int n = Math.Min(max, payload.Length - off);
            bool last = off + n >= payload.Length;
            var pk = new byte[n + 8];
            pk[0] = 4; pk[1] = (byte)(last ? 1 : 0); pk[2] = (byte)((n + 8) >> 8); pk[3] = (byte)(n + 8); pk[6] = ++packetId;
            Array.Copy(payload, off, pk, 8, n);
            ns.Write(pk);
            off += n;
        } while (off < payload.Length);
    }

    // ---------------------------------------------------------------- tokens
    static int Done(W w, byte token, int status, int cmd, long count)
    {
        w.U8(token); int pos = w.Pos; w.U16(status).U16(cmd).U64(count); return pos;
    }

    static void Error(W w, SqlErr e)
    {
        var b = new W();
        b.U32(e.Number).U8(1).U8(e.Class).UsStr(e.Message).BStr("sqlstandin").BStr("").U32(1);
        w.U8(0xAA).U16(b.Pos).Bytes(b.ToArray());
    }

    /// <summary>ENVCHANGE; strings are B_VARCHAR (length in characters), otherwise B_VARBYTE.</summary>
    static void EnvChange(W w, int type, byte[] newV, byte[] oldV, bool strings) =>
        w.U8(0xE3).U16(1 + 1 + newV.Length + 1 + oldV.Length).U8(type)
         .U8(strings ? newV.Length / 2 : newV.Length).Bytes(newV).U8(strings ? oldV.Length / 2 : oldV.Length).Bytes(oldV);
    static void EnvStr(W w, int type, string n, string o) => EnvChange(w, type, Encoding.Unicode.GetBytes(n), Encoding.Unicode.GetBytes(o), true);

    bool Login(byte[] d)
    {
        var r = new R(d);
        string Str(int at) { r.P = at; int off = r.U16(), len = r.U16(); r.P = off; return r.Utf16(len); }
        // Only the database name and packet size are read from LOGIN7, so user name and password
        // are never checked, whereas SQL Server refuses a failed login.
        r.P = 8; int size = (int)r.U32();
        string db = Str(68); if (db == "") db = "master";
        var w = new W();
        try { sess = new Session(db); }
        catch (SqlErr e) { Error(w, e); Done(w, 0xFD, 0x02, 0, 0); Send(w.ToArray()); return false; }
        EnvStr(w, 1, db, "master");
        EnvChange(w, 7, Collation, Array.Empty<byte>(), false);
        var ack = new W().U8(1).Bytes(new byte[] { 0x74, 0, 0, 4 }).BStr("SQL stand-in").Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        w.U8(0xAD).U16(ack.Pos).Bytes(ack.ToArray());
        size = Math.Clamp(size == 0 ? 4096 : size, 512, 32767);
        EnvStr(w, 4, size.ToString(), packetSize.ToString());
        Done(w, 0xFD, 0, 0, 0);
        Send(w.ToArray());
        packetSize = size;
        return true;
    }

    /// <summary>Runs one request and sends its tokens; an error ends it with an ERROR token.</summary>
    void Request(bool rpc, Action<ISink> run)
    {
        var o = new Out(rpc);
        // The first error ends the whole request, unlike SQL Server, where many errors end only
        // the failing statement and the rest of the batch still runs.
        try { run(o); }
        catch (SqlErr e) { o.Fail(e); }
        catch (Exception e) when (e is not IOException) { o.Fail(new SqlErr(50000, e.Message)); }
        Send(o.Finish());
    }

    void Rpc(byte[] d)
    {
        var r = new R(d); r.SkipAllHeaders();
        int nl = r.U16();
        // A procedure ID other than 10 becomes "?" and fails below, while SQL Server also serves
        // other IDs, such as those of sp_prepare and sp_execute.
        string name = nl == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Utf16(nl);
        r.U16();   // option flags
        var ps = new List<(string name, object v)>();
        while (r.More)
        {
            string pn = r.Utf16(r.U8());
            r.U8();   // status flags
            ps.Add((pn, ReadValue(r)));
        }
        Request(true, s =>
        {
            if (!Regex.IsMatch(name, @"^(\[?sys\]?\.)?\[?sp_executesql\]?$", RegexOptions.IgnoreCase))
                throw new SqlErr(2812, $"Could not find stored procedure '{name}'.");
            if (ps.Count == 0 || ps[0].v is not string stmt) throw new SqlErr(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
            var dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // The second parameter, the declaration list, is skipped unparsed, so values are not
            // checked against declared types as SQL Server does.
            foreach (var p in ps.Skip(2)) dict[p.name.StartsWith('@') ? p.name : "@" + p.name] = p.v;
            sess.Execute(stmt, dict, s);
        });
    }

    static object ReadValue(R r)
    {
        byte t = r.U8();
        switch (t)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F:   // INTN, BITN, FLTN, DATETIMN
                {
                    r.U8(); int l = r.U8();
                    if (l == 0) return null;
                    var b = r.Bytes(l);
                    return t switch
                    {
                        0x68 => b[0] != 0,
                        0x6D => BitConverter.ToDouble(b),
                        0x6F => DateTime300(BitConverter.ToInt32(b), BitConverter.ToUInt32(b, 4)),
                        _ => l switch { 1 => b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => (object)BitConverter.ToInt64(b) }
                    };
                }
            case 0xE7:   // NVARCHAR
                {
                    int max = r.U16();
                    r.Bytes(5);
                    byte[] b;
                    if (max == 0xFFFF)
                    {
                        ulong total = r.U64();
                        if (total == ulong.MaxValue) return null;
                        var ms = new MemoryStream();
                        for (uint n; (n = r.U32()) != 0;) ms.Write(r.Bytes((int)n));
                        b = ms.ToArray();
                    }
                    else
                    {
                        int l = r.U16();
                        if (l == 0xFFFF) return null;
                        b = r.Bytes(l);
                    }
                    return Encoding.Unicode.GetString(b);
                }
        }
        // Other parameter types, such as decimal, varbinary or datetime2, end the request here,
        // though SQL Server accepts them.
        throw new SqlErr(8016, $"The incoming RPC request has a parameter of TDS type 0x{t:X2} that is not supported.");
    }

    static DateTime DateTime300(int days, uint t) =>
        new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(t * 10 / 3.0));

    void Tm(byte[] d)
    {
        var r = new R(d); r.SkipAllHeaders();
        int req = r.U16();
        Request(false, s =>
        {
            long id = sess.TxId;
            switch (req)
            {
                case 5: sess.Begin(); s.Tran(8, sess.TxId); break;
                case 7: sess.Commit(); s.Tran(9, id); break;
                case 8: sess.Rollback(); s.Tran(10, id); break;
            }
        });
    }

    /// <summary>Collects the tokens of one request.</summary>
    sealed class Out : ISink
    {
        readonly W w = new(); readonly bool rpc; int lastDone = -1; bool failed;
        public Out(bool rpc) { this.rpc = rpc; }

        public void Tran(byte type, long id)
        {
            var desc = BitConverter.GetBytes(id);
            EnvChange(w, type, type == 8 ? desc : Array.Empty<byte>(), type == 8 ? Array.Empty<byte>() : desc, false);
        }

        public void Done(ushort cmd, long? count) =>
            lastDone = TdsConn.Done(w, rpc ? (byte)0xFF : (byte)0xFD, 0x01 | (count != null ? 0x10 : 0), cmd, count ?? 0);

        public void Fail(SqlErr e)
        {
            Error(w, e); failed = true;
            TdsConn.Done(w, rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0);
        }

        public byte[] Finish()
        {
            if (!failed)
            {
                if (rpc) { w.U8(0x79).U32(0); TdsConn.Done(w, 0xFE, 0, 0, 0); }
                else if (lastDone < 0) TdsConn.Done(w, 0xFD, 0, 0, 0);
                else { var b = w.M.GetBuffer(); b[lastDone] &= 0xFE; }   // last DONE: no DONE_MORE
            }
            return w.ToArray();
        }

        public void Result(Col[] cols, List<object[]> rows)
        {
            w.U8(0x81).U16(cols.Length);
            foreach (var c in cols)
            {
                // Every column is reported as nullable with user type 0, whatever its declaration,
                // unlike SQL Server's own metadata.
                w.U32(0).U16(0x0001);   // user type, flags: nullable
                var t = c.Type;
                switch (t.Kind)
                {
                    case "int": w.U8(0x26).U8(4); break;
                    case "bigint": w.U8(0x26).U8(8); break;
                    case "tinyint": w.U8(0x26).U8(1); break;
                    case "bit": w.U8(0x68).U8(1); break;
                    case "float": w.U8(0x6D).U8(8); break;
                    case "real": w.U8(0x6D).U8(4); break;
                    case "decimal": w.U8(0x6A).U8(DecLen(t.P)).U8(t.P).U8(t.S); break;
                    case "datetime": w.U8(0x6F).U8(8); break;
                    case "nvarchar": w.U8(0xE7).U16(t.Len < 0 ? 0xFFFF : Math.Max(2, t.Len * 2)).Bytes(Collation); break;
                    default: w.U8(0xA7).U16(t.Len < 0 ? 0xFFFF : Math.Max(1, t.Len)).Bytes(Collation); break;
                }
                w.BStr(c.Name ?? "");
            }
            foreach (var row in rows)
            {
                w.U8(0xD1);
                for (int i = 0; i < cols.Length; i++) Value(cols[i].Type, row[i]);
            }
        }

        static int DecLen(int p) => p <= 9 ? 5 : p <= 19 ? 9 : p <= 28 ? 13 : 17;

        void Value(TType t, object v)
        {
            if (t.IsString)
            {
                byte[] b = v == null ? null : (t.Kind == "nvarchar" ? Encoding.Unicode : Encoding.Latin1).GetBytes((string)v);
                if (t.Len >= 0) { if (b == null) w.U16(0xFFFF); else w.U16(b.Length).Bytes(b); return; }
                if (b == null) { w.U64(-1); return; }
                w.U64(b.Length);
                if (b.Length > 0) w.U32(b.Length).Bytes(b);
                w.U32(0);
                return;
            }
            if (v == null) { w.U8(0); return; }
            switch (t.Kind)
            {
                case "int": w.U8(4).U32((int)v); break;
                case "bigint": w.U8(8).U64((long)v); break;
                case "tinyint": w.U8(1).U8((byte)v); break;
                case "bit": w.U8(1).U8((bool)v ? 1 : 0); break;
                case "float": w.U8(8).Bytes(BitConverter.GetBytes((double)v)); break;
                case "real": w.U8(4).Bytes(BitConverter.GetBytes((float)v)); break;
                case "decimal":
                    {
                        decimal m = (decimal)v; int len = DecLen(t.P);
                        var mag = new BigInteger(decimal.Truncate(Math.Abs(m) * (decimal)Math.Pow(10, t.S))).ToByteArray(isUnsigned: true);
                        var buf = new byte[len - 1]; Array.Copy(mag, buf, Math.Min(mag.Length, buf.Length));
                        w.U8(len).U8(m < 0 ? 0 : 1).Bytes(buf);
                        break;
                    }
                case "datetime":
                    {
                        var d = (DateTime)v;
                        int days = (d.Date - new DateTime(1900, 1, 1)).Days;
                        long t300 = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        if (t300 >= 300L * 86400) { days++; t300 = 0; }
                        w.U8(8).U32(days).U32(t300);
                        break;
                    }
            }
        }
    }
}
