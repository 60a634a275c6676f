// Stand-in for SQL Server / System.Data.SqlClient, written for this project's tests and sample run:
// a small T-SQL interpreter. Control flow (BEGIN/END, IF/ELSE, DECLARE, SET, SELECT @v = ..., RETURN)
// and stored procedures are handled here; every expression, condition and other statement is handed
// to SQLite as written, with the T-SQL variables bound as @-parameters.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlClient
{
    internal readonly record struct Tok(int S, int E, string T, char K, string U);

    internal sealed class Proc { public string Name, Src; public List<Tok> T; public int Body; public List<PDef> Params = new(); }

    internal sealed class PDef { public string Name, Type; public int DefA = -1, DefB; public bool Output; }

    internal sealed class Var { public string Type; public object V; public Var(string t, object v) { Type = t; V = v; } }

    internal sealed class Engine
    {
        sealed class Ret : Exception { }

        static readonly HashSet<string> Starts = new() { "BEGIN", "SET", "SELECT", "INSERT", "UPDATE", "DELETE", "RETURN", "DECLARE", "IF", "WITH" };
        readonly Db db;
        readonly Dictionary<string, Var> V = new(StringComparer.OrdinalIgnoreCase);
        string Src; List<Tok> T; int N;
        internal readonly List<(string[], List<object[]>)> Sets = new();
        internal int Affected = -1;
        int rowCount;

        internal Engine(Db database) { db = database; }

        internal static string Key(string name) => "@" + (name ?? "").TrimStart('@');

        static SqlException Err(string m) => new(m);

        // ---- entry points ----

        internal void Batch(string sql, List<SqlParameter> ps)
        {
            var dbName = ps.Find(p => Key(p.ParameterName).Equals("@DatabaseName", StringComparison.OrdinalIgnoreCase));
            if (dbName != null && Regex.IsMatch(sql, @"\bDROP\s+DATABASE\b", RegexOptions.IgnoreCase))
            {
                if (dbName.Value is string n) Db.Drop(n);
                return;
            }
            var m = Regex.Match(sql, @"^\s*CREATE\s+DATABASE\s+(\[(?:[^\]]|\]\])+\]|\w+)", RegexOptions.IgnoreCase);
            if (m.Success) { Db.Create(Unq(m.Groups[1].Value)); return; }
            Load(sql, Lex(sql));
            if (N > 1 && (T[0].U == "CREATE" || T[0].U == "ALTER") && (T[1].U is "PROC" or "PROCEDURE" or "OR")) { Define(); return; }
            foreach (var p in ps) V[Key(p.ParameterName)] = new Var(null, ToDb(p.Value));
            Run(0);
        }

        internal void Call(string name, List<SqlParameter> ps)
        {
            name = Unq(name.Split('.').Last());
            if (!db.Procs.TryGetValue(name, out var pr)) throw Err($"Could not find stored procedure '{name}'.");
            Load(pr.Src, pr.T);
            foreach (var p in ps)
                if (p.Direction != ParameterDirection.ReturnValue && Def(pr, p) == null)
                    throw Err($"Procedure or function {pr.Name} has too many arguments specified.");
            foreach (var d in pr.Params)
            {
                var p = ps.Find(x => x.Direction != ParameterDirection.ReturnValue && Def(pr, x) == d);
                object v;
                if (p != null && (p.Value != null || p.Direction != ParameterDirection.Input)) v = p.Value;
                else if (d.DefA >= 0) v = Eval(d.DefA, d.DefB);
                else throw Err($"Procedure or function '{pr.Name}' expects parameter '{d.Name}', which was not supplied.");
                V[d.Name] = new Var(d.Type, Coerce(d.Type, v));
            }
            Run(pr.Body);
            foreach (var p in ps)
                if (p.Direction is ParameterDirection.Output or ParameterDirection.InputOutput && Def(pr, p) is { Output: true } d)
                    p.Value = Conv(d.Type, V[d.Name].V);
            foreach (var p in ps) if (p.Direction == ParameterDirection.ReturnValue) p.Value = 0;
        }

        static PDef Def(Proc pr, SqlParameter p) => pr.Params.Find(d => d.Name.Equals(Key(p.ParameterName), StringComparison.OrdinalIgnoreCase));

        // CREATE [OR ALTER] PROC[EDURE] name [(] @p TYPE [= default] [OUTPUT], ... [)] AS body
        void Define()
        {
            bool replace = T[0].U == "ALTER" || T[1].U == "OR";
            int p = T[1].U == "OR" ? 4 : 2;
            var pr = new Proc { Src = Src, T = T, Name = Unq(T[p++].T) };
            while (p + 1 < N && T[p].T == ".") { pr.Name = Unq(T[p + 1].T); p += 2; }
            int a = p, d = 0;
            while (p < N && !(d == 0 && T[p].U == "AS")) d += Depth(p++);
            if (p >= N) throw Err($"Incorrect syntax near '{pr.Name}'.");
            pr.Body = p + 1;
            int b = p;
            if (a < b && T[a].T == "(" && T[b - 1].T == ")") { a++; b--; }
            foreach (var (x, y) in Split(a, b))
            {
                var pd = new PDef { Name = T[x].T };
                int te = x + 1;
                while (te < y && T[te].T != "=" && T[te].U is not ("OUTPUT" or "OUT" or "READONLY")) te++;
                pd.Type = Text(x + 1, te);
                for (int i = te; i < y; i++)
                    if (T[i].U is "OUTPUT" or "OUT") pd.Output = true;
                    else if (T[i].T == "=" && pd.DefA < 0) { pd.DefA = i + 1; pd.DefB = i + 1; }
                    else if (pd.DefA >= 0 && T[i].U != "READONLY" && !pd.Output) pd.DefB = i + 1;
                pr.Params.Add(pd);
            }
            if (db.Procs.ContainsKey(pr.Name) && !replace) throw Err($"There is already an object named '{pr.Name}' in the database.");
            db.Procs[pr.Name] = pr;
        }

        // ---- statements ----

        void Load(string src, List<Tok> t) { Src = src; T = t; N = t.Count; }

        void Run(int p)
        {
            try { while (p < N) Stmt(ref p, true); }
            catch (Ret) { }
        }

        string U(int i) => i < N ? T[i].U : "";
        bool IsVar(int i) => i < N && T[i].K == 'w' && T[i].T.StartsWith('@') && !T[i].T.StartsWith("@@");
        int Depth(int i) => T[i].T == "(" ? 1 : T[i].T == ")" ? -1 : 0;

        // Parses one statement at p; runs it only when run is true (skipped branches are only parsed).
        void Stmt(ref int p, bool run)
        {
            while (p < N && T[p].T == ";") p++;
            if (p >= N) return;
            string u = T[p].U;
            if (u == "BEGIN" && !U(p + 1).StartsWith("TRAN"))
            {
                p++;
                for (; ; )
                {
                    while (p < N && T[p].T == ";") p++;
                    if (p >= N) throw Err("Incorrect syntax: BEGIN without END.");
                    if (T[p].U == "END") { p++; return; }
                    Stmt(ref p, run);
                }
            }
            if (u == "IF")
            {
                int a = ++p, d = 0;
                while (p < N && (d > 0 || !Starts.Contains(T[p].U))) d += Depth(p++);
                if (p >= N || a == p) throw Err("Incorrect syntax near 'IF'.");
                bool c = run && Cond(a, p);
                Stmt(ref p, c);
                int q = p;
                while (q < N && T[q].T == ";") q++;
                if (U(q) == "ELSE") { p = q + 1; Stmt(ref p, run && !c); }
                return;
            }
            if (u == "SET" && !IsVar(p + 1)) { p += 3; return; } // SET NOCOUNT ON and other options
            int s = p, e = End(ref p);
            if (e == s) throw Err($"Incorrect syntax near '{T[s].T}'.");
            if (!run) return;
            if (u == "RETURN") throw new Ret();
            if (u == "DECLARE")
            {
                foreach (var (x, y) in Split(s + 1, e))
                {
                    if (!IsVar(x)) throw Err($"Incorrect syntax near '{T[x].T}'.");
                    int eq = x + 1;
                    while (eq < y && T[eq].T != "=") eq++;
                    string type = Text(x + 1, eq);
                    V[T[x].T] = new Var(type, eq < y ? Coerce(type, Eval(eq + 1, y)) : null);
                }
            }
            else if (u == "SET")
            {
                if (U(s + 2) != "=") throw Err($"Incorrect syntax near '{T[s + 1].T}'.");
                var v = Get(T[s + 1].T);
                v.V = Coerce(v.Type, Eval(s + 3, e));
            }
            else if (u == "SELECT" && IsVar(s + 1) && U(s + 2) == "=") SelectAssign(s, e);
            else
            {
                var b = new Dictionary<string, object>();
                var rows = Q(Render(s, e, b), b, out var names, out int ra);
                if (names != null) { Sets.Add((names, rows)); rowCount = rows.Count; }
                else
                {
                    rowCount = Math.Max(0, ra);
                    if (u is "INSERT" or "UPDATE" or "DELETE") Affected = Math.Max(0, Affected) + rowCount;
                }
            }
        }

        // End of the statement at p: a ';' (consumed), or an END / ELSE closing the enclosing block.
        int End(ref int p)
        {
            int d = 0, c = 0;
            for (; p < N; p++)
            {
                var t = T[p];
                if (t.K != 'w' && t.K != 'p') continue;
                if (t.T == "(" || t.T == ")") d += Depth(p);
                else if (t.U == "CASE") c++;
                else if (t.T == ";" && d == 0) return p++;
                else if (t.U == "END") { if (c > 0) c--; else if (d == 0) return p; }
                else if (t.U == "ELSE" && c == 0 && d == 0) return p;
            }
            return N;
        }

        // SELECT @a = expr, @b = expr FROM ... : assigns from the rows found (the last one wins).
        void SelectAssign(int s, int e)
        {
            int f = s + 1, d = 0;
            while (f < e && !(d == 0 && T[f].U == "FROM")) d += Depth(f++);
            var b = new Dictionary<string, object>();
            var targets = new List<Var>();
            var sb = new StringBuilder("SELECT ");
            foreach (var (x, y) in Split(s + 1, f))
            {
                if (!IsVar(x) || U(x + 1) != "=") throw Err("A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
                targets.Add(Get(T[x].T));
                if (targets.Count > 1) sb.Append(", ");
                sb.Append(Render(x + 2, y, b));
            }
            if (f < e) sb.Append(' ').Append(Render(f, e, b));
            var rows = Q(sb.ToString(), b, out _, out _);
            foreach (var r in rows)
                for (int i = 0; i < targets.Count; i++) targets[i].V = Coerce(targets[i].Type, r[i]);
            rowCount = rows.Count;
        }

        List<(int, int)> Split(int a, int b)
        {
            var l = new List<(int, int)>();
            int d = 0, x = a;
            for (int i = a; i < b; i++)
            {
                d += Depth(i);
                if (d == 0 && T[i].T == ",") { l.Add((x, i)); x = i + 1; }
            }
            if (x < b) l.Add((x, b));
            return l;
        }

        Var Get(string name) => V.TryGetValue(name, out var v) ? v : throw Err($"Must declare the scalar variable \"{name}\".");

        bool Cond(int a, int b)
        {
            var d = new Dictionary<string, object>();
            return Convert.ToInt64(Scalar("SELECT CASE WHEN " + Render(a, b, d) + " THEN 1 ELSE 0 END", d)) == 1;
        }

        object Eval(int a, int b)
        {
            var d = new Dictionary<string, object>();
            return Scalar("SELECT " + Render(a, b, d), d);
        }

        object Scalar(string sql, Dictionary<string, object> b)
        {
            var rows = Q(sql, b, out _, out _);
            return rows.Count > 0 ? rows[0][0] : null;
        }

        // The source text of tokens [a, b) for SQLite, noting the variables it names; ISNULL( becomes IFNULL(.
        string Render(int a, int b, Dictionary<string, object> binds)
        {
            var sb = new StringBuilder();
            for (int i = a; i < b; i++)
            {
                var t = T[i];
                if (i > a) sb.Append(Src, T[i - 1].E, t.S - T[i - 1].E);
                if (t.U == "@@ROWCOUNT") { sb.Append(rowCount); continue; }
                if (IsVar(i)) binds[t.T] = Get(t.T).V;
                sb.Append(t.U == "ISNULL" && i + 1 < b && T[i + 1].T == "(" ? "IFNULL" : t.T);
            }
            return sb.ToString();
        }

        string Text(int a, int b) => a < b ? Src[T[a].S..T[b - 1].E] : "";

        List<object[]> Q(string sql, Dictionary<string, object> binds, out string[] names, out int affected)
        {
            using var c = db.C.CreateCommand();
            c.CommandText = sql;
            foreach (var kv in binds) c.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
            using var r = c.ExecuteReader();
            var rows = new List<object[]>();
            names = null;
            if (r.FieldCount > 0)
            {
                names = new string[r.FieldCount];
                for (int i = 0; i < names.Length; i++) names[i] = r.GetName(i);
                while (r.Read())
                {
                    var row = new object[names.Length];
                    for (int i = 0; i < row.Length; i++) row[i] = Conv(r.GetDataTypeName(i), r.GetValue(i));
                    rows.Add(row);
                }
            }
            affected = r.RecordsAffected;
            return rows;
        }

        // ---- values ----

        static string Base(string type) => (type ?? "").Split('(')[0].Trim().ToUpperInvariant();
        static bool IsInt(string t) => t is "INT" or "BIGINT" or "SMALLINT" or "TINYINT";

        // A .NET value as SQLite stores it: Guid as lowercase text, DateTime as text, bool as 1/0.
        internal static object ToDb(object v) => v switch
        {
            null or DBNull => null,
            Guid g => g.ToString(),
            DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
            bool b => b ? 1L : 0L,
            decimal or float => Convert.ToDouble(v, CultureInfo.InvariantCulture),
            Enum or int or short or byte or sbyte or ushort or uint => Convert.ToInt64(v, CultureInfo.InvariantCulture),
            char c => c.ToString(),
            _ => v
        };

        // A value assigned to a variable declared as type.
        static object Coerce(string type, object v)
        {
            v = ToDb(v);
            string t = Base(type);
            if (v is string s)
            {
                if (t == "UNIQUEIDENTIFIER" && Guid.TryParse(s, out var g)) return g.ToString();
                if ((IsInt(t) || t == "BIT") && long.TryParse(s, out var l)) v = l;
                else if (t == "BIT" && bool.TryParse(s, out var bo)) return bo ? 1L : 0L;
            }
            if (t == "BIT" && v is long n) return n != 0 ? 1L : 0L;
            if (IsInt(t) && v is double dbl) return (long)dbl;
            return v;
        }

        // A value read back (column of declared type, or OUTPUT parameter) as SqlClient returns it.
        static object Conv(string type, object v)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            return Base(type) switch
            {
                "UNIQUEIDENTIFIER" => v is string s && Guid.TryParse(s, out var g) ? g : v,
                "INT" or "SMALLINT" or "TINYINT" => v is long or double ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : v,
                "BIT" => v is long l ? l != 0 : v,
                _ => v
            };
        }

        static string Unq(string n) =>
            n.Length > 1 && n[0] == '[' ? n[1..^1].Replace("]]", "]") : n.Length > 1 && n[0] == '"' ? n[1..^1].Replace("\"\"", "\"") : n;

        // ---- tokens: words (incl. @vars), 's'trings, 'q'uoted names, 'n'umbers, 'p'unctuation; comments dropped ----

        static List<Tok> Lex(string s)
        {
            var l = new List<Tok>();
            int i = 0, n = s.Length;
            char At(int k) => k < n ? s[k] : '\0';
            while (i < n)
            {
                char c = s[i], k;
                int b = i;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && At(i + 1) == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && At(i + 1) == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
                if (c is '\'' or '[' or '"')
                {
                    k = c == '\'' ? 's' : 'q';
                    char close = c == '[' ? ']' : c;
                    for (i++; i < n; i++)
                        if (s[i] == close) { if (At(i + 1) == close) i++; else { i++; break; } }
                }
                else if (char.IsLetter(c) || c is '_' or '@' or '#')
                {
                    k = 'w';
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '@' or '#' or '$')) i++;
                }
                else if (char.IsDigit(c) || c == '.' && char.IsDigit(At(i + 1)))
                {
                    k = 'n';
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '.')) i++;
                }
                else { k = 'p'; i++; }
                string t = s[b..i];
                l.Add(new Tok(b, i, t, k, k == 'w' ? t.ToUpperInvariant() : t));
            }
            return l;
        }
    }
}
