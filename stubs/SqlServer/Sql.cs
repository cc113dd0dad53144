// Stand-in for SQL Server (for the project's tests and start): T-SQL side.
// Splits a T-SQL text into tokens and statements, evaluates IF / BEGIN..END itself,
// and translates the rest into SQLite SQL (brackets, dbo., TOP, ISNULL, GETDATE, CAST/CONVERT, sysobjects,
// CREATE TABLE with T-SQL types and options, ...). It also works out the SQL Server type of result columns.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

enum K { Word, Quoted, Str, Num, Op, Var }

sealed class Tok
{
    public readonly K K; public readonly string V;
    public Tok(K k, string v) { K = k; V = v; }
    public bool Is(string w) => K == K.Word && string.Equals(V, w, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string o) => K == K.Op && V == o;
    public bool IsName => K == K.Word || K == K.Quoted;
}

/// <summary>An error to report to the client as an ERROR token.</summary>
sealed class SqlErr : Exception
{
    public readonly int Number; public readonly byte Class;
    public SqlErr(int number, string msg, byte cls = 16) : base(msg) { Number = number; Class = cls; }
}

/// <summary>A SQL Server column type: int, bigint, tinyint, bit, decimal, float, real, nvarchar, varchar, datetime.</summary>
sealed class TType
{
    public string Kind; public int Len; public byte P, S;   // Len: characters of a string type, -1 = max
    public TType(string kind, int len = 0, byte p = 0, byte s = 0) { Kind = kind; Len = len; P = p; S = s; }
    public bool IsString => Kind == "nvarchar" || Kind == "varchar";
    public bool IsNumber => !IsString && Kind != "datetime";
    public int Rank => Kind switch { "bit" => 0, "tinyint" => 1, "int" => 3, "bigint" => 4, "decimal" => 5, "real" => 6, "float" => 7, _ => -1 };

    /// <summary>Reads a declared type such as "nvarchar(50)", "decimal(16,2)", "varchar(max)" (also -1 for max).</summary>
    public static TType Parse(string decl)
    {
        if (string.IsNullOrWhiteSpace(decl)) return null;
        decl = decl.Trim().ToLowerInvariant();
        int i = decl.IndexOf('(');
        string name = (i < 0 ? decl : decl[..i]).Trim();
        var args = i < 0 ? Array.Empty<string>() : decl[(i + 1)..].TrimEnd(')', ' ').Split(',').Select(a => a.Trim()).ToArray();
        int A(int k, int dflt) => k < args.Length ? (args[k] == "max" ? -1 : int.TryParse(args[k], out var n) ? n : dflt) : dflt;
        switch (name)
        {
            case "int": case "integer": return new TType("int");
            case "bigint": case "tinyint": case "bit": case "real": case "float": case "datetime": return new TType(name);
            case "decimal": return new TType("decimal", 0, (byte)A(0, 18), (byte)A(1, 0));
            case "nvarchar": case "varchar": return new TType(name, A(0, 1));
            // Types SQL Server accepts but this list lacks, such as smallint, char, nchar or date,
            // give null here.
            default: return null;
        }
    }
}

abstract class Stmt { }
sealed class Simple : Stmt { public List<Tok> T; public Simple(List<Tok> t) { T = t; } }
sealed class IfStmt : Stmt { public List<Tok> Cond; public Stmt Then; }
sealed class Block : Stmt { public List<Stmt> Body = new(); }

static class TSql
{
    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public const string DtFmt = "yyyy-MM-dd HH:mm:ss.fff";
    public const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";

    static readonly HashSet<string> Starts = new(StringComparer.OrdinalIgnoreCase)
    { "select", "insert", "update", "delete", "if", "begin", "end", "create", "alter", "exec", "truncate" };
    static readonly HashSet<string> NotAlias = new(StringComparer.OrdinalIgnoreCase)
    { "end", "null", "distinct", "all", "as", "and", "or", "not", "is", "in", "like", "between", "then", "else", "when", "case", "asc", "desc" };

    // ---------------------------------------------------------------- tokens
    public static List<Tok> Lex(string s)
    {
        var r = new List<Tok>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i], d = i + 1 < n ? s[i + 1] : '\0';
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && d == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if ((c == 'N' || c == 'n') && d == '\'') { i++; c = '\''; }
            // Only single quotes and brackets delimit text here. Double-quoted names, which SQL
            // Server reads as identifiers under its default QUOTED_IDENTIFIER ON, come out as
            // separate operator tokens.
            if (c == '\'' || c == '[')
            {
                char close = c == '[' ? ']' : c;
                var sb = new StringBuilder(); i++;
                while (true)
                {
                    if (i >= n) throw new SqlErr(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                    if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                r.Add(new Tok(c == '\'' ? K.Str : K.Quoted, sb.ToString()));
                continue;
            }
            int st = i;
            // Only digits and dots are read. An exponent such as 1e5 or a binary literal such as
            // 0x1F, both valid in SQL Server, splits into a number and a word here.
            if (char.IsDigit(c) || (c == '.' && char.IsDigit(d)))
            {
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                r.Add(new Tok(K.Num, s[st..i])); continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '@')
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@')) i++;
                r.Add(new Tok(c == '@' ? K.Var : K.Word, s[st..i])); continue;
            }
            string two = i + 1 < n ? s.Substring(i, 2) : "";
            if (two is "<=" or ">=" or "<>" or "!=") { r.Add(new Tok(K.Op, two)); i += 2; continue; }
            r.Add(new Tok(K.Op, c.ToString())); i++;
        }
        return r;
    }

    /// <summary>Index of the ')' matching the '(' at <paramref name="open"/>.</summary>
    public static int Match(List<Tok> t, int open)
    {
        int depth = 0;
        for (int i = open; i < t.Count; i++)
        {
            if (t[i].IsOp("(")) depth++;
            else if (t[i].IsOp(")") && --depth == 0) return i;
        }
        throw new SqlErr(102, "Incorrect syntax: missing ')'.");
    }

    /// <summary>Ranges [s,e) between top-level commas of t[a..b).</summary>
    public static List<(int s, int e)> Split(List<Tok> t, int a, int b)
    {
        var r = new List<(int, int)>(); int depth = 0, s = a;
        for (int i = a; i < b; i++)
        {
            if (t[i].IsOp("(")) depth++;
            else if (t[i].IsOp(")")) depth--;
            else if (depth == 0 && t[i].IsOp(",")) { r.Add((s, i)); s = i + 1; }
        }
        if (b > s || r.Count > 0) r.Add((s, b));
        return r;
    }

    // ---------------------------------------------------------------- statements
    public static List<Stmt> Parse(List<Tok> t)
    {
        int p = 0; var r = new List<Stmt>();
        while (p < t.Count)
        {
            if (t[p].IsOp(";")) { p++; continue; }
            if (t[p].Is("end")) throw new SqlErr(156, $"Incorrect syntax near the keyword '{t[p].V}'.");
            r.Add(One(t, ref p));
        }
        return r;
    }

    static Stmt One(List<Tok> t, ref int p)
    {
        while (p < t.Count && t[p].IsOp(";")) p++;
        if (p >= t.Count) throw new SqlErr(102, "Incorrect syntax near the end of the batch.");
        var k = t[p];
        // Unlike SQL Server, this stub never attaches an ELSE to the IF. Because else is not a
        // statement start, it is left among the tokens of whichever statement it falls into.
        if (k.Is("if"))
        {
            p++;
            int s = p, depth = 0;
            for (; p < t.Count; p++)
            {
                if (t[p].IsOp("(")) depth++;
                else if (t[p].IsOp(")")) depth--;
                else if (depth == 0 && t[p].K == K.Word && Starts.Contains(t[p].V) && !t[p - 1].IsOp(".")) break;
            }
            if (p == s) throw new SqlErr(102, "Incorrect syntax near 'if'.");
            return new IfStmt { Cond = t.GetRange(s, p - s), Then = One(t, ref p) };
        }
        if (k.Is("begin"))
        {
            p++; var b = new Block();
            while (true)
            {
                if (p >= t.Count) throw new SqlErr(102, "Incorrect syntax: BEGIN without END.");
                if (t[p].IsOp(";")) { p++; continue; }
                if (t[p].Is("end")) { p++; return b; }
                b.Body.Add(One(t, ref p));
            }
        }
        if (k.Is("end")) throw new SqlErr(156, $"Incorrect syntax near the keyword '{k.V}'.");
        // a simple statement runs to the next statement-start keyword at the top level
        int start = p; string head = k.V.ToLowerInvariant(); p++;
        int dp = 0; bool sawSel = head == "select", sawValues = false;
        for (; p < t.Count; p++)
        {
            var x = t[p];
            if (x.IsOp("(")) { dp++; continue; }
            if (x.IsOp(")")) { dp--; continue; }
            if (dp > 0) continue;
            if (x.IsOp(";")) break;
            if (x.K != K.Word) continue;
            if (x.Is("values")) sawValues = true;
            var prev = t[p - 1];
            if (!Starts.Contains(x.V) || prev.IsOp(".")) continue;
            if (x.Is("select") && head == "insert" && !sawValues && !sawSel) { sawSel = true; continue; }
            break;
        }
        return new Simple(t.GetRange(start, p - start));
    }

    // ---------------------------------------------------------------- select lists
    public sealed class Item { public int S, E; public string Alias; public bool Star; }

    /// <summary>The items of the select list of the SELECT at index <paramref name="sel"/>.</summary>
    public static List<Item> Items(List<Tok> t, int sel)
    {
        int j = SkipSelectHead(t, sel, out _, out _);
        var items = new List<Item>(); int depth = 0, s = j, k = j;
        for (; k < t.Count; k++)
        {
            var x = t[k];
            if (x.IsOp("(")) depth++;
            else if (x.IsOp(")")) { if (depth == 0) break; depth--; }
            else if (depth == 0 && x.K == K.Word && (x.Is("from") || x.Is("where") || x.Is("order") || x.Is("group"))) break;
            else if (depth == 0 && x.IsOp(",")) { items.Add(MakeItem(t, s, k)); s = k + 1; }
        }
        if (k > s) items.Add(MakeItem(t, s, k));
        return items;
    }

    static Item MakeItem(List<Tok> t, int s, int e)
    {
        var it = new Item { S = s, E = e };
        if (t[e - 1].IsOp("*")) it.Star = true;
        if (e - s >= 2 && t[e - 1].IsName && !NotAlias.Contains(t[e - 1].V) && !t[e - 2].IsOp("."))
        {
            var p = t[e - 2];
            if (p.Is("as")) { it.Alias = t[e - 1].V; it.E = e - 2; }
            else if (p.K is K.Quoted or K.Num or K.Str or K.Var || p.IsOp(")") || (p.K == K.Word && !NotAlias.Contains(p.V)) || p.Is("end") || p.Is("null"))
            { it.Alias = t[e - 1].V; it.E = e - 1; }
        }
        return it;
    }

    /// <summary>Skips "select [distinct] [top n | top (n)]"; returns the index of the first item.</summary>
    public static int SkipSelectHead(List<Tok> t, int sel, out int topS, out int topE)
    {
        int j = sel + 1; topS = topE = -1;
        if (j < t.Count && t[j].Is("distinct")) j++;
        if (j < t.Count && t[j].Is("top"))
        {
            j++;
            if (j < t.Count && t[j].IsOp("(")) { int c = Match(t, j); topS = j + 1; topE = c; j = c + 1; }
            else { topS = j; topE = j + 1; j++; }
        }
        return j;
    }

    // ---------------------------------------------------------------- literals
    static readonly string[] DateFormats =
    { "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss.ff", "yyyy-MM-dd HH:mm:ss.f", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd",
      "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.fff", "M/d/yyyy H:mm:ss", "M/d/yyyy H:mm", "M/d/yyyy", "yyyy/M/d H:mm:ss", "yyyy/M/d",
      "yyyyMMdd", "yyyy-M-d H:mm:ss", "yyyy-M-d", "yyyy-MM-dd HH:mm:ss.fffffff" };

    public static bool TryDate(string s, out DateTime d) =>
        DateTime.TryParseExact(s.Trim(), DateFormats, Inv, DateTimeStyles.None, out d);

    public static string Lit(string v) => "'" + v.Replace("'", "''") + "'";
    public static string Q(string v) => "\"" + v.Replace("\"", "\"\"") + "\"";
}
