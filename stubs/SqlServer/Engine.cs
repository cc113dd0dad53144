// Stand-in for SQL Server (for the project's tests and start): execution side.
// One Session per client connection: it keeps the SQLite file of the connection's database
// (<dataFolder>/<name>.db), runs the statements that TSql parses (translating them to SQLite SQL),
// runs explicit transactions, and hands results with SQL Server column types to an ISink.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using static SQLitePCL.raw;
using static SqlServerStandIn.TSql;

namespace SqlServerStandIn;

sealed class Col { public string Name; public TType Type; }

interface ISink
{
    void Result(Col[] cols, List<object[]> rows);
    /// <summary>End of one statement; cmd = SQL Server's current-command code, count = rows affected (null: none).</summary>
    void Done(ushort cmd, long? count);
    /// <summary>Transaction change: 8 begin, 9 commit, 10 rollback.</summary>
    void Tran(byte type, long id);
}

sealed class Session : IDisposable
{
    public static string Folder;
    static long txCounter;
    static readonly object createLock = new();

    SqliteConnection conn; sqlite3 h;
    public bool InTx; public long TxId;
    Dictionary<string, object> vars = new(StringComparer.OrdinalIgnoreCase);

    sealed class TableInfo { public string Name; public List<(string Col, TType T)> Cols = new(); }
    Dictionary<string, TableInfo> schema = new(StringComparer.OrdinalIgnoreCase);
    long schemaVer = -1;

    // ---------------------------------------------------------------- databases
    public static string DbPath(string name)
    {
        if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '/', '\\', '\0' }) >= 0 || name.Contains("..")) return null;
        foreach (var f in Directory.GetFiles(Folder, "*.db"))
            if (string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) return f;
        return null;
    }

    /// <summary>Creates the database file; false when it already exists.</summary>
    public static bool CreateDb(string name)
    {
        lock (createLock)
        {
            if (DbPath(name) != null) return false;
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '/', '\\', '\0' }) >= 0 || name.Contains(".."))
                throw new SqlErr(1801, $"Invalid database name '{name}'.");
            using var c = new SqliteConnection($"Data Source={Path.Combine(Folder, name + ".db")};Pooling=False");
            c.Open();
            using var cmd = c.CreateCommand(); cmd.CommandText = "PRAGMA journal_mode=WAL"; cmd.ExecuteNonQuery();
            return true;
        }
    }

    public Session(string db)
    {
        var path = DbPath(db) ?? throw new SqlErr(4060, $"Cannot open database \"{db}\" requested by the login. The login failed.", 11);
        conn = new SqliteConnection($"Data Source={path};Pooling=False");
        conn.Open();
        h = conn.Handle;
        // A lock wait here gives up after 30 seconds with SQLite's busy error, whereas SQL
        // Server's default LOCK_TIMEOUT of -1 waits without limit.
        sqlite3_busy_timeout(h, 30000);
        // DB_ID gives 1 for every existing database here, whereas SQL Server returns each
        // database's own id, so only its null or non-null result is meaningful.
        conn.CreateFunction("db_id", (string n) => DbPath(n) == null ? (long?)null : 1L);
    }

    public void Dispose() { try { Rollback(); } catch { } conn.Dispose(); }

    // ---------------------------------------------------------------- transactions
    public void Begin()
    {
        // A nested BEGIN TRANSACTION is ignored here, so one COMMIT ends the transaction; SQL
        // Server counts nesting in @@TRANCOUNT and commits only when the outermost COMMIT brings
        // it to zero.
        if (InTx) return;
        Run("BEGIN IMMEDIATE", null, out _);
        InTx = true; TxId = Interlocked.Increment(ref txCounter);
    }
    public void Commit()
    {
        if (!InTx) throw new SqlErr(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        InTx = false;
        if (sqlite3_get_autocommit(h) == 0) Run("COMMIT", null, out _);
    }
    public void Rollback()
    {
        // With no open transaction this does nothing, whereas SQL Server's ROLLBACK TRANSACTION
        // then raises error 3903.
        InTx = false;
        if (sqlite3_get_autocommit(h) == 0) Run("ROLLBACK", null, out _);
    }

    // ---------------------------------------------------------------- SQLite access
    sealed class RawCol { public string Name, Decl, Table, Origin; }

    List<object[]> Run(string sql, Dictionary<string, object> ps, out RawCol[] cols)
    {
        if (sqlite3_prepare_v2(h, sql, out sqlite3_stmt st, out string _) != SQLITE_OK) { st?.Dispose(); throw Err(sql); }
        try
        {
            for (int i = 1, n = sqlite3_bind_parameter_count(st); i <= n; i++)
            {
                string name = sqlite3_bind_parameter_name(st, i).utf8_to_string();
                if (name == null || ps == null || !ps.TryGetValue(name, out var v))
                    throw new SqlErr(137, $"Must declare the scalar variable \"{name}\".", 15);
                Bind(st, i, v);
            }
            int nc = sqlite3_column_count(st);
            cols = new RawCol[nc];
            for (int i = 0; i < nc; i++)
                cols[i] = new RawCol
                {
                    Name = sqlite3_column_name(st, i).utf8_to_string(), Decl = sqlite3_column_decltype(st, i).utf8_to_string(),
                    Table = sqlite3_column_table_name(st, i).utf8_to_string(), Origin = sqlite3_column_origin_name(st, i).utf8_to_string()
                };
            var rows = new List<object[]>();
            while (true)
            {
                int rc = sqlite3_step(st);
                if (rc == SQLITE_DONE) break;
                if (rc != SQLITE_ROW) throw Err(sql);
                var row = new object[nc];
                for (int i = 0; i < nc; i++)
                    row[i] = sqlite3_column_type(st, i) switch
                    {
                        SQLITE_INTEGER => sqlite3_column_int64(st, i),
                        SQLITE_FLOAT => sqlite3_column_double(st, i),
                        SQLITE_TEXT => sqlite3_column_text(st, i).utf8_to_string(),
                        SQLITE_BLOB => sqlite3_column_blob(st, i).ToArray(),
                        _ => null
                    };
                rows.Add(row);
            }
            return rows;
        }
        finally { sqlite3_finalize(st); }
    }

    static void Bind(sqlite3_stmt st, int i, object v)
    {
        switch (v)
        {
            case null: case DBNull: sqlite3_bind_null(st, i); break;
            case bool b: sqlite3_bind_int64(st, i, b ? 1 : 0); break;
            case byte or short or int or long: sqlite3_bind_int64(st, i, Convert.ToInt64(v)); break;
            case float or double or decimal: sqlite3_bind_double(st, i, Convert.ToDouble(v)); break;
            case DateTime d: sqlite3_bind_text(st, i, d.ToString(DtFmt, Inv)); break;
            default: sqlite3_bind_text(st, i, Convert.ToString(v, Inv)); break;
        }
    }

    SqlErr Err(string sql)
    {
        string m = sqlite3_errmsg(h).utf8_to_string();
        Match x;
        if ((x = Regex.Match(m, @"no such table: (?:\w+\.)?(.+)")).Success) return new SqlErr(208, $"Invalid object name '{x.Groups[1].Value}'.");
        if ((x = Regex.Match(m, @"(?:no such column:|has no column named) (.+)")).Success) return new SqlErr(207, $"Invalid column name '{x.Groups[1].Value}'.");
        // Every SQLite UNIQUE failure is reported as a PRIMARY KEY violation, also for a UNIQUE
        // constraint, which SQL Server reports as a UNIQUE KEY violation with the constraint's
        // name.
        if (m.Contains("UNIQUE constraint failed")) return new SqlErr(2627, "Violation of PRIMARY KEY constraint. Cannot insert duplicate key (" + m + ").", 14);
        if (m.Contains("NOT NULL constraint failed")) return new SqlErr(515, "Cannot insert the value NULL into column (" + m + "); column does not allow nulls. INSERT fails.");
        if (m.Contains("already exists")) return new SqlErr(2714, "There is already an object with that name in the database (" + m + ").");
        if (m.Contains("syntax error") || m.Contains("incomplete input")) return new SqlErr(102, "Incorrect syntax (" + m + ") in: " + sql, 15);
        return new SqlErr(50000, m + " in: " + sql);
    }

    void Exec(string sql) => Run(sql, null, out _);
    object Scalar(string sql, Dictionary<string, object> ps = null) { var r = Run(sql, ps, out _); return r.Count > 0 && r[0].Length > 0 ? r[0][0] : null; }

    void LoadSchema()
    {
        long v = (long)Scalar("PRAGMA schema_version");
        if (v == schemaVer) return;
        schema.Clear(); schemaVer = v;
        foreach (var r in Run("select name, sql from sqlite_master where type='table' and name not like 'sqlite_%'", null, out _))
        {
            var ti = new TableInfo { Name = (string)r[0] };
            foreach (var c in Run($"PRAGMA table_info({Q(ti.Name)})", null, out _))
            {
                string col = (string)c[1], decl = c[2] as string ?? "";
                TType tt;
                if (decl.Equals("INTEGER", StringComparison.OrdinalIgnoreCase) && (long)c[5] == 1)
                {
                    var m = Regex.Match((string)r[1] ?? "", Q(col).Replace("\"", "\\\"") + @"\s+INTEGER\s*/\*([^*]+)\*/", RegexOptions.IgnoreCase);
                    tt = TType.Parse(m.Success ? m.Groups[1].Value : "int");
                }
                else tt = TType.Parse(decl) ?? new TType("nvarchar", 4000);
                ti.Cols.Add((col, tt));
            }
            schema[ti.Name] = ti;
        }
    }

    // ---------------------------------------------------------------- batches
    /// <summary>Runs a T-SQL batch; <paramref name="ps"/> are the sp_executesql parameters ("@name" → value).</summary>
    public void Execute(string sql, Dictionary<string, object> ps, ISink sink)
    {
        vars = new Dictionary<string, object>(ps ?? new(), StringComparer.OrdinalIgnoreCase);
        foreach (var s in TSql.Parse(Lex(sql))) Exec(s, sink);
    }

    void Exec(Stmt s, ISink sink)
    {
        switch (s)
        {
            case Block b: foreach (var x in b.Body) Exec(x, sink); break;
            case IfStmt f:
                LoadSchema();
                var c = new Ctx(this, f.Cond);
                bool yes = Convert.ToInt64(Scalar($"select case when ({c.Translate(0, f.Cond.Count)}) then 1 else 0 end", vars)) == 1;
                if (yes) Exec(f.Then, sink);
                break;
            case Simple x: ExecSimple(x.T, sink); break;
        }
    }

    void ExecSimple(List<Tok> t, ISink sink)
    {
        LoadSchema();
        string head = t[0].K == K.Word ? t[0].V.ToLowerInvariant() : "";
        string next = t.Count > 1 && t[1].K == K.Word ? t[1].V.ToLowerInvariant() : "";
        switch (head)
        {
            case "select": Query(t, sink); return;
            case "insert": case "update": case "delete":
                {
                    var c = new Ctx(this, t);
                    Run(c.Translate(0, t.Count), vars, out _);
                    sink.Done(head == "insert" ? (ushort)0xC3 : head == "update" ? (ushort)0xC5 : (ushort)0xC4, sqlite3_changes(h));
                    return;
                }
            case "create" when next == "database":
                {
                    string name = t.Count > 2 ? t[2].V : "";
                    if (!CreateDb(name)) throw new SqlErr(1801, $"Database '{name}' already exists. Choose a different database name.");
                    sink.Done(0, null); return;
                }
            case "create" when next == "table": CreateTable(t); sink.Done(0, null); return;
            case "alter": Alter(t); sink.Done(0, null); return;
            case "truncate":
                {
                    int i = next == "table" ? 2 : 1; string name = ObjName(t, ref i);
                    if (!schema.ContainsKey(name)) throw new SqlErr(4701, $"Cannot find the object \"{name}\" because it does not exist or you do not have permissions.");
                    Exec($"DELETE FROM {Q(name)}");
                    if (Scalar("select count(*) from sqlite_master where name='sqlite_sequence'") is long n && n > 0)
                        Run("DELETE FROM sqlite_sequence WHERE name = @n", new() { ["@n"] = name }, out _);
                    sink.Done(0, null); return;
                }
            case "exec":
                // sp_addextendedproperty is accepted but stores nothing, and every other procedure
                // gives error 2812, whereas SQL Server keeps the property and runs existing
                // procedures.
                if (t.Any(x => x.Is("sp_addextendedproperty"))) { sink.Done(0xE0, null); return; }
                throw new SqlErr(2812, $"Could not find stored procedure '{(t.Count > 1 ? t[1].V : "")}'.");
        }
        // Statements not handled above, such as DROP, give error 102 here, though SQL Server runs
        // them.
        throw new SqlErr(102, $"Incorrect syntax near '{t[0].V}'.");
    }

    static string ObjName(List<Tok> t, ref int i)
    {
        while (i + 1 < t.Count && t[i + 1].IsOp(".")) i += 2;   // [dbo].[X], db.dbo.X
        return i < t.Count ? t[i++].V : throw new SqlErr(102, "Incorrect syntax: object name expected.");
    }

    // ---------------------------------------------------------------- SELECT and result types
    void Query(List<Tok> t, ISink sink)
    {
        var c = new Ctx(this, t);
        var rows = Run(c.Translate(0, t.Count), vars, out var raw);
        var items = TSql.Items(t, 0);
        bool mapped = items.Count == raw.Length && !items.Any(x => x.Star);
        var cols = new Col[raw.Length];
        for (int i = 0; i < raw.Length; i++)
        {
            var r = raw[i];
            TType ty = null;
            if (r.Origin != null && r.Table != null && schema.TryGetValue(r.Table, out var ti))
                ty = ti.Cols.FirstOrDefault(x => x.Col.Equals(r.Origin, StringComparison.OrdinalIgnoreCase)).T;
            ty ??= TType.Parse(r.Decl);
            if (ty == null && mapped) ty = c.Infer(items[i].S, items[i].E, new HashSet<int>());
            bool plain = mapped && (items[i].E - items[i].S == 1 || (items[i].E - items[i].S == 3 && t[items[i].S + 1].IsOp(".")));
            string name = mapped && items[i].Alias != null ? items[i].Alias : (!mapped || plain || r.Origin != null ? r.Name : "");
            cols[i] = new Col { Name = name, Type = Normalize(ty, rows, i) };
        }
        sink.Result(cols, rows);
        sink.Done(0xC1, rows.Count);
    }

    /// <summary>Converts column i of all rows to the CLR value of the type; falls back to a type from the values.</summary>
    static TType Normalize(TType ty, List<object[]> rows, int i)
    {
        if (ty != null)
        {
            var conv = new object[rows.Count];
            try
            {
                for (int r = 0; r < rows.Count; r++) conv[r] = ToClr(ty, rows[r][i]);
                for (int r = 0; r < rows.Count; r++) rows[r][i] = conv[r];
                return FitString(ty, rows, i);
            }
            catch (Exception e) when (e is FormatException or OverflowException or InvalidCastException) { }
        }
        var vals = rows.Select(r => r[i]).Where(v => v != null).ToList();
        if (vals.Count > 0 && vals.All(v => v is long)) ty = vals.All(v => (long)v is >= int.MinValue and <= int.MaxValue) ? new TType("int") : new TType("bigint");
        else if (vals.Count > 0 && vals.All(v => v is long or double)) ty = new TType("float");
        else ty = new TType("nvarchar", 4000);
        foreach (var r in rows) r[i] = ToClr(ty, r[i]);
        return FitString(ty, rows, i);
    }

    static TType FitString(TType ty, List<object[]> rows, int i)
    {
        if (!ty.IsString || ty.Len == -1) return ty;
        int max = rows.Select(r => r[i] is string s ? s.Length : 0).DefaultIfEmpty(0).Max();
        if (max > ty.Len) ty = new TType(ty.Kind, max);
        if (ty.Len * (ty.Kind == "nvarchar" ? 2 : 1) > 8000) ty = new TType(ty.Kind, -1);
        return ty;
    }

    static object ToClr(TType ty, object v)
    {
        if (v == null) return null;
        if (v is byte[] b && !ty.IsString) throw new FormatException();
        switch (ty.Kind)
        {
            case "int": return checked((int)Whole(v));
            case "bigint": return Whole(v);
            case "tinyint": return checked((byte)Whole(v));
            case "bit": return v is string s0 && bool.TryParse(s0, out var bb) ? bb : Whole(v) != 0;
            case "float": return v is string s1 ? double.Parse(s1, Inv) : Convert.ToDouble(v, Inv);
            case "real": return v is string s2 ? float.Parse(s2, Inv) : Convert.ToSingle(v, Inv);
            case "decimal":
                decimal d = v is string s3 ? decimal.Parse(s3, NumberStyles.Float, Inv) : Convert.ToDecimal(v, Inv);
                return Math.Round(d, ty.S, MidpointRounding.AwayFromZero);
            case "datetime":
                if (v is not string s4) throw new FormatException();
                if (s4.Trim() == "") return new DateTime(1900, 1, 1);
                return TryDate(s4, out var dt) ? dt : throw new FormatException();
            default:
                return v switch { double x => x.ToString("R", Inv), byte[] a => "0x" + Convert.ToHexString(a), _ => Convert.ToString(v, Inv) };
        }
    }

    static long Whole(object v) => v switch
    {
        long l => l,
        double d when d == Math.Floor(d) => checked((long)d),
        string s when s.Trim() == "" => 0,
        string s => long.Parse(s.Trim(), Inv),
        _ => throw new FormatException()
    };

    // ---------------------------------------------------------------- DDL
    void CreateTable(List<Tok> t)
    {
        int i = 2; string name = ObjName(t, ref i);
        if (i >= t.Count || !t[i].IsOp("(")) throw new SqlErr(102, "Incorrect syntax near CREATE TABLE.");
        int close = Match(t, i);
        var colParts = new List<(int s, int e)>(); var consParts = new List<(int s, int e)>();
        foreach (var (s, e) in Split(t, i + 1, close))
        {
            if (e <= s) continue;
            if (IsConstraintStart(t, s, e)) { consParts.Add((s, e)); continue; }
            int k = s + 1, depth = 0;
            for (; k < e; k++)
            {
                if (t[k].IsOp("(")) depth++; else if (t[k].IsOp(")")) depth--;
                else if (depth == 0 && t[k].Is("constraint") && IsConstraintStart(t, k, e) && !(k + 2 < e && t[k + 2].Is("default"))) break;
            }
            colParts.Add((s, k)); if (k < e) consParts.Add((k, e));
        }
        var defs = new List<string>(); string ident = null;
        foreach (var (s, e) in colParts) { defs.Add(ColumnDef(t, s, e, out bool isIdent)); if (isIdent) ident = t[s].V; }
        foreach (var (s0, e) in consParts)
        {
            int s = s0;
            if (t[s].Is("constraint")) s += 2;
            bool pk = t[s].Is("primary"), uq = t[s].Is("unique");
            // CHECK and FOREIGN KEY constraints are dropped, so SQLite stores rows that SQL Server
            // would reject.
            if (!pk && !uq) continue;   // CHECK / FOREIGN KEY: not needed here
            int open = t.FindIndex(s, e - s, x => x.IsOp("("));
            if (open < 0) continue;
            var names = new List<string>();
            for (int k = open + 1; k < Match(t, open); k++) if (t[k].IsName && !t[k].Is("asc") && !t[k].Is("desc")) names.Add(t[k].V);
            if (pk && ident != null && names.Count == 1 && names[0].Equals(ident, StringComparison.OrdinalIgnoreCase)) continue;
            defs.Add((pk && ident == null ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", names.Select(Q)) + ")");
        }
        Exec($"CREATE TABLE {Q(name)} ({string.Join(", ", defs)})");
    }

    static bool IsConstraintStart(List<Tok> t, int s, int e)
    {
        if (t[s].Is("constraint")) s += 2;
        return s < e && (t[s].Is("primary") || t[s].Is("unique") || t[s].Is("check") || t[s].Is("foreign"));
    }

    string ColumnDef(List<Tok> t, int s, int e, out bool ident)
    {
        string name = t[s].V; int k = s + 1; ident = false;
        var decl = new StringBuilder(k < e ? t[k++].V.ToLowerInvariant() : "nvarchar");
        if (k < e && t[k].IsOp("("))
        {
            int c = Match(t, k);
            decl.Append('(').Append(string.Join(",", Split(t, k + 1, c).Select(a => t[a.s].Is("max") ? "-1" : t[a.s].V))).Append(')');
            k = c + 1;
        }
        bool notNull = false;
        for (; k < e; k++)
        {
            var x = t[k];
            // The IDENTITY seed and increment are skipped and the column becomes SQLite's
            // AUTOINCREMENT primary key, so numbering starts at 1 in steps of 1, and the column is
            // a primary key even where SQL Server's IDENTITY column is not.
            if (x.Is("identity")) { ident = true; if (k + 1 < e && t[k + 1].IsOp("(")) k = Match(t, k + 1); }
            else if (x.Is("not") && k + 1 < e && t[k + 1].Is("null")) { notNull = true; k++; }
        }
        var tt = TType.Parse(decl.ToString());
        if (ident) return $"{Q(name)} INTEGER /*{decl}*/ PRIMARY KEY AUTOINCREMENT";
        // SQLite does not enforce the declared length: a value longer than nvarchar(10) is stored
        // whole, whereas SQL Server rejects it with a truncation error.
        return $"{Q(name)} {decl}" + (tt != null && tt.IsString ? " COLLATE NOCASE" : "") + (notNull ? " NOT NULL" : "");
    }

    void Alter(List<Tok> t)
    {
        if (t.Count < 4 || !t[1].Is("table")) throw new SqlErr(102, "Incorrect syntax near 'alter'.");
        int i = 2; string name = ObjName(t, ref i);
        if (!schema.ContainsKey(name)) throw new SqlErr(4902, $"Cannot find the object \"{name}\" because it does not exist or you do not have permissions.");
        // Only ADD CONSTRAINT ... DEFAULT ... FOR is handled; any other ALTER TABLE form gives
        // error 102 here, unlike SQL Server.
        if (i >= t.Count || !t[i].Is("add")) throw new SqlErr(102, "Only ALTER TABLE ... ADD CONSTRAINT ... DEFAULT ... FOR is supported.");
        i++;
        int d = t.FindIndex(i, x => x.Is("default"));
        if (t[i].Is("constraint") && d == i + 2)
        {
            // ADD CONSTRAINT name DEFAULT (expr) FOR col: SQLite cannot change a default, so rebuild the table
            int ds = d + 1, de = t[ds].IsOp("(") ? Match(t, ds) + 1 : ds + 1;
            if (de + 1 >= t.Count || !t[de].Is("for")) throw new SqlErr(102, "Incorrect syntax near 'DEFAULT'.");
            string col = t[de + 1].V, expr = new Ctx(this, t).Translate(ds, de);
            string sql = (string)Scalar("select sql from sqlite_master where type='table' and name=@n", new() { ["@n"] = name });
            var m = Regex.Match(sql, Regex.Escape(Q(col)) + @"\s+\w+(\s*\([^)]*\))?", RegexOptions.IgnoreCase);
            if (!m.Success) throw new SqlErr(1752, $"Column '{col}' in table '{name}' is invalid for creating a default constraint.");
            sql = sql.Insert(m.Index + m.Length, $" DEFAULT ({expr})");
            string old = Q(name + "__old");
            Exec("SAVEPOINT sa_alter");
            try
            {
                Exec($"ALTER TABLE {Q(name)} RENAME TO {old}");
                Exec(sql);
                Exec($"INSERT INTO {Q(name)} SELECT * FROM {old}");
                Exec($"DROP TABLE {old}");
                Exec("RELEASE sa_alter");
            }
            catch { Exec("ROLLBACK TO sa_alter"); Exec("RELEASE sa_alter"); throw; }
            return;
        }
        throw new SqlErr(102, "Only ALTER TABLE ... ADD CONSTRAINT ... DEFAULT ... FOR is supported.");
    }

    // ---------------------------------------------------------------- translation and type inference of one statement
    sealed class Ctx
    {
        readonly Session ss; readonly List<Tok> t;
        readonly Dictionary<int, string> over = new();
        readonly List<TableInfo> tables;
        readonly Dictionary<string, List<(int s, int e, int id)>> aliases = new(StringComparer.OrdinalIgnoreCase);

        public Ctx(Session ss, List<Tok> t)
        {
            this.ss = ss; this.t = t;
            tables = t.Where(x => x.IsName).Select(x => ss.schema.GetValueOrDefault(x.V)).Where(x => x != null).Distinct().ToList();
            for (int i = 0; i < t.Count; i++)
                if (t[i].Is("select"))
                    foreach (var it in TSql.Items(t, i))
                        if (it.Alias != null)
                        {
                            if (!aliases.TryGetValue(it.Alias, out var l)) aliases[it.Alias] = l = new();
                            l.Add((it.S, it.E, it.S));
                        }
            Literals();
        }

        TType ColType(string col)
        {
            foreach (var ti in tables.Concat(ss.schema.Values))
                foreach (var c in ti.Cols) if (c.Col.Equals(col, StringComparison.OrdinalIgnoreCase)) return c.T;
            return null;
        }

        static bool IsCmp(Tok x) => x.K == K.Op && x.V is "=" or "<" or ">" or "<=" or ">=" or "<>" or "!=";

        /// <summary>String literals compared with or stored into a typed column: '' → 0 for numbers, dates → ISO text.</summary>
        void Literals()
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].K != K.Str) continue;
                string col = null;
                if (i >= 2 && IsCmp(t[i - 1]) && t[i - 2].IsName) col = t[i - 2].V;
                else if (i + 2 < t.Count && IsCmp(t[i + 1]) && t[i + 2].IsName)
                    col = i + 4 < t.Count && t[i + 3].IsOp(".") ? t[i + 4].V : t[i + 2].V;
                var ct = col == null ? null : ColType(col);
                if (ct != null) Coerce(i, ct);
            }
            // INSERT INTO X (cols) VALUES (...), (...)
            if (t.Count < 3 || !t[0].Is("insert")) return;
            int j = 2; string name = ObjName(t, ref j);
            if (!ss.schema.TryGetValue(name, out var ti) || j >= t.Count || !t[j].IsOp("(")) return;
            int close = Match(t, j);
            var types = Split(t, j + 1, close).Select(a => ti.Cols.FirstOrDefault(x => x.Col.Equals(t[a.s].V, StringComparison.OrdinalIgnoreCase)).T).ToList();
            j = close + 1;
            if (j >= t.Count || !t[j].Is("values")) return;
            for (j++; j < t.Count && t[j].IsOp("("); j++)
            {
                int c = Match(t, j);
                var vals = Split(t, j + 1, c);
                for (int n = 0; n < vals.Count && n < types.Count; n++)
                    if (vals[n].e - vals[n].s == 1 && t[vals[n].s].K == K.Str && types[n] != null) Coerce(vals[n].s, types[n]);
                j = c + 1;
                if (j >= t.Count || !t[j].IsOp(",")) break;
            }
        }

        void Coerce(int i, TType ct)
        {
            string v = t[i].V;
            if (ct.IsNumber)
            {
                if (v.Trim() == "") over[i] = "0";
                else if (double.TryParse(v.Trim(), NumberStyles.Float, Inv, out _)) over[i] = v.Trim();
            }
            else if (ct.Kind == "datetime" && TryDate(v, out var d)) over[i] = Lit(d.ToString(DtFmt, Inv));
        }

        public string Translate(int a, int b) { var sb = new StringBuilder(); Xl(a, b, sb); return sb.ToString(); }

        void Xl(int a, int b, StringBuilder sb)
        {
            void O(string s) { if (sb.Length > 0) sb.Append(' '); sb.Append(s); }
            for (int i = a; i < b; i++)
            {
                var k = t[i];
                if (over.TryGetValue(i, out var ov)) { O(ov); continue; }
                bool afterDot = i > a && t[i - 1].IsOp(".");
                bool call = i + 1 < b && t[i + 1].IsOp("(");
                switch (k.K)
                {
                    case K.Quoted:
                    case K.Word when afterDot:
                        if (k.V.Equals("dbo", StringComparison.OrdinalIgnoreCase) && i + 1 < b && t[i + 1].IsOp(".")) { i++; continue; }
                        if (afterDot) sb.Append(Q(k.V)); else O(Q(k.V));
                        continue;
                    case K.Str: O(Lit(k.V)); continue;
                    case K.Num: O(k.V); continue;
                    case K.Var: O(k.V); continue;
                    case K.Op:
                        if (k.V == ".") sb.Append('.'); else O(k.V);
                        continue;
                }
                string w = k.V.ToLowerInvariant();
                if (w == "dbo" && i + 1 < b && t[i + 1].IsOp(".")) { i++; continue; }
                if (w == "select") { i = Select(i, b, sb) - 1; continue; }
                if (call)
                {
                    int close = Match(t, i + 1);
                    switch (w)
                    {
                        case "isnull": O("ifnull"); continue;
                        case "getdate": O(Now); i = close; continue;
                        case "object_id":
                            // OBJECT_ID becomes the object's bare name as a text value, or empty
                            // text when the argument is not a single token, whether or not the
                            // object exists; this matches the name-valued id column of the
                            // sysobjects translation. SQL Server returns an integer id, or NULL
                            // when no such object exists.
                            O(Lit(close == i + 3 ? t[i + 2].V.Split('.').Last().Trim('[', ']') : "")); i = close; continue;
                        case "cast":
                            {
                                int asI = Split(t, i + 2, close).Count == 1 ? FindTop(i + 2, close, "as") : -1;
                                if (asI < 0) throw new SqlErr(102, "Incorrect syntax near 'cast'.");
                                O(CastTo(Translate(i + 2, asI), asI + 1, close));
                                i = close; continue;
                            }
                        case "convert":
                            {
                                var args = Split(t, i + 2, close);
                                if (args.Count < 2) throw new SqlErr(102, "Incorrect syntax near 'convert'.");
                                string x = Translate(args[1].s, args[1].e);
                                var tt = TType.Parse(string.Concat(t.GetRange(args[0].s, args[0].e - args[0].s).Select(z => z.V)));
                                if (tt != null && tt.IsString && args.Count > 2)
                                {
                                    // Only style 120 changes the result, by cutting the text to 19
                                    // characters; other CONVERT styles are ignored here, whereas
                                    // SQL Server formats the value by each style.
                                    if (t[args[2].s].V == "120") x = $"substr({x},1,19)";   // yyyy-mm-dd hh:mi:ss
                                    if (tt.Len > 0) x = $"substr({x},1,{tt.Len})";
                                    O(x);
                                }
                                else O(CastTo(x, args[0].s, args[0].e));
                                i = close; continue;
                            }
                    }
                }
                if (w == "sysobjects")
                { O("(select name collate nocase as id, name, case type when 'table' then 'U' else 'V' end as xtype from sqlite_master where type in ('table','view'))"); continue; }
                O(k.V);
            }
        }

        int FindTop(int a, int b, string word)
        {
            int depth = 0;
            for (int i = a; i < b; i++)
            {
                if (t[i].IsOp("(")) depth++; else if (t[i].IsOp(")")) depth--;
                else if (depth == 0 && t[i].Is(word)) return i;
            }
            return -1;
        }

        /// <summary>select [distinct] top n ... → select [distinct] ... LIMIT n (at the end of that select).</summary>
        int Select(int i, int b, StringBuilder sb)
        {
            int j = SkipSelectHead(t, i, out int ts, out int te);
            if (ts < 0) { sb.Append(sb.Length > 0 ? " select" : "select"); return i + 1; }
            int end = j, depth = 0;
            for (; end < b; end++)
            {
                if (t[end].IsOp("(")) depth++;
                else if (t[end].IsOp(")")) { if (depth == 0) break; depth--; }
            }
            if (sb.Length > 0) sb.Append(' ');
            sb.Append(t[i + 1].Is("distinct") ? "select distinct" : "select");
            Xl(j, end, sb);
            sb.Append(" LIMIT ").Append(Translate(ts, te));
            return end;
        }

        string CastTo(string x, int ts, int te)
        {
            var tt = TType.Parse(string.Concat(t.GetRange(ts, te - ts).Select(z => z.V)));
            if (tt == null) return x;
            switch (tt.Kind)
            {
                case "float": case "real": return $"CAST({x} AS REAL)";
                case "decimal": return $"ROUND(CAST({x} AS REAL), {tt.S})";
                default: return $"CAST({x} AS INTEGER)";
            }
        }

        // ---- type inference of an expression t[s..e)
        public TType Infer(int s, int e, HashSet<int> busy)
        {
            while (e - s >= 2 && t[s].IsOp("(") && Match(t, s) == e - 1) { s++; e--; }
            if (e <= s) return null;
            if (t[s].Is("select")) { var its = TSql.Items(t, s); return its.Count > 0 ? Infer(its[0].S, its[0].E, busy) : null; }
            foreach (var ops in new[] { new[] { "+", "-" }, new[] { "*", "/", "%" } })
            {
                int depth = 0, cut = -1;
                for (int i = s; i < e; i++)
                {
                    if (t[i].IsOp("(")) depth++; else if (t[i].IsOp(")")) depth--;
                    else if (depth == 0 && i > s && t[i].K == K.Op && ops.Contains(t[i].V) && t[i - 1].K != K.Op | t[i - 1].IsOp(")")) cut = i;
                }
                if (cut > 0) return Combine(Infer(s, cut, busy), Infer(cut + 1, e, busy));
            }
            var k = t[s];
            if (e - s == 1)
            {
                switch (k.K)
                {
                    case K.Num:
                        if (k.V.Contains('.')) { int sc = k.V.Length - k.V.IndexOf('.') - 1; return new TType("decimal", 0, (byte)Math.Max(k.V.Length - 1, 1), (byte)sc); }
                        return long.Parse(k.V, Inv) is >= int.MinValue and <= int.MaxValue ? new TType("int") : new TType("bigint");
                    case K.Str: return new TType("nvarchar", Math.Max(1, k.V.Length));
                    default: return k.Is("null") ? null : Name(k.V, busy);
                }
            }
            if (e - s == 3 && t[s + 1].IsOp(".")) return Name(t[s + 2].V, busy);
            if (k.K == K.Word && t[s + 1].IsOp("(") && Match(t, s + 1) == e - 1)
            {
                var args = Split(t, s + 2, e - 1);
                TType A(int n) => n < args.Count ? Infer(args[n].s, args[n].e, busy) : null;
                switch (k.V.ToLowerInvariant())
                {
                    case "count": return new TType("int");
                    case "sum":
                        {
                            var a = A(0);
                            if (a == null) return null;
                            return a.Rank switch { >= 0 and <= 3 => new TType("int"), 5 => new TType("decimal", 0, 38, a.S), 6 => new TType("float"), _ => a };
                        }
                    case "max": return A(0);
                    case "isnull": return A(0) ?? A(1);
                    case "cast":
                        {
                            int asI = FindTop(s + 2, e - 1, "as");
                            return asI < 0 ? null : TType.Parse(string.Concat(t.GetRange(asI + 1, e - 1 - asI - 1).Select(z => z.V)));
                        }
                    case "convert": return args.Count > 0 ? TType.Parse(string.Concat(t.GetRange(args[0].s, args[0].e - args[0].s).Select(z => z.V))) : null;
                }
            }
            return null;
        }

        TType Name(string name, HashSet<int> busy)
        {
            if (aliases.TryGetValue(name, out var defs))
                foreach (var (s, e, id) in defs)
                {
                    if (!busy.Add(id)) continue;
                    var r = Infer(s, e, busy);
                    busy.Remove(id);
                    if (r != null) return r;
                }
            return ColType(name);
        }

        static TType Combine(TType a, TType b)
        {
            if (a == null || b == null) return null;
            if (a.IsString || b.IsString) return new TType("nvarchar", 4000);
            if (a.Kind == "datetime" || b.Kind == "datetime") return new TType("datetime");
            var hi = a.Rank >= b.Rank ? a : b;
            if (hi.Rank <= 3) return new TType("int");
            if (hi.Kind == "decimal") return new TType("decimal", 0, 38, Math.Max(a.Kind == "decimal" ? a.S : (byte)0, b.Kind == "decimal" ? b.S : (byte)0));
            return hi;
        }
    }
}
