/*
 * Keeps SQL Server CE identity columns from handing out values that are already in use, and
 * recognises duplicate-key errors. EnsureNextIdentity reads the column's current maximum and its
 * AUTOINC_NEXT value from INFORMATION_SCHEMA.COLUMNS. It reseeds with ALTER TABLE only when the
 * next value is missing or not above that maximum. EnsureDimensionIdentitySeeds runs this for four
 * dimension tables, each on its own connection, and logs errors instead of throwing them.
 */
using System;
using System.Data.SqlServerCe;
using MelsaFen.Business;
using MelsaFen.Props;

namespace MelsaFen.utils
{
    /// <summary>
    /// SQL Server CE (SDF) IDENTITY için AUTOINC_NEXT okuma / ALTER / INSERT sonrası kaçışı önleme.
    /// dbcc reseed 4.0'da desteklenmez; ALTER ... IDENTITY (seed, 1) ile reset.
    /// </summary>
    public static class SqlCeIdentityHelper
    {

        /// <summary>Yalnızca dimension identity havuzu (BARCODE vb. kullanıcı-giriş alanları değil).</summary>
        public static void EnsureDimensionIdentitySeeds()
        {
            // All four calls share one try, so an exception on one table skips the tables after
            // it.
            try
            {
                EnsureNextIdentity(FileProps.ConnString, "BRANDDIMENSION", "BRANDID");
                EnsureNextIdentity(FileProps.ConnString, "CATDIMENSION", "CATID");
                EnsureNextIdentity(FileProps.ConnString, "SUBCATDIMENSION", "SUBCATID");
                EnsureNextIdentity(FileProps.ConnString, "UNITDIMENSION", "UNITID");
            }
            catch (Exception ex)
            {
                Logger.Error("SqlCeIdentityHelper.EnsureDimensionIdentitySeeds", ex.Message);
            }
        }

        /// <summary>Ayrı bağlantı ve işlem (startup vb.).</summary>
        public static void EnsureNextIdentity(string connectionString, string tableName, string idColumn)
        {
            // Blank arguments make this call do nothing.
            if (string.IsNullOrWhiteSpace(connectionString) || string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(idColumn))
                return;
            using (SqlCeConnection con = new SqlCeConnection(connectionString))
            {
                con.Open();
                // A null transaction means these commands run on the connection without a
                // transaction.
                EnsureNextIdentity(con, null, tableName, idColumn);
            }
        }

        /// <summary>
        /// Tabloda en yüksek &lt;idColumn&gt; değerine göre sonraki AUTOINC tohumunu hizalar.
        /// </summary>
        public static void EnsureNextIdentity(SqlCeConnection con, SqlCeTransaction tran, string tableName, string idColumn)
        {
            // Names are bracket-quoted because they are concatenated into the SQL text. The
            // parameterised lookup below uses the raw names.
            string quotedTable = QuoteIdentifier(tableName);
            string quotedColumn = QuoteIdentifier(idColumn);

            // On an empty table MAX is null and COALESCE turns it into 0, so the seed becomes 1.
            int maxId = 0;
            using (SqlCeCommand mx = new SqlCeCommand("SELECT COALESCE(MAX(" + quotedColumn + "), 0) FROM " + quotedTable, con, tran))
            {
                object mv = mx.ExecuteScalar();
                if (mv != null && mv != DBNull.Value)
                    maxId = Convert.ToInt32(mv);
            }

            // For example, max 41 gives minSeed 42. If AUTOINC_NEXT is already 42 or more nothing
            // changes; otherwise the column is reset to IDENTITY (42, 1).
            long minSeed = maxId + 1L;
            long? currentNext = null;

            using (SqlCeCommand cmd = new SqlCeCommand(
                "SELECT AUTOINC_NEXT FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @t AND COLUMN_NAME = @c", con, tran))
            {
                cmd.Parameters.AddWithValue("@t", tableName);
                cmd.Parameters.AddWithValue("@c", idColumn);
                object scalar = cmd.ExecuteScalar();
                // If no matching column row is found, currentNext stays null and the reseed runs.
                if (scalar != null && scalar != DBNull.Value)
                    currentNext = Convert.ToInt64(scalar);
            }

            if (currentNext.HasValue && currentNext.Value >= minSeed)
                return;

            using (SqlCeCommand alter = new SqlCeCommand(
                "ALTER TABLE " + quotedTable + " ALTER COLUMN " + quotedColumn + " IDENTITY (" + minSeed.ToString() + ", 1)", con, tran))
            {
                alter.ExecuteNonQuery();
            }

            Logger.Info("SqlCeIdentityHelper", tableName + "." + idColumn + " AUTOINC → " + minSeed.ToString() +
                " (max was " + maxId.ToString() + ")");
        }

        private static string QuoteIdentifier(string name)
        {
            // Any closing bracket is doubled, so a]b becomes [a]]b].
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>EntityFramework/SqlCe veya alt istisnalarda duplicate key (25016) tespiti.</summary>
        public static bool IsDuplicateKeyException(Exception ex)
        {
            // Walks the exception and each InnerException, so a SqlCe error wrapped by Entity
            // Framework is still found. A match is native error 25016 or message text in any
            // exception of the chain.
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                SqlCeException sce = e as SqlCeException;
                if (sce != null)
                {
                    if (sce.NativeError == 25016)
                        return true;
                    string sm = sce.Message ?? "";
                    if (sm.IndexOf("duplicate value", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        sm.IndexOf("unique index", StringComparison.OrdinalIgnoreCase) >= 0)
                        return true;
                }
                string em = e.Message ?? "";
                if (em.IndexOf("duplicate value", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    em.IndexOf("unique index", StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }
    }
}
