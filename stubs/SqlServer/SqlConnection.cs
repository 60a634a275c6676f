// Stand-in for SQL Server / System.Data.SqlClient, written for this project's tests and sample run:
// it hands the SQL to SQLite. Each database is one in-memory SQLite connection kept for the process;
// every SqlConnection to that database shares it, and a SqlTransaction is a SQLite savepoint on it.
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public sealed class SqlException : DbException
    {
        internal SqlException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    // Database is another keyword for Initial Catalog, so it is kept under that one name.
    public sealed class SqlConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SqlConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
            if (TryGetValue("Database", out object database))
            {
                Remove("Database");
                InitialCatalog = database.ToString();
            }
        }

        /// <summary>
        /// InitialCatalog can only be set in this stub, while in System.Data.SqlClient the property
        /// can also be read.
        /// </summary>
        public string InitialCatalog
        {
            set { this["Initial Catalog"] = value; }
        }
    }

    public sealed class SqlConnection : IDisposable
    {
        internal Database Database;

        public SqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        public ConnectionState State => Database != null ? ConnectionState.Open : ConnectionState.Closed;

        public void Open()
        {
            if (Database != null) throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
            if (string.IsNullOrWhiteSpace(ConnectionString)) throw new InvalidOperationException("The ConnectionString property has not been initialized.");
            // Only Database and Initial Catalog are read, and when neither is given, master is
            // used. Server, Integrated Security and the login keywords are ignored, whereas
            // System.Data.SqlClient connects to the named server and authenticates before it opens
            // the database.
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            string name = "master";
            foreach (var key in new[] { "Database", "Initial Catalog" })
            {
                if (builder.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value?.ToString())) name = value.ToString();
            }
            Database = Database.Get(name) ?? throw new SqlException($"Cannot open database \"{name}\" requested by the login. The login failed.");
        }

        public void Close()
        {
            var database = Database;
            if (database == null) return;
            lock (database)
            {
                database.Transactions.FindLast(transaction => transaction.Connection == this)?.Rollback();
            }
            Database = null;
        }

        public void Dispose() => Close();

        public SqlTransaction BeginTransaction()
        {
            var database = Database ?? throw new InvalidOperationException("BeginTransaction requires an open and available Connection.");
            lock (database)
            {
                if (database.Transactions.Exists(transaction => transaction.Connection == this)) throw new InvalidOperationException("SqlConnection does not support parallel transactions.");
                var newTransaction = new SqlTransaction(this, database, "savepoint" + (++database.SavepointCount));
                database.Execute("SAVEPOINT " + newTransaction.Name);
                database.Transactions.Add(newTransaction);
                return newTransaction;
            }
        }
    }

    // A transaction is a savepoint on the database's one SQLite connection; one begun while another
    // connection's is open nests inside it (so a write made by a second connection mid-transaction
    // lands in the open transaction instead of waiting on a lock).
    public sealed class SqlTransaction : IDisposable
    {
        internal readonly SqlConnection Connection;
        internal readonly string Name;
        readonly Database database;
        bool completed;

        internal SqlTransaction(SqlConnection connection, Database database, string name)
        {
            Connection = connection;
            this.database = database;
            Name = name;
        }

        public void Commit() => Complete("RELEASE " + Name, true);

        public void Rollback() => Complete($"ROLLBACK TO {Name}; RELEASE {Name}", false);

        public void Dispose()
        {
            lock (database)
            {
                if (database.Transactions.Contains(this)) Rollback();
            }
        }

        void Complete(string sql, bool commit)
        {
            lock (database)
            {
                int index = database.Transactions.IndexOf(this);
                if (index < 0)
                {
                    if (completed) throw new InvalidOperationException("This SqlTransaction has completed; it is no longer usable.");
                    return; // already ended with an enclosing transaction
                }
                database.Transactions.RemoveRange(index, database.Transactions.Count - index);
                completed = true;
                try
                {
                    database.Execute(sql);
                }
                catch (SqliteException exception)
                {
                    // This stub swallows a failed rollback, while System.Data.SqlClient throws
                    // when a rollback fails.
                    if (commit) throw new SqlException(exception.Message, exception);
                }
            }
        }
    }

    // One database: an in-memory SQLite connection, its stored procedures and its open transactions.
    internal sealed class Database
    {
        static readonly Dictionary<string, Database> All = new(StringComparer.OrdinalIgnoreCase);
        internal readonly SqliteConnection Connection = new("Data Source=:memory:");
        internal readonly Dictionary<string, Procedure> Procedures = new(StringComparer.OrdinalIgnoreCase);
        internal readonly List<SqlTransaction> Transactions = new();
        internal bool Dropped;
        internal int SavepointCount;

        Database()
        {
            Connection.Open();
            Execute("PRAGMA foreign_keys = ON");
            Connection.CreateFunction("NEWID", () => Guid.NewGuid().ToString());
        }

        internal void Execute(string sql)
        {
            using var command = Connection.CreateCommand();
            command.CommandText = sql;
            command.ExecuteNonQuery();
        }

        static bool IsMaster(string name) => string.Equals(name, "master", StringComparison.OrdinalIgnoreCase);

        internal static Database Get(string name)
        {
            lock (All)
            {
                if (!All.TryGetValue(name, out var database) && IsMaster(name)) All[name] = database = new Database();
                return database;
            }
        }

        internal static void Create(string name)
        {
            lock (All)
            {
                if (All.ContainsKey(name) || IsMaster(name)) throw new SqlException($"Database '{name}' already exists. Choose a different database name.");
                All[name] = new Database();
            }
        }

        internal static void Drop(string name)
        {
            Database database;
            lock (All)
            {
                if (IsMaster(name) || !All.Remove(name, out database)) return;
            }
            lock (database)
            {
                database.Dropped = true;
                database.Transactions.Clear();
                database.Connection.Dispose();
            }
        }
    }
}
