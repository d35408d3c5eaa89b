// Replaces SqlCeException, SqlCeLockTimeoutException, SqlCeError and SqlCeErrorCollection of
// SQL Server Compact 4.0 (System.Data.SqlServerCe), which no package registry serves. The errors
// come from SQLite and carry the native error numbers the callers test for.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : DbException
    {
        public SqlCeException(string message, int nativeError, Exception inner = null) : base(message, inner)
        {
            NativeError = nativeError;
            Errors = new SqlCeErrorCollection(new SqlCeError(message, nativeError, "SQL Server Compact ADO.NET Data Provider"));
        }

        public int NativeError { get; }
        public SqlCeErrorCollection Errors { get; }

        // 25090 lock timeout, 25016 duplicate value in a unique index, 2714 object already exists.
        internal static SqlCeException From(SQLiteException ex)
        {
            string m = ex.Message ?? "";
            if (ex.ResultCode == SQLiteErrorCode.Busy || ex.ResultCode == SQLiteErrorCode.Locked)
                return new SqlCeLockTimeoutException("SQL Server Compact timed out waiting for a lock. (25090) " + m, ex);
            if (ex.ResultCode == SQLiteErrorCode.Constraint && (m.Contains("UNIQUE") || m.Contains("PRIMARY KEY")))
                return new SqlCeException("A duplicate value cannot be inserted into a unique index. " + m, 25016, ex);
            if (m.Contains("already exists"))
                return new SqlCeException(m, 2714, ex);
            // Any other failure keeps its SQLite result code as the native error number, not a SQL
            // Server Compact one.
            return new SqlCeException(m, (int)ex.ResultCode, ex);
        }
    }

    public class SqlCeLockTimeoutException : SqlCeException
    {
        public SqlCeLockTimeoutException(string message, Exception inner = null) : base(message, 25090, inner) { }
    }

    public sealed class SqlCeError
    {
        internal SqlCeError(string message, int nativeError, string source)
        {
            Message = message;
            NativeError = nativeError;
            Source = source;
        }

        public string Message { get; }
        public int NativeError { get; }
        public string Source { get; }
        /// <summary>
        /// Both parameter arrays keep their defaults here (zeros and nulls), whereas SQL Server
        /// Compact fills them from the engine's error.
        /// </summary>
        public int[] NumericErrorParameters { get; } = new int[3];
        public string[] ErrorParameters { get; } = new string[3];
        public override string ToString() => Message;
    }

    public sealed class SqlCeErrorCollection : ICollection
    {
        private readonly List<SqlCeError> _errors = new List<SqlCeError>();

        internal SqlCeErrorCollection(SqlCeError error) { _errors.Add(error); }

        public SqlCeError this[int index] => _errors[index];
        public int Count => _errors.Count;
        object ICollection.SyncRoot => this;
        bool ICollection.IsSynchronized => false;
        public void CopyTo(Array array, int index) => ((ICollection)_errors).CopyTo(array, index);
        public IEnumerator GetEnumerator() => _errors.GetEnumerator();
    }
}
