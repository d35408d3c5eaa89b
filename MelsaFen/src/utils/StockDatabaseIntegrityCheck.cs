/*
 * Maintenance helpers for the stock database. They set null DELETED flags in ACCOUNTHISTORY to 0,
 * delegate identity reseeding to SqlCeIdentityHelper, and log counts of history and invoice rows
 * whose account no longer exists. Each query method opens its own connection from
 * FileProps.ConnString.
 */
using System;
using System.Data.SqlServerCe;
using System.Text;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.Props;

namespace MelsaFen.utils
{
    public static class StockDatabaseIntegrityCheck
    {
        /// <summary>
        /// Returns the number of rows changed. Exceptions propagate to the caller, unlike in
        /// LogDiagnosticsIfIssues.
        /// </summary>
        public static int EnsureAccountHistoryDeletedDefaults()
        {
            using (SqlCeConnection c = new SqlCeConnection(MelsaFen.Props.FileProps.ConnString))
            {
                c.Open();
                using (SqlCeCommand cmd = new SqlCeCommand("UPDATE [ACCOUNTHISTORY] SET [DELETED] = 0 WHERE [DELETED] IS NULL", c))
                    return cmd.ExecuteNonQuery();
            }
        }

        public static void EnsureDimensionIdentitySeeds()
        {
            SqlCeIdentityHelper.EnsureDimensionIdentitySeeds();
        }

        public static void LogDiagnosticsIfIssues()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                using (SqlCeConnection c = new SqlCeConnection(MelsaFen.Props.FileProps.ConnString))
                {
                    c.Open();
                    // The LEFT JOIN with A.ID IS NULL counts rows whose ACCOUNTID matches no
                    // account. Only nonzero counts are appended, so nothing is logged when both
                    // counts are 0.
                    int orphanAh = ScalarInt(c, "SELECT COUNT(*) FROM [ACCOUNTHISTORY] AH LEFT JOIN [ACCOUNTS] A ON A.[ID] = AH.[ACCOUNTID] WHERE A.[ID] IS NULL");
                    if (orphanAh > 0) sb.Append("ACCOUNTHISTORY yetimsiz=").Append(orphanAh).Append("; ");
                    int orphanInv = ScalarInt(c, "SELECT COUNT(*) FROM [INVOICES] I LEFT JOIN [ACCOUNTS] A ON A.[ID] = I.[ACCOUNTID] WHERE A.[ID] IS NULL");
                    if (orphanInv > 0) sb.Append("INVOICES yetimsiz=").Append(orphanInv).Append("; ");
                }
                if (sb.Length > 0) Logger.Info("DB_INTEGRITY", sb.ToString().Trim());
            }
            catch (Exception ex) { Logger.Error("DB_INTEGRITY", ex.Message); }
        }

        private static int ScalarInt(SqlCeConnection con, string sql)
        {
            using (SqlCeCommand cmd = new SqlCeCommand(sql, con))
            {
                object o = cmd.ExecuteScalar();
                // A null or DBNull result reads as 0.
                if (o == null || o == DBNull.Value) return 0;
                return Convert.ToInt32(o);
            }
        }
    }
}
