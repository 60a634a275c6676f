// Stand-in for SQL Server / System.Data.SqlClient, written for this project's tests and sample run:
// a small T-SQL interpreter. Control flow (BEGIN/END, IF/ELSE, SET @v = ..., SELECT @v = ...), stored
// procedures with OUTPUT parameters and CREATE/DROP DATABASE are handled here; every expression,
// condition and other statement is handed to SQLite as written, with the T-SQL variables bound as
// @-parameters; an N'...' string goes to SQLite as a plain '...' one.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlClient
{
    // Words (with @variables), 'strings', [quoted] names, numbers and punctuation; comments are dropped.
    internal enum TokenKind
    {
        Word,
        String,
        QuotedName,
        Number,
        Punctuation
    }

    internal readonly record struct Token(int Start, int End, string Text, TokenKind Kind, string Upper);

    internal sealed class Procedure
    {
        public string Name;
        public string Source;
        public List<Token> Tokens;
        public int Body;
        public List<ParameterDefinition> Parameters = new();
    }

    internal sealed class ParameterDefinition
    {
        public string Name;
        public string Type;
        public int DefaultStart = -1;
        public int DefaultEnd;
        public bool Output;
    }

    internal sealed class Variable
    {
        public string Type;
        public object Value;

        public Variable(string type, object value)
        {
            Type = type;
            Value = value;
        }
    }

    internal sealed class Engine
    {
        static readonly HashSet<string> StatementStarts = new() { "BEGIN", "SET", "SELECT", "INSERT", "UPDATE", "DELETE", "IF" };
        readonly Database database;
        /// <summary>
        /// Only procedure parameters are ever stored here. A DECLARE goes to SQLite as written and
        /// fails there, whereas SQL Server would create a local variable.
        /// </summary>
        readonly Dictionary<string, Variable> Variables = new(StringComparer.OrdinalIgnoreCase);
        string Source;
        List<Token> Tokens;
        int Count;
        internal readonly List<(string[], List<object[]>)> ResultSets = new();
        internal int Affected = -1;

        internal Engine(Database database)
        {
            this.database = database;
        }

        internal static string Key(string name) => "@" + (name ?? "").TrimStart('@');

        static SqlException Error(string message) => new(message);

        // ---- entry points ----

        internal void Batch(string sql, List<SqlParameter> parameters)
        {
            var databaseName = parameters.Find(parameter => Key(parameter.ParameterName).Equals("@DatabaseName", StringComparison.OrdinalIgnoreCase));
            if (databaseName != null && Regex.IsMatch(sql, @"\bDROP\s+DATABASE\b", RegexOptions.IgnoreCase))
            {
                // The database dropped is the one named by the @DatabaseName value, not the name
                // written after DROP DATABASE. A value that is not a string drops nothing and
                // raises no error, unlike SQL Server, which drops the database named in the
                // statement.
                if (databaseName.Value is string name) Database.Drop(name);
                return;
            }
            var create = Regex.Match(sql, @"^\s*IF\s+DB_ID\(@DatabaseName\)\s+IS\s+NULL\s+CREATE\s+DATABASE\s+(\[(?:[^\]]|\]\])+\]|\w+)", RegexOptions.IgnoreCase);
            if (create.Success)
            {
                string name = Unquote(create.Groups[1].Value);
                if (Database.Get(name) == null) Database.Create(name);
                return;
            }
            Load(sql, Tokenize(sql));
            if (Count > 1 && Tokens[0].Upper == "CREATE" && Tokens[1].Upper is "PROC" or "PROCEDURE")
            {
                Define();
                return;
            }
            // Parameters of a text command are never bound as variables, so any @name that reaches
            // Render throws 'Must declare the scalar variable', whereas SqlClient sends the
            // parameters along with the batch.
            Run(0);
        }

        internal void Call(string name, List<SqlParameter> parameters)
        {
            // Only the last dotted part is kept, so a schema prefix is ignored, whereas SQL Server
            // looks the procedure up within that schema.
            name = Unquote(name.Split('.').Last());
            if (!database.Procedures.TryGetValue(name, out var procedure)) throw Error($"Could not find stored procedure '{name}'.");
            Load(procedure.Source, procedure.Tokens);
            foreach (var parameter in parameters)
            {
                if (FindDefinition(procedure, parameter) == null) throw Error($"Procedure or function {procedure.Name} has too many arguments specified.");
            }
            foreach (var definition in procedure.Parameters)
            {
                var parameter = parameters.Find(candidate => Key(candidate.ParameterName).Equals(definition.Name, StringComparison.OrdinalIgnoreCase));
                object value;
                if (parameter != null && (parameter.Value != null || parameter.Direction != ParameterDirection.Input)) value = parameter.Value;
                else if (definition.DefaultStart >= 0) value = Evaluate(definition.DefaultStart, definition.DefaultEnd);
                else throw Error($"Procedure or function '{procedure.Name}' expects parameter '{definition.Name}', which was not supplied.");
                Variables[definition.Name] = new Variable(definition.Type, Coerce(definition.Type, value));
            }
            Run(procedure.Body);
            foreach (var parameter in parameters)
            {
                // Only Output parameters are written back. InputOutput ones keep the value they
                // were sent with, while SqlClient updates both.
                if (parameter.Direction == ParameterDirection.Output && FindDefinition(procedure, parameter) is { Output: true } definition)
                {
                    parameter.Value = FromDatabase(definition.Type, Variables[definition.Name].Value);
                }
            }
        }

        static ParameterDefinition FindDefinition(Procedure procedure, SqlParameter parameter) =>
            procedure.Parameters.Find(definition => definition.Name.Equals(Key(parameter.ParameterName), StringComparison.OrdinalIgnoreCase));

        // CREATE PROC[EDURE] name [(] @p TYPE [= default] [OUTPUT], ... [)] AS body
        void Define()
        {
            int position = 2;
            var procedure = new Procedure { Source = Source, Tokens = Tokens, Name = Unquote(Tokens[position++].Text) };
            while (position + 1 < Count && Tokens[position].Text == ".")
            {
                procedure.Name = Unquote(Tokens[position + 1].Text);
                position += 2;
            }
            int start = position;
            int depth = 0;
            while (position < Count && !(depth == 0 && Tokens[position].Upper == "AS"))
            {
                depth += Depth(position++);
            }
            if (position >= Count) throw Error($"Incorrect syntax near '{procedure.Name}'.");
            procedure.Body = position + 1;
            int end = position;
            if (start < end && Tokens[start].Text == "(" && Tokens[end - 1].Text == ")")
            {
                start++;
                end--;
            }
            foreach (var (first, last) in Split(start, end))
            {
                var definition = new ParameterDefinition { Name = Tokens[first].Text };
                int typeEnd = first + 1;
                while (typeEnd < last && Tokens[typeEnd].Text != "=" && Tokens[typeEnd].Upper is not ("OUTPUT" or "OUT" or "READONLY")) typeEnd++;
                definition.Type = Text(first + 1, typeEnd);
                for (int index = typeEnd; index < last; index++)
                {
                    if (Tokens[index].Upper is "OUTPUT" or "OUT")
                    {
                        definition.Output = true;
                    }
                    else if (Tokens[index].Text == "=" && definition.DefaultStart < 0)
                    {
                        definition.DefaultStart = index + 1;
                        definition.DefaultEnd = index + 1;
                    }
                    else if (definition.DefaultStart >= 0 && Tokens[index].Upper != "READONLY" && !definition.Output)
                    {
                        definition.DefaultEnd = index + 1;
                    }
                }
                procedure.Parameters.Add(definition);
            }
            if (database.Procedures.ContainsKey(procedure.Name)) throw Error($"There is already an object named '{procedure.Name}' in the database.");
            database.Procedures[procedure.Name] = procedure;
        }

        // ---- statements ----

        void Load(string source, List<Token> tokens)
        {
            Source = source;
            Tokens = tokens;
            Count = tokens.Count;
        }

        void Run(int position)
        {
            while (position < Count) Statement(ref position, true);
        }

        string UpperAt(int index) => index < Count ? Tokens[index].Upper : "";
        bool IsVariable(int index) => index < Count && Tokens[index].Kind == TokenKind.Word && Tokens[index].Text.StartsWith('@') && !Tokens[index].Text.StartsWith("@@");
        int Depth(int index) => Tokens[index].Text == "(" ? 1 : Tokens[index].Text == ")" ? -1 : 0;

        void SkipSemicolons(ref int position)
        {
            while (position < Count && Tokens[position].Text == ";") position++;
        }

        // Parses one statement at position; runs it only when run is true (skipped branches are only parsed).
        void Statement(ref int position, bool run)
        {
            SkipSemicolons(ref position);
            if (position >= Count) return;
            string word = Tokens[position].Upper;
            if (word == "BEGIN" && !UpperAt(position + 1).StartsWith("TRAN"))
            {
                position++;
                for (; ; )
                {
                    SkipSemicolons(ref position);
                    if (position >= Count) throw Error("Incorrect syntax: BEGIN without END.");
                    if (Tokens[position].Upper == "END")
                    {
                        position++;
                        return;
                    }
                    Statement(ref position, run);
                }
            }
            if (word == "IF")
            {
                int conditionStart = ++position;
                int depth = 0;
                while (position < Count && (depth > 0 || !StatementStarts.Contains(Tokens[position].Upper))) depth += Depth(position++);
                if (position >= Count || conditionStart == position) throw Error("Incorrect syntax near 'IF'.");
                bool condition = run && Condition(conditionStart, position);
                Statement(ref position, condition);
                int next = position;
                SkipSemicolons(ref next);
                if (UpperAt(next) == "ELSE")
                {
                    position = next + 1;
                    Statement(ref position, run && !condition);
                }
                return;
            }
            if (word == "SET" && !IsVariable(position + 1))
            {
                // Exactly three tokens are skipped, so SET NOCOUNT ON is parsed but has no effect:
                // INSERT, UPDATE and DELETE counts still add up, where SQL Server would make
                // ExecuteNonQuery return -1. A longer option such as SET TRANSACTION ISOLATION
                // LEVEL leaves its remaining words to be read as the next statement.
                position += 3; // SET NOCOUNT ON and other options
                return;
            }
            int start = position;
            int end = StatementEnd(ref position);
            if (end == start) throw Error($"Incorrect syntax near '{Tokens[start].Text}'.");
            if (!run) return;
            if (word == "SET")
            {
                if (UpperAt(start + 2) != "=") throw Error($"Incorrect syntax near '{Tokens[start + 1].Text}'.");
                var variable = GetVariable(Tokens[start + 1].Text);
                variable.Value = Coerce(variable.Type, Evaluate(start + 3, end));
            }
            else if (word == "SELECT" && IsVariable(start + 1) && UpperAt(start + 2) == "=")
            {
                SelectAssign(start, end);
            }
            else
            {
                var bindings = new Dictionary<string, object>();
                var rows = Query(Render(start, end, bindings), bindings, out var names, out int affected);
                if (names != null) ResultSets.Add((names, rows));
                else if (word is "INSERT" or "UPDATE" or "DELETE") Affected = Math.Max(0, Affected) + Math.Max(0, affected);
            }
        }

        // End of the statement at position: a ';' (consumed), or an END / ELSE closing the enclosing block.
        int StatementEnd(ref int position)
        {
            int depth = 0;
            int openCases = 0;
            for (; position < Count; position++)
            {
                var token = Tokens[position];
                if (token.Kind != TokenKind.Word && token.Kind != TokenKind.Punctuation) continue;
                if (token.Text == "(" || token.Text == ")")
                {
                    depth += Depth(position);
                }
                else if (token.Upper == "CASE")
                {
                    openCases++;
                }
                else if (token.Text == ";" && depth == 0)
                {
                    return position++;
                }
                else if (token.Upper == "END")
                {
                    if (openCases > 0) openCases--;
                    else if (depth == 0) return position;
                }
                else if (token.Upper == "ELSE" && openCases == 0 && depth == 0)
                {
                    return position;
                }
            }
            return Count;
        }

        // SELECT @a = expr, @b = expr FROM ... : assigns from the rows found (the last one wins).
        void SelectAssign(int start, int end)
        {
            int from = start + 1;
            int depth = 0;
            while (from < end && !(depth == 0 && Tokens[from].Upper == "FROM")) depth += Depth(from++);
            var bindings = new Dictionary<string, object>();
            var targets = new List<Variable>();
            var sql = new StringBuilder("SELECT ");
            foreach (var (first, last) in Split(start + 1, from))
            {
                if (!IsVariable(first) || UpperAt(first + 1) != "=") throw Error("A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
                targets.Add(GetVariable(Tokens[first].Text));
                if (targets.Count > 1) sql.Append(", ");
                sql.Append(Render(first + 2, last, bindings));
            }
            if (from < end) sql.Append(' ').Append(Render(from, end, bindings));
            foreach (var row in Query(sql.ToString(), bindings, out _, out _))
            {
                for (int index = 0; index < targets.Count; index++)
                {
                    targets[index].Value = Coerce(targets[index].Type, row[index]);
                }
            }
        }

        // The [start, end) token ranges between the top-level commas.
        List<(int, int)> Split(int start, int end)
        {
            var ranges = new List<(int, int)>();
            int depth = 0;
            int first = start;
            for (int index = start; index < end; index++)
            {
                depth += Depth(index);
                if (depth == 0 && Tokens[index].Text == ",")
                {
                    ranges.Add((first, index));
                    first = index + 1;
                }
            }
            if (first < end) ranges.Add((first, end));
            return ranges;
        }

        Variable GetVariable(string name) => Variables.TryGetValue(name, out var variable) ? variable : throw Error($"Must declare the scalar variable \"{name}\".");

        bool Condition(int start, int end)
        {
            var bindings = new Dictionary<string, object>();
            // Conditions are judged by SQLite, whose default BINARY collation makes 'a' = 'A'
            // false between literals or variables, while SQL Server under a case-insensitive
            // collation finds them equal.
            return Convert.ToInt64(Scalar("SELECT CASE WHEN " + Render(start, end, bindings) + " THEN 1 ELSE 0 END", bindings)) == 1;
        }

        object Evaluate(int start, int end)
        {
            var bindings = new Dictionary<string, object>();
            return Scalar("SELECT " + Render(start, end, bindings), bindings);
        }

        object Scalar(string sql, Dictionary<string, object> bindings)
        {
            var rows = Query(sql, bindings, out _, out _);
            return rows.Count > 0 ? rows[0][0] : null;
        }

        // The source text of tokens [start, end) for SQLite, noting the variables it names.
        string Render(int start, int end, Dictionary<string, object> bindings)
        {
            var sql = new StringBuilder();
            for (int index = start; index < end; index++)
            {
                var token = Tokens[index];
                if (index > start) sql.Append(Source, Tokens[index - 1].End, token.Start - Tokens[index - 1].End);
                if (IsVariable(index)) bindings[token.Text] = GetVariable(token.Text).Value;
                sql.Append(token.Text);
            }
            return sql.ToString();
        }

        string Text(int start, int end) => start < end ? Source[Tokens[start].Start..Tokens[end - 1].End] : "";

        List<object[]> Query(string sql, Dictionary<string, object> bindings, out string[] names, out int affected)
        {
            using var command = database.Connection.CreateCommand();
            command.CommandText = sql;
            foreach (var binding in bindings) command.Parameters.AddWithValue(binding.Key, binding.Value ?? DBNull.Value);
            using var reader = command.ExecuteReader();
            var rows = new List<object[]>();
            names = null;
            if (reader.FieldCount > 0)
            {
                names = new string[reader.FieldCount];
                for (int ordinal = 0; ordinal < names.Length; ordinal++) names[ordinal] = reader.GetName(ordinal);
                while (reader.Read())
                {
                    var row = new object[names.Length];
                    for (int ordinal = 0; ordinal < row.Length; ordinal++) row[ordinal] = FromDatabase(reader.GetDataTypeName(ordinal), reader.GetValue(ordinal));
                    rows.Add(row);
                }
            }
            affected = reader.RecordsAffected;
            return rows;
        }

        // ---- values ----

        static string BaseType(string type) => (type ?? "").Split('(')[0].Trim().ToUpperInvariant();
        static bool IsInteger(string type) => type is "INT" or "BIGINT" or "SMALLINT" or "TINYINT";

        // A .NET value as SQLite stores it: Guid as lowercase text, DateTime as text, bool as 1/0.
        static object ToDatabase(object value) => value switch
        {
            null or DBNull => null,
            Guid guid => guid.ToString(),
            DateTime date => date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
            bool flag => flag ? 1L : 0L,
            decimal or float => Convert.ToDouble(value, CultureInfo.InvariantCulture),
            Enum or int or short or byte or sbyte or ushort or uint => Convert.ToInt64(value, CultureInfo.InvariantCulture),
            char character => character.ToString(),
            _ => value
        };

        // A value assigned to a variable declared as type.
        static object Coerce(string type, object value)
        {
            value = ToDatabase(value);
            string baseType = BaseType(type);
            if (value is string text)
            {
                if (baseType == "UNIQUEIDENTIFIER" && Guid.TryParse(text, out var guid)) return guid.ToString();
                if ((IsInteger(baseType) || baseType == "BIT") && long.TryParse(text, out var number)) value = number;
                else if (baseType == "BIT" && bool.TryParse(text, out var flag)) return flag ? 1L : 0L;
            }
            if (baseType == "BIT" && value is long bit) return bit != 0 ? 1L : 0L;
            if (IsInteger(baseType) && value is double real) return (long)real;
            // The length in a type such as NVARCHAR(5) is dropped by BaseType, so a longer string
            // is kept whole. SQL Server cuts the value to the declared length when it is assigned
            // to the variable.
            return value;
        }

        // A value read back (column of declared type, or OUTPUT parameter) as SqlClient returns it.
        static object FromDatabase(string type, object value)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            return BaseType(type) switch
            {
                "UNIQUEIDENTIFIER" => value is string text && Guid.TryParse(text, out var guid) ? guid : value,
                "INT" or "SMALLINT" or "TINYINT" => value is long or double ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : value,
                "BIT" => value is long bit ? bit != 0 : value,
                "DATETIME2" => value is string date ? DateTime.Parse(date, CultureInfo.InvariantCulture) : value,
                _ => value
            };
        }

        static string Unquote(string name) =>
            name.Length > 1 && name[0] == '[' ? name[1..^1].Replace("]]", "]")
            : name.Length > 1 && name[0] == '"' ? name[1..^1].Replace("\"\"", "\"")
            : name;

        // ---- tokens ----

        static List<Token> Tokenize(string source)
        {
            var tokens = new List<Token>();
            int position = 0;
            int length = source.Length;
            char At(int index) => index < length ? source[index] : '\0';
            while (position < length)
            {
                char character = source[position];
                int start = position;
                TokenKind kind;
                if (char.IsWhiteSpace(character))
                {
                    position++;
                    continue;
                }
                if (character == '-' && At(position + 1) == '-')
                {
                    while (position < length && source[position] != '\n') position++;
                    continue;
                }
                if (character == '/' && At(position + 1) == '*')
                {
                    int commentEnd = source.IndexOf("*/", position + 2, StringComparison.Ordinal);
                    position = commentEnd < 0 ? length : commentEnd + 2;
                    continue;
                }
                int textStart = start;
                if (character is 'N' or 'n' && At(position + 1) == '\'')
                {
                    // N'...' is a Unicode string, as every SQLite string is: the token leaves out the N.
                    textStart = ++position;
                    character = '\'';
                }
                if (character is '\'' or '[' or '"')
                {
                    kind = character == '\'' ? TokenKind.String : TokenKind.QuotedName;
                    char close = character == '[' ? ']' : character;
                    for (position++; position < length; position++)
                    {
                        if (source[position] != close) continue;
                        if (At(position + 1) == close)
                        {
                            position++;
                        }
                        else
                        {
                            position++;
                            break;
                        }
                    }
                }
                else if (char.IsLetter(character) || character is '_' or '@' or '#')
                {
                    kind = TokenKind.Word;
                    while (position < length && (char.IsLetterOrDigit(source[position]) || source[position] is '_' or '@' or '#' or '$')) position++;
                }
                else if (char.IsDigit(character) || character == '.' && char.IsDigit(At(position + 1)))
                {
                    kind = TokenKind.Number;
                    while (position < length && (char.IsLetterOrDigit(source[position]) || source[position] == '.')) position++;
                }
                else
                {
                    kind = TokenKind.Punctuation;
                    position++;
                }
                string text = source[textStart..position];
                tokens.Add(new Token(start, position, text, kind, kind == TokenKind.Word ? text.ToUpperInvariant() : text));
            }
            return tokens;
        }
    }
}
