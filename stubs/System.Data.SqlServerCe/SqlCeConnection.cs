// Replaces SqlCeConnection and SqlCeTransaction of SQL Server Compact 4.0 (System.Data.SqlServerCe),
// which no package registry serves. The .sdf file is an SQLite database opened through System.Data.SQLite.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private string _connectionString;

        static SqlCeConnection()
        {
            // UPPER/LOWER fold every letter as SQL CE does (SQLite's own fold ASCII only).
            SQLiteFunction.RegisterFunction(typeof(SqlCeUpper));
            SQLiteFunction.RegisterFunction(typeof(SqlCeLower));
        }

        public SqlCeConnection() { }
        public SqlCeConnection(string connectionString) { _connectionString = connectionString; }

        internal SQLiteConnection Inner { get; private set; }

        public override string ConnectionString
        {
            get => _connectionString ?? "";
            set => _connectionString = value;
        }

        public override string Database => "";
        public override string DataSource => GetFilePath(ConnectionString);
        public override string ServerVersion => "4.0.8876.1";
        public override ConnectionState State => Inner?.State ?? ConnectionState.Closed;

        /// <summary>
        /// Reads the file path from a SQL CE connection string: "Data Source" (|DataDirectory| and
        /// Windows backslashes resolved); the SQL CE-only keys (Max Database Size, Password…) are dropped.
        /// </summary>
        internal static string GetFilePath(string connectionString)
        {
            var b = new DbConnectionStringBuilder { ConnectionString = connectionString ?? "" };
            object ds;
            if (!b.TryGetValue("Data Source", out ds) && !b.TryGetValue("DataSource", out ds))
                throw new ArgumentException("Data Source is missing from the connection string.");
            string path = Convert.ToString(ds).Trim();
            if (path.StartsWith("|DataDirectory|", StringComparison.OrdinalIgnoreCase))
            {
                string dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
                path = Path.Combine(dir, path.Substring("|DataDirectory|".Length).TrimStart('\\', '/'));
            }
            if (Path.DirectorySeparatorChar == '/')
                path = path.Replace('\\', '/');
            return path;
        }

        /// <summary>Lock timeout in seconds: SQL CE's "Default Lock Timeout" (ms), else 5 s.</summary>
        private static int GetLockTimeout(string connectionString)
        {
            var b = new DbConnectionStringBuilder { ConnectionString = connectionString ?? "" };
            object v;
            if (b.TryGetValue("Default Lock Timeout", out v) && int.TryParse(Convert.ToString(v), out int ms) && ms > 0)
                return Math.Max(1, (ms + 999) / 1000);
            return 5;
        }

        public override void Open()
        {
            if (State == ConnectionState.Open)
                throw new InvalidOperationException("The connection is already open.");
            var sb = new SQLiteConnectionStringBuilder
            {
                DataSource = GetFilePath(ConnectionString),
                FailIfMissing = true,        // SQL CE opens only an existing file (SqlCeEngine.CreateDatabase makes it)
                JournalMode = SQLiteJournalModeEnum.Delete, // the database stays one file, as SQL CE keeps it (a copy of the .sdf holds every commit)
                DefaultTimeout = GetLockTimeout(ConnectionString),
                Pooling = false
            };
            Inner = new SQLiteConnection(sb.ConnectionString);
            try { Inner.Open(); }
            catch (SQLiteException ex) { Inner.Dispose(); Inner = null; throw SqlCeException.From(ex); }
        }

        private readonly List<SqlCeDataReader> _readers = new List<SqlCeDataReader>();

        /// <summary>Keeps the readers opened on this connection, so that Close ends them too.</summary>
        internal T Track<T>(T reader) where T : SqlCeDataReader
        {
            _readers.RemoveAll(r => r.IsClosed);
            _readers.Add(reader);
            return reader;
        }

        public override void Close()
        {
            if (Inner == null) return;
            // As SQL CE does: a reader left open ends with its connection and keeps no read lock behind.
            foreach (SqlCeDataReader r in _readers) r.Close();
            _readers.Clear();
            Inner.Dispose();
            Inner = null;
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException("SQL Server Compact has one database per file.");
        }

        public new SqlCeCommand CreateCommand() => new SqlCeCommand(null, this);
        protected override DbCommand CreateDbCommand() => CreateCommand();

        public new SqlCeTransaction BeginTransaction() => BeginTransaction(IsolationLevel.ReadCommitted);
        public new SqlCeTransaction BeginTransaction(IsolationLevel isolationLevel) => (SqlCeTransaction)BeginDbTransaction(isolationLevel);

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (Inner == null) throw new InvalidOperationException("The connection is not open.");
            try { return new SqlCeTransaction(this, Inner.BeginTransaction()); }
            catch (SQLiteException ex) { throw SqlCeException.From(ex); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;

        internal SqlCeTransaction(SqlCeConnection connection, SQLiteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        internal SQLiteTransaction Inner { get; }
        public new SqlCeConnection Connection => _connection;
        protected override DbConnection DbConnection => _connection;
        public override IsolationLevel IsolationLevel => IsolationLevel.ReadCommitted;

        public override void Commit()
        {
            try { Inner.Commit(); }
            catch (SQLiteException ex) { throw SqlCeException.From(ex); }
        }

        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    [SQLiteFunction(Name = "UPPER", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class SqlCeUpper : SQLiteFunction
    {
        public override object Invoke(object[] args) => args[0] is string s ? s.ToUpperInvariant() : args[0];
    }

    [SQLiteFunction(Name = "LOWER", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class SqlCeLower : SQLiteFunction
    {
        public override object Invoke(object[] args) => args[0] is string s ? s.ToLowerInvariant() : args[0];
    }
}
