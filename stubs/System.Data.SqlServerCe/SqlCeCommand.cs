// Replaces SqlCeCommand, SqlCeParameter and SqlCeParameterCollection of SQL Server Compact 4.0
// (System.Data.SqlServerCe), which no package registry serves. The SQL CE text is turned into
// SQLite's by SqlCeDialect and run by System.Data.SQLite.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : DbCommand
    {
        private SqlCeConnection _connection;
        private SqlCeTransaction _transaction;
        private readonly SqlCeParameterCollection _parameters = new SqlCeParameterCollection();

        public SqlCeCommand() { }
        public SqlCeCommand(string commandText) { CommandText = commandText; }
        public SqlCeCommand(string commandText, SqlCeConnection connection) { CommandText = commandText; _connection = connection; }
        public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction)
        {
            CommandText = commandText;
            _connection = connection;
            _transaction = transaction;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        /// <summary>
        /// CommandType is stored but never read: Build always runs CommandText as SQL, so
        /// TableDirect, which SQL CE takes as the name of a table to open, gets no special handling
        /// in this stub.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SqlCeConnection Connection { get => _connection; set => _connection = value; }
        protected override DbConnection DbConnection { get => _connection; set => _connection = (SqlCeConnection)value; }

        public new SqlCeTransaction Transaction { get => _transaction; set => _transaction = value; }
        protected override DbTransaction DbTransaction { get => _transaction; set => _transaction = (SqlCeTransaction)value; }

        public new SqlCeParameterCollection Parameters => _parameters;
        protected override DbParameterCollection DbParameterCollection => _parameters;

        public new SqlCeParameter CreateParameter() => new SqlCeParameter();
        protected override DbParameter CreateDbParameter() => CreateParameter();

        // SQLite prepares every statement when it runs; nothing is kept between runs.
        public override void Prepare() { }

        public override void Cancel() => _connection?.Inner?.Cancel();

        private static readonly Regex ParamName = new Regex(@"(?<![@\w])[@:$]\w+", RegexOptions.Compiled);

        /// <summary>Builds the SQLite command: dialect turned, each parameter named in the SQL bound by name.</summary>
        private SQLiteCommand Build()
        {
            if (_connection == null || _connection.Inner == null)
                throw new InvalidOperationException("ExecuteReader requires an open and available Connection.");
            string sql = SqlCeDialect.Translate(CommandText ?? "", _connection.Inner);
            var cmd = new SQLiteCommand(sql, _connection.Inner, _transaction?.Inner);
            if (CommandTimeout > 0) cmd.CommandTimeout = CommandTimeout;
            foreach (string name in ParamName.Matches(SqlCeDialect.StripLiterals(sql)).Cast<Match>().Select(m => m.Value).Distinct())
            {
                SqlCeParameter p = _parameters.Find(name);
                if (p == null) continue;
                // Only the value, after ToSqlite, is bound; SqlDbType and Size are not passed on,
                // so SQLite types the value from its CLR type, where SQL CE converts it to the
                // parameter's declared type.
                cmd.Parameters.Add(new SQLiteParameter(name, SqlCeParameter.ToSqlite(p.Value)));
            }
            return cmd;
        }

        public override int ExecuteNonQuery()
        {
            using (var cmd = Build())
            {
                try { return cmd.ExecuteNonQuery(); }
                catch (SQLiteException ex) { throw SqlCeException.From(ex); }
            }
        }

        public override object ExecuteScalar()
        {
            using (var r = ExecuteReader())
                return r.Read() && r.FieldCount > 0 ? r.GetValue(0) : null;
        }

        public new SqlCeDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);
        public new SqlCeDataReader ExecuteReader(CommandBehavior behavior) => (SqlCeDataReader)ExecuteDbDataReader(behavior);

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var cmd = Build();
            try { return _connection.Track(new SqlCeDataReader(cmd, cmd.ExecuteReader(behavior))); }
            catch (SQLiteException ex) { cmd.Dispose(); throw SqlCeException.From(ex); }
        }

        /// <summary>An updatable result set over "SELECT … FROM table": rows are added with CreateRecord/Insert.</summary>
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            var cmd = Build();
            try { return _connection.Track(new SqlCeResultSet(cmd, cmd.ExecuteReader(), CommandText, options)); }
            catch (SQLiteException ex) { cmd.Dispose(); throw SqlCeException.From(ex); }
        }
    }

    public sealed class SqlCeParameter : DbParameter
    {
        /// <summary>
        /// The type stays NVarChar until it is set, and giving a Value never changes it, unlike SQL
        /// CE, which infers the type from the value.
        /// </summary>
        private SqlDbType _sqlDbType = SqlDbType.NVarChar;

        public SqlCeParameter() { }
        public SqlCeParameter(string name, object value) { ParameterName = name; Value = value; }
        public SqlCeParameter(string name, SqlDbType type, int size = 0) { ParameterName = name; SqlDbType = type; Size = size; }

        public override string ParameterName { get; set; } = "";
        public override object Value { get; set; }
        public override int Size { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

        public SqlDbType SqlDbType { get => _sqlDbType; set => _sqlDbType = value; }

        public override DbType DbType
        {
            get
            {
                switch (_sqlDbType)
                {
                    case SqlDbType.Int: return DbType.Int32;
                    case SqlDbType.BigInt: return DbType.Int64;
                    case SqlDbType.SmallInt: return DbType.Int16;
                    case SqlDbType.TinyInt: return DbType.Byte;
                    case SqlDbType.Bit: return DbType.Boolean;
                    case SqlDbType.Float: return DbType.Double;
                    case SqlDbType.Real: return DbType.Single;
                    case SqlDbType.Money: case SqlDbType.Decimal: return DbType.Decimal;
                    case SqlDbType.DateTime: return DbType.DateTime;
                    case SqlDbType.UniqueIdentifier: return DbType.Guid;
                    case SqlDbType.Image: case SqlDbType.VarBinary: case SqlDbType.Binary: return DbType.Binary;
                    default: return DbType.String;
                }
            }
            set
            {
                switch (value)
                {
                    case DbType.Int32: _sqlDbType = SqlDbType.Int; break;
                    case DbType.Int64: _sqlDbType = SqlDbType.BigInt; break;
                    case DbType.Int16: _sqlDbType = SqlDbType.SmallInt; break;
                    case DbType.Byte: _sqlDbType = SqlDbType.TinyInt; break;
                    case DbType.Boolean: _sqlDbType = SqlDbType.Bit; break;
                    case DbType.Double: _sqlDbType = SqlDbType.Float; break;
                    case DbType.Single: _sqlDbType = SqlDbType.Real; break;
                    case DbType.Decimal: case DbType.Currency: _sqlDbType = SqlDbType.Decimal; break;
                    case DbType.DateTime: case DbType.Date: _sqlDbType = SqlDbType.DateTime; break;
                    case DbType.Guid: _sqlDbType = SqlDbType.UniqueIdentifier; break;
                    case DbType.Binary: _sqlDbType = SqlDbType.VarBinary; break;
                    default: _sqlDbType = SqlDbType.NVarChar; break;
                }
            }
        }

        public override void ResetDbType() => _sqlDbType = SqlDbType.NVarChar;

        /// <summary>Value as SQLite stores it: decimals as REAL, enums as their number, dates without zone, null as NULL.</summary>
        internal static object ToSqlite(object v)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (v is decimal d) return (double)d;
            if (v is DateTime dt) return DateTime.SpecifyKind(dt, DateTimeKind.Unspecified); // SQL CE keeps the clock value, no zone
            if (v is Enum) return Convert.ToInt64(v);
            if (v is char c) return c.ToString();
            return v;
        }
    }

    public sealed class SqlCeParameterCollection : DbParameterCollection
    {
        private readonly List<SqlCeParameter> _items = new List<SqlCeParameter>();

        private static string Bare(string name) => (name ?? "").TrimStart('@', ':', '$');

        internal SqlCeParameter Find(string name)
        {
            string n = Bare(name);
            return _items.FirstOrDefault(p => string.Equals(Bare(p.ParameterName), n, StringComparison.OrdinalIgnoreCase));
        }

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            var p = new SqlCeParameter(parameterName, value);
            _items.Add(p);
            return p;
        }

        public SqlCeParameter Add(string parameterName, SqlDbType type) => Add(parameterName, type, 0);

        public SqlCeParameter Add(string parameterName, SqlDbType type, int size)
        {
            var p = new SqlCeParameter(parameterName, type, size);
            _items.Add(p);
            return p;
        }

        public SqlCeParameter Add(SqlCeParameter parameter)
        {
            _items.Add(parameter);
            return parameter;
        }

        public new SqlCeParameter this[string parameterName]
        {
            get => Find(parameterName) ?? throw new IndexOutOfRangeException("The parameter " + parameterName + " is not in the collection.");
            set => _items[IndexOf(parameterName)] = value;
        }

        public new SqlCeParameter this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public override int Add(object value) { _items.Add((SqlCeParameter)value); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => _items.Contains(value as SqlCeParameter);
        public override bool Contains(string value) => Find(value) != null;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override int Count => _items.Count;
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf(value as SqlCeParameter);
        public override int IndexOf(string parameterName) => _items.IndexOf(Find(parameterName));
        public override void Insert(int index, object value) => _items.Insert(index, (SqlCeParameter)value);
        public override bool IsFixedSize => false;
        public override bool IsReadOnly => false;
        public override bool IsSynchronized => false;
        public override void Remove(object value) => _items.Remove(value as SqlCeParameter);
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => _items.Remove(Find(parameterName));
        public override object SyncRoot => this;
        protected override DbParameter GetParameter(int index) => _items[index];
        protected override DbParameter GetParameter(string parameterName) => this[parameterName];
        protected override void SetParameter(int index, DbParameter value) => _items[index] = (SqlCeParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => this[parameterName] = (SqlCeParameter)value;
    }
}
