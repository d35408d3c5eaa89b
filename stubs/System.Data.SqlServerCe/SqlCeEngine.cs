// Replaces SqlCeEngine of SQL Server Compact 4.0 (System.Data.SqlServerCe), which no package
// registry serves: CreateDatabase makes a new SQLite file, Shrink compacts it with VACUUM.
using System.Data.SQLite;
using System.IO;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine : IDisposable
    {
        public SqlCeEngine() { }
        public SqlCeEngine(string connectionString) { LocalConnectionString = connectionString; }

        public string LocalConnectionString { get; set; }

        public void CreateDatabase()
        {
            string path = SqlCeConnection.GetFilePath(LocalConnectionString);
            if (File.Exists(path))
                throw new SqlCeException("The database file already exists. [ File name = " + path + " ]", 25114);
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!Directory.Exists(dir))
                throw new SqlCeException("The path is not valid. Check the directory for the database. [ Path = " + path + " ]", 25009);
            SQLiteConnection.CreateFile(path);
        }

        public void Shrink()
        {
            using (var con = new SqlCeConnection(LocalConnectionString))
            {
                con.Open();
                using (var cmd = new SQLiteCommand("VACUUM", con.Inner))
                {
                    try { cmd.ExecuteNonQuery(); }
                    catch (SQLiteException ex) { throw SqlCeException.From(ex); }
                }
            }
        }

        // The engine holds no open file between calls.
        public void Dispose() { }
    }
}
