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
        internal SqlException(string message, Exception inner = null) : base(message, inner) { }
    }

    public sealed class SqlConnection : IDisposable
    {
        internal Db Db;

        public SqlConnection(string connectionString) { ConnectionString = connectionString; }

        public string ConnectionString { get; set; }

        public ConnectionState State => Db != null ? ConnectionState.Open : ConnectionState.Closed;

        public void Open()
        {
            if (Db != null) throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
            if (string.IsNullOrWhiteSpace(ConnectionString)) throw new InvalidOperationException("The ConnectionString property has not been initialized.");
            var b = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            string name = "master";
            foreach (var key in new[] { "Database", "Initial Catalog" })
                if (b.TryGetValue(key, out var v) && !string.IsNullOrWhiteSpace(v?.ToString())) name = v.ToString();
            Db = Db.Get(name) ?? throw new SqlException($"Cannot open database \"{name}\" requested by the login. The login failed.");
        }

        public void Close()
        {
            var db = Db;
            if (db == null) return;
            lock (db) db.Txs.FindLast(t => t.Conn == this)?.Rollback();
            Db = null;
        }

        public void Dispose() => Close();

        public SqlTransaction BeginTransaction()
        {
            var db = Db ?? throw new InvalidOperationException("BeginTransaction requires an open and available Connection.");
            lock (db)
            {
                if (db.Txs.Exists(t => t.Conn == this)) throw new InvalidOperationException("SqlConnection does not support parallel transactions.");
                var tx = new SqlTransaction(this, db, "sp" + (++db.Seq));
                db.Raw("SAVEPOINT " + tx.Name);
                db.Txs.Add(tx);
                return tx;
            }
        }
    }

    // A transaction is a savepoint on the database's one SQLite connection; one begun while another
    // connection's is open nests inside it (so a write made by a second connection mid-transaction
    // lands in the open transaction instead of waiting on a lock).
    public sealed class SqlTransaction : IDisposable
    {
        internal readonly SqlConnection Conn; internal readonly string Name;
        readonly Db db; bool done;

        internal SqlTransaction(SqlConnection conn, Db database, string name) { Conn = conn; db = database; Name = name; }

        public void Commit() => End("RELEASE " + Name, true);

        public void Rollback() => End($"ROLLBACK TO {Name}; RELEASE {Name}", false);

        public void Dispose() { lock (db) if (db.Txs.Contains(this)) Rollback(); }

        void End(string sql, bool commit)
        {
            lock (db)
            {
                int i = db.Txs.IndexOf(this);
                if (i < 0)
                {
                    if (done) throw new InvalidOperationException("This SqlTransaction has completed; it is no longer usable.");
                    return; // already ended with an enclosing transaction
                }
                db.Txs.RemoveRange(i, db.Txs.Count - i);
                done = true;
                try { db.Raw(sql); }
                catch (SqliteException e) { if (commit) throw new SqlException(e.Message, e); }
            }
        }
    }

    // One database: an in-memory SQLite connection, its stored procedures and its open transactions.
    internal sealed class Db
    {
        static readonly Dictionary<string, Db> All = new(StringComparer.OrdinalIgnoreCase);
        internal readonly SqliteConnection C = new("Data Source=:memory:");
        internal readonly Dictionary<string, Proc> Procs = new(StringComparer.OrdinalIgnoreCase);
        internal readonly List<SqlTransaction> Txs = new();
        internal bool Dropped; internal int Seq;

        Db()
        {
            C.Open();
            Raw("PRAGMA foreign_keys = ON");
            C.CreateFunction("NEWID", () => Guid.NewGuid().ToString());
            C.CreateFunction("GETUTCDATE", () => Engine.ToDb(DateTime.UtcNow));
            C.CreateFunction("GETDATE", () => Engine.ToDb(DateTime.Now));
        }

        internal void Raw(string sql)
        {
            using var c = C.CreateCommand();
            c.CommandText = sql;
            c.ExecuteNonQuery();
        }

        static bool IsMaster(string name) => string.Equals(name, "master", StringComparison.OrdinalIgnoreCase);

        internal static Db Get(string name)
        {
            lock (All)
            {
                if (!All.TryGetValue(name, out var db) && IsMaster(name)) All[name] = db = new Db();
                return db;
            }
        }

        internal static void Create(string name)
        {
            lock (All)
            {
                if (All.ContainsKey(name) || IsMaster(name)) throw new SqlException($"Database '{name}' already exists. Choose a different database name.");
                All[name] = new Db();
            }
        }

        internal static void Drop(string name)
        {
            Db db;
            lock (All)
            {
                if (IsMaster(name) || !All.Remove(name, out db)) return;
            }
            lock (db) { db.Dropped = true; db.Txs.Clear(); db.C.Dispose(); }
        }
    }
}
