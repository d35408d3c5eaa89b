// Replaces SqlCeDataReader, SqlCeResultSet, SqlCeUpdatableRecord and ResultSetOptions of SQL Server
// Compact 4.0 (System.Data.SqlServerCe), which no package registry serves. Values come back as the
// CLR types SQL CE gives: the declared column type decides (INT → int, SMALLINT → short, BIT → bool,
// DATETIME → DateTime, FLOAT → double); computed columns (COUNT, MAX…) give int where the number fits.
using System.Collections;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
    public class SqlCeDataReader : DbDataReader
    {
        private readonly SQLiteCommand _command;
        internal readonly SQLiteDataReader Inner;

        internal SqlCeDataReader(SQLiteCommand command, SQLiteDataReader inner)
        {
            _command = command;
            Inner = inner;
        }

        private static readonly Regex IsoDate = new Regex(@"^\d{4}-\d{2}-\d{2}[ T]\d{2}:\d{2}(:\d{2}(\.\d+)?)?$", RegexOptions.Compiled);

        public override object GetValue(int ordinal)
        {
            object v;
            try { v = Inner.GetValue(ordinal); }
            catch (SQLiteException ex) { throw SqlCeException.From(ex); }
            string decl = Inner.GetDataTypeName(ordinal) ?? "";
            // SqlCeDialect declares a BIGINT IDENTITY key as INTEGER, so its values come back as
            // int whenever they fit, where SQL CE gives long for a bigint column.
            if (v is long l && (decl.Length == 0 || decl.Equals("INTEGER", StringComparison.OrdinalIgnoreCase)))
                return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;  // identity columns and computed numbers
            if (v is string s && decl.Length == 0 && IsoDate.IsMatch(s))
                return DateTime.Parse(s, CultureInfo.InvariantCulture);               // GETDATE(), MAX(date) …
            return v;
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool Read()
        {
            try { return Inner.Read(); }
            catch (SQLiteException ex) { throw SqlCeException.From(ex); }
        }

        public override bool NextResult()
        {
            try { return Inner.NextResult(); }
            catch (SQLiteException ex) { throw SqlCeException.From(ex); }
        }

        public override bool IsDBNull(int ordinal) => Inner.IsDBNull(ordinal);
        public override int FieldCount => Inner.FieldCount;
        public override bool HasRows => Inner.HasRows;
        public override bool IsClosed => Inner.IsClosed;
        public override int RecordsAffected => Inner.RecordsAffected;
        public override int Depth => 0;
        public override string GetName(int ordinal) => Inner.GetName(ordinal);
        public override int GetOrdinal(string name) => Inner.GetOrdinal(name);
        public override string GetDataTypeName(int ordinal) => Inner.GetDataTypeName(ordinal);
        public override Type GetFieldType(int ordinal)
        {
            Type t = Inner.GetFieldType(ordinal);
            string decl = Inner.GetDataTypeName(ordinal) ?? "";
            return t == typeof(long) && (decl.Length == 0 || decl.Equals("INTEGER", StringComparison.OrdinalIgnoreCase)) ? typeof(int) : t;
        }
        public override DataTable GetSchemaTable() => Inner.GetSchemaTable();
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override Guid GetGuid(int ordinal) => Inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override string GetString(int ordinal) => (string)GetValue(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => Inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => Inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);

        public override void Close()
        {
            Inner.Close();
            _command.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    [Flags]
    public enum ResultSetOptions
    {
        None = 0,
        Updatable = 2,
        Scrollable = 4,
        Sensitive = 8,
        Insensitive = 16
    }

    /// <summary>Result set over one table; Insert adds a record to that table on the command's connection and transaction.</summary>
    public sealed class SqlCeResultSet : SqlCeDataReader
    {
        private readonly SQLiteCommand _command;
        private readonly string _table;
        private readonly string[] _columns;

        internal SqlCeResultSet(SQLiteCommand command, SQLiteDataReader inner, string sql, ResultSetOptions options) : base(command, inner)
        {
            _command = command;
            Options = options;
            Match m = Regex.Match(sql ?? "", @"\bFROM\s+(\[[^\]]+\]|[\w.]+)", RegexOptions.IgnoreCase);
            _table = m.Success ? m.Groups[1].Value : throw new SqlCeException("The result set needs a SELECT from one table.", 25501);
            _columns = Enumerable.Range(0, inner.FieldCount).Select(inner.GetName).ToArray();
        }

        /// <summary>
        /// Scrollable, Sensitive and Insensitive are kept but change nothing: rows are read forward
        /// only, and Insert is the only write, with no Update, Delete or positioning as in SQL CE's
        /// result set.
        /// </summary>
        public ResultSetOptions Options { get; }
        public bool Updatable => (Options & ResultSetOptions.Updatable) != 0;

        public SqlCeUpdatableRecord CreateRecord() => new SqlCeUpdatableRecord(_columns);

        public void Insert(SqlCeUpdatableRecord record)
        {
            if (!Updatable) throw new InvalidOperationException("The result set is not updatable.");
            string cols = string.Join(", ", _columns.Select(c => "[" + c.Replace("]", "]]") + "]"));
            string pars = string.Join(", ", _columns.Select((c, i) => "@p" + i));
            using (var cmd = new SQLiteCommand("INSERT INTO " + _table + " (" + cols + ") VALUES (" + pars + ")", _command.Connection, _command.Transaction))
            {
                for (int i = 0; i < _columns.Length; i++)
                    cmd.Parameters.Add(new SQLiteParameter("@p" + i, SqlCeParameter.ToSqlite(record.GetValue(i))));
                try { cmd.ExecuteNonQuery(); }
                catch (SQLiteException ex) { throw SqlCeException.From(ex); }
            }
        }
    }

    public sealed class SqlCeUpdatableRecord
    {
        private readonly string[] _names;
        private readonly object[] _values;

        internal SqlCeUpdatableRecord(string[] names)
        {
            _names = names;
            _values = Enumerable.Repeat((object)DBNull.Value, names.Length).ToArray();
        }

        public int FieldCount => _values.Length;
        public object GetValue(int ordinal) => _values[ordinal];
        public void SetValue(int ordinal, object value) => _values[ordinal] = value ?? DBNull.Value;
        public object this[int ordinal] { get => _values[ordinal]; set => SetValue(ordinal, value); }
        public object this[string name] { get => _values[Array.IndexOf(_names, name)]; set => SetValue(Array.IndexOf(_names, name), value); }
    }
}
