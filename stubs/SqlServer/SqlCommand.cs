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
        public SqlCommand(string commandText, SqlConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public SqlConnection Connection { get; set; }
        public SqlTransaction Transaction { get; set; }
        public SqlParameterCollection Parameters { get; } = new();

        public int ExecuteNonQuery() => Run(nameof(ExecuteNonQuery)).Affected;

        public DbDataReader ExecuteReader()
        {
            var engine = Run(nameof(ExecuteReader));
            return new Reader(engine.ResultSets, engine.Affected);
        }

        public void Dispose()
        {
        }

        Engine Run(string method)
        {
            var database = Connection?.Database ?? throw new InvalidOperationException($"{method} requires an open and available Connection. The connection's current state is closed.");
            lock (database)
            {
                var own = database.Transactions.Find(transaction => transaction.Connection == Connection);
                if (own != Transaction)
                {
                    throw new InvalidOperationException(own != null
                        ? $"{method} requires the command to have a transaction when the connection assigned to the command is in a pending local transaction.  The Transaction property of the command has not been initialized."
                        : "The transaction is either not associated with the current connection or has been completed.");
                }
                if (database.Dropped) throw new SqlException("A severe error occurred on the current command: the database was dropped.");
                var engine = new Engine(database);
                try
                {
                    if (CommandType == CommandType.StoredProcedure) engine.Call(CommandText, Parameters.List);
                    else engine.Batch(CommandText, Parameters.List);
                }
                catch (Exception exception) when (exception is not SqlException)
                {
                    throw new SqlException(exception.Message, exception);
                }
                return engine;
            }
        }
    }

    public sealed class SqlParameterCollection
    {
        internal readonly List<SqlParameter> List = new();

        public SqlParameter Add(SqlParameter parameter)
        {
            List.Add(parameter);
            return parameter;
        }

        public SqlParameter Add(string parameterName, SqlDbType sqlDbType) => Add(new SqlParameter(parameterName, sqlDbType));

        /// <summary>
        /// SqlDbType stays NVarChar and DbType stays String whatever the value, whereas SqlClient
        /// infers both from the value's type.
        /// </summary>
        public SqlParameter AddWithValue(string parameterName, object value) => Add(new SqlParameter { ParameterName = parameterName, Value = value });

        public SqlParameter this[string parameterName] =>
            List.Find(parameter => Engine.Key(parameter.ParameterName).Equals(Engine.Key(parameterName), StringComparison.OrdinalIgnoreCase))
            ?? throw new IndexOutOfRangeException($"An SqlParameter with ParameterName '{parameterName}' is not contained by this SqlParameterCollection.");
    }

    public sealed class SqlParameter
    {
        public SqlParameter()
        {
        }

        public SqlParameter(string parameterName, SqlDbType dbType)
        {
            ParameterName = parameterName;
            SqlDbType = dbType;
        }

        public string ParameterName { get; set; } = "";
        public object Value { get; set; }
        public DbType DbType { get; set; } = DbType.String;
        public SqlDbType SqlDbType { get; set; } = SqlDbType.NVarChar;
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
    }

    // Rows already read from SQLite, one list per result set.
    internal sealed class Reader : DbDataReader
    {
        readonly List<(string[] Names, List<object[]> Rows)> resultSets;
        int resultSetIndex;
        int rowIndex = -1;
        bool closed;

        internal Reader(List<(string[], List<object[]>)> resultSets, int affected)
        {
            this.resultSets = resultSets;
            RecordsAffected = affected;
        }

        string[] Names => resultSetIndex < resultSets.Count ? resultSets[resultSetIndex].Names : Array.Empty<string>();
        List<object[]> Rows => resultSetIndex < resultSets.Count ? resultSets[resultSetIndex].Rows : new List<object[]>();
        static IFormatProvider Invariant => CultureInfo.InvariantCulture;

        public override bool Read()
        {
            if (closed) throw new InvalidOperationException("Invalid attempt to call Read when reader is closed.");
            if (rowIndex < Rows.Count) rowIndex++;
            return rowIndex < Rows.Count;
        }

        public override bool NextResult()
        {
            rowIndex = -1;
            return ++resultSetIndex < resultSets.Count;
        }

        public override void Close() => closed = true;
        public override bool IsClosed => closed;
        public override int RecordsAffected { get; }
        public override int Depth => 0;
        public override bool HasRows => Rows.Count > 0;
        public override int FieldCount => Names.Length;
        public override string GetName(int ordinal) => Names[ordinal];

        public override int GetOrdinal(string name)
        {
            int ordinal = Array.IndexOf(Names, name);
            if (ordinal < 0) ordinal = Array.FindIndex(Names, candidate => string.Equals(candidate, name, StringComparison.OrdinalIgnoreCase));
            return ordinal >= 0 ? ordinal : throw new IndexOutOfRangeException(name);
        }

        public override object GetValue(int ordinal) =>
            rowIndex >= 0 && rowIndex < Rows.Count ? Rows[rowIndex][ordinal] : throw new InvalidOperationException("Invalid attempt to read when no data is present.");

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override bool IsDBNull(int ordinal) => GetValue(ordinal) is DBNull;
        public override Guid GetGuid(int ordinal) => GetValue(ordinal) switch { string text => Guid.Parse(text), byte[] bytes => new Guid(bytes), var value => (Guid)value };
        public override string GetString(int ordinal) => Convert.ToString(GetValue(ordinal), Invariant);
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal), Invariant);
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal), Invariant);
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal), Invariant);
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal), Invariant);
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal), Invariant);
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal), Invariant);
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal), Invariant);
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal), Invariant);
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal), Invariant);
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal), Invariant);
        /// <summary>
        /// The type comes from the first non-null value in the current result set, and is Object
        /// when every row is null or there are no rows, whereas SqlClient uses the column's schema
        /// type.
        /// </summary>
        public override Type GetFieldType(int ordinal) => (Rows.Find(row => row[ordinal] is not DBNull)?[ordinal] ?? new object()).GetType();
        /// <summary>
        /// This gives the .NET type name, such as Int64, rather than the SQL Server type name such
        /// as int that SqlDataReader returns.
        /// </summary>
        public override string GetDataTypeName(int ordinal) => GetFieldType(ordinal).Name;
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int ordinal = 0; ordinal < count; ordinal++)
            {
                values[ordinal] = GetValue(ordinal);
            }
            return count;
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var bytes = (byte[])GetValue(ordinal);
            if (buffer == null) return bytes.Length;
            int count = (int)Math.Max(0, Math.Min(length, bytes.Length - dataOffset));
            Array.Copy(bytes, dataOffset, buffer, bufferOffset, count);
            return count;
        }

        /// <summary>
        /// This always throws, whereas SqlDataReader copies characters out of a string column.
        /// </summary>
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => throw new NotSupportedException();
    }
}
