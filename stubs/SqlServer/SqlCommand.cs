// Stand-in for SQL Server / System.Data.SqlClient, written for this project's tests and sample run:
// commands, parameters and a materialized data reader; the SQL itself goes to SQLite (see Engine.cs).
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;

namespace System.Data.SqlClient
{
    public sealed class SqlCommand : IDisposable
    {
        public SqlCommand(string commandText, SqlConnection connection) { CommandText = commandText; Connection = connection; }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public SqlConnection Connection { get; set; }
        public SqlTransaction Transaction { get; set; }
        public SqlParameterCollection Parameters { get; } = new();

        public int ExecuteNonQuery() => Run(nameof(ExecuteNonQuery)).Affected;

        public DbDataReader ExecuteReader()
        {
            var e = Run(nameof(ExecuteReader));
            return new Reader(e.Sets, e.Affected);
        }

        public void Dispose() { }

        Engine Run(string method)
        {
            var db = Connection?.Db ?? throw new InvalidOperationException($"{method} requires an open and available Connection. The connection's current state is closed.");
            lock (db)
            {
                var own = db.Txs.Find(t => t.Conn == Connection);
                if (own != Transaction)
                    throw new InvalidOperationException(own != null
                        ? $"{method} requires the command to have a transaction when the connection assigned to the command is in a pending local transaction.  The Transaction property of the command has not been initialized."
                        : "The transaction is either not associated with the current connection or has been completed.");
                if (db.Dropped) throw new SqlException("A severe error occurred on the current command: the database was dropped.");
                var e = new Engine(db);
                try
                {
                    if (CommandType == CommandType.StoredProcedure) e.Call(CommandText, Parameters.List);
                    else e.Batch(CommandText, Parameters.List);
                }
                catch (Exception x) when (x is not SqlException) { throw new SqlException(x.Message, x); }
                return e;
            }
        }
    }

    public sealed class SqlParameterCollection
    {
        internal readonly List<SqlParameter> List = new();

        public SqlParameter Add(SqlParameter p) { List.Add(p); return p; }

        public SqlParameter Add(string parameterName, SqlDbType sqlDbType) => Add(new SqlParameter(parameterName, sqlDbType));

        public SqlParameter AddWithValue(string parameterName, object value) => Add(new SqlParameter { ParameterName = parameterName, Value = value });

        public SqlParameter this[string parameterName] =>
            List.Find(p => Engine.Key(p.ParameterName).Equals(Engine.Key(parameterName), StringComparison.OrdinalIgnoreCase))
            ?? throw new IndexOutOfRangeException($"An SqlParameter with ParameterName '{parameterName}' is not contained by this SqlParameterCollection.");
    }

    public sealed class SqlParameter
    {
        public SqlParameter() { }
        public SqlParameter(string parameterName, SqlDbType dbType) { ParameterName = parameterName; SqlDbType = dbType; }

        public string ParameterName { get; set; } = "";
        public object Value { get; set; }
        public DbType DbType { get; set; } = DbType.String;
        public SqlDbType SqlDbType { get; set; } = SqlDbType.NVarChar;
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
    }

    // Rows already read from SQLite, one list per result set.
    internal sealed class Reader : DbDataReader
    {
        readonly List<(string[] Names, List<object[]> Rows)> sets;
        int set, row = -1; bool closed;

        internal Reader(List<(string[], List<object[]>)> resultSets, int affected) { sets = resultSets; RecordsAffected = affected; }

        string[] Names => set < sets.Count ? sets[set].Names : Array.Empty<string>();
        List<object[]> Rows => set < sets.Count ? sets[set].Rows : new List<object[]>();
        static IFormatProvider Inv => CultureInfo.InvariantCulture;

        public override bool Read()
        {
            if (closed) throw new InvalidOperationException("Invalid attempt to call Read when reader is closed.");
            if (row < Rows.Count) row++;
            return row < Rows.Count;
        }

        public override bool NextResult() { row = -1; return ++set < sets.Count; }
        public override void Close() => closed = true;
        public override bool IsClosed => closed;
        public override int RecordsAffected { get; }
        public override int Depth => 0;
        public override bool HasRows => Rows.Count > 0;
        public override int FieldCount => Names.Length;
        public override string GetName(int i) => Names[i];

        public override int GetOrdinal(string name)
        {
            int i = Array.IndexOf(Names, name);
            if (i < 0) i = Array.FindIndex(Names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 ? i : throw new IndexOutOfRangeException(name);
        }

        public override object GetValue(int i) =>
            row >= 0 && row < Rows.Count ? Rows[row][i] : throw new InvalidOperationException("Invalid attempt to read when no data is present.");

        public override object this[int i] => GetValue(i);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override bool IsDBNull(int i) => GetValue(i) is DBNull;
        public override Guid GetGuid(int i) => GetValue(i) switch { string s => Guid.Parse(s), byte[] b => new Guid(b), var v => (Guid)v };
        public override string GetString(int i) => Convert.ToString(GetValue(i), Inv);
        public override bool GetBoolean(int i) => Convert.ToBoolean(GetValue(i), Inv);
        public override byte GetByte(int i) => Convert.ToByte(GetValue(i), Inv);
        public override char GetChar(int i) => Convert.ToChar(GetValue(i), Inv);
        public override DateTime GetDateTime(int i) => Convert.ToDateTime(GetValue(i), Inv);
        public override decimal GetDecimal(int i) => Convert.ToDecimal(GetValue(i), Inv);
        public override double GetDouble(int i) => Convert.ToDouble(GetValue(i), Inv);
        public override float GetFloat(int i) => Convert.ToSingle(GetValue(i), Inv);
        public override short GetInt16(int i) => Convert.ToInt16(GetValue(i), Inv);
        public override int GetInt32(int i) => Convert.ToInt32(GetValue(i), Inv);
        public override long GetInt64(int i) => Convert.ToInt64(GetValue(i), Inv);
        public override Type GetFieldType(int i) => (Rows.Find(r => r[i] is not DBNull)?[i] ?? new object()).GetType();
        public override string GetDataTypeName(int i) => GetFieldType(i).Name;
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        public override long GetBytes(int i, long offset, byte[] buffer, int bufferOffset, int length)
        {
            var b = (byte[])GetValue(i);
            if (buffer == null) return b.Length;
            int n = (int)Math.Max(0, Math.Min(length, b.Length - offset));
            Array.Copy(b, offset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int i, long offset, char[] buffer, int bufferOffset, int length) => throw new NotSupportedException();
    }
}
