/*
 * Provides bulk deletion of subcategories and products in a SQL Server Compact database, plus data
 * holders for a bulk stock import. Each delete method refuses to run while IsSalesFactEmpty
 * reports sales records, then opens its own connection and does all its deletes in one
 * transaction. Any exception rolls the whole batch back, is logged, and is rethrown. The return
 * value is the number of inputs whose delete removed at least one row.
 */
using Microsoft.Win32.TaskScheduler;
using System;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Collections.Generic;
using MelsaFen.Props;
using MelsaFen.utils;

namespace MelsaFen
{
    public partial class DBOperations
    {
        /// <summary>
        /// Birden fazla alt kategoriyi toplu siler. Satış kaydı yoksa.
        /// </summary>
        public int BulkDeleteSubcategories(List<int> subcatIds)
        {
            // A null or empty list returns 0 before the sales check runs or any connection is
            // opened.
            if (subcatIds == null || subcatIds.Count == 0) return 0;
            // This check runs before the transaction starts, so a refusal throws
            // InvalidOperationException and nothing is changed.
            if (!IsSalesFactEmpty())
                throw new System.InvalidOperationException("Satış kayıtları varken toplu silme yapılamaz.");
            int deleted = 0;
            using (SqlCeConnection conn = new SqlCeConnection(FileProps.ConnString))
            {
                conn.Open();
                using (SqlCeTransaction tx = conn.BeginTransaction())
                {
                    try
                    {
                        int noneId;
                        // This finds the first subcategory whose name is blank. If none exists,
                        // ExecuteScalar gives null and noneId becomes 0, so barcodes are not
                        // reassigned.
                        using (var cmd = new SqlCeCommand("SELECT TOP(1) SUBCATID FROM SUBCATDIMENSION WHERE [NAME] = ''", conn, tx))
                        {
                            object res = cmd.ExecuteScalar();
                            noneId = res == null ? 0 : Convert.ToInt32(res);
                        }
                        foreach (int id in subcatIds)
                        {
                            // The row found by the blank-name lookup is never deleted, even if its
                            // id is in the list.
                            if (id == noneId) continue;
                            if (noneId > 0)
                            {
                                // Barcodes are moved to the blank-name subcategory before their
                                // own subcategory is deleted, so no barcode row keeps a deleted
                                // SUBCATID. For example, with noneId 1 and id 7, every barcode
                                // with SUBCATID 7 becomes 1, and then subcategory 7 is removed.
                                using (var cmd = new SqlCeCommand("UPDATE BARCODEDIMENSION SET SUBCATID = @e WHERE SUBCATID = @id", conn, tx))
                                {
                                    cmd.Parameters.AddWithValue("@e", noneId);
                                    cmd.Parameters.AddWithValue("@id", id);
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            using (var cmd = new SqlCeCommand("DELETE FROM SUBCATDIMENSION WHERE SUBCATID = @id", conn, tx))
                            {
                                cmd.Parameters.AddWithValue("@id", id);
                                // A duplicate or missing id deletes 0 rows and is not counted. For
                                // example, the list [5, 5, 99], where 99 does not exist, returns
                                // 1.
                                if (cmd.ExecuteNonQuery() > 0) deleted++;
                            }
                        }
                        tx.Commit();
                    }
                    catch (Exception ex)
                    {
                        // A failure during rollback is ignored so that the original exception is
                        // the one logged and rethrown.
                        try { tx.Rollback(); } catch { }
                        Business.Logger.Error("BulkDeleteSubcategories", ex.Message);
                        throw;
                    }
                }
            }
            return deleted;
        }

        /// <summary>
        /// Birden fazla ürünü toplu siler. Satış kaydı yoksa.
        /// </summary>
        public int BulkDeleteProducts(List<string> barcodes)
        {
            if (barcodes == null || barcodes.Count == 0) return 0;
            if (!IsSalesFactEmpty())
                throw new System.InvalidOperationException("Satış kayıtları varken toplu silme yapılamaz.");
            int deleted = 0;
            using (SqlCeConnection conn = new SqlCeConnection(FileProps.ConnString))
            {
                conn.Open();
                using (SqlCeTransaction tx = conn.BeginTransaction())
                {
                    try
                    {
                        foreach (string bc in barcodes)
                        {
                            // Input is trimmed, and null or blank entries are skipped without
                            // counting.
                            string b = (bc ?? "").Trim();
                            if (string.IsNullOrEmpty(b)) continue;
                            // An exception from this history delete is caught and ignored, so the
                            // loop still reaches the main BARCODEDIMENSION delete.
                            try
                            {
                                // Matching both the raw column and its trimmed form lets a trimmed
                                // input remove stored barcodes that have surrounding spaces.
                                using (var cmd = new SqlCeCommand("DELETE FROM [BARCODEVALUEHISTORY] WHERE BARCODE = @bc OR LTRIM(RTRIM(BARCODE)) = @bc", conn, tx))
                                { cmd.Parameters.AddWithValue("@bc", b); cmd.ExecuteNonQuery(); }
                            }
                            catch { }
                            try
                            {
                                // This removes text-history rows where the barcode appears as
                                // either the old or the new value.
                                using (var cmd = new SqlCeCommand("DELETE FROM [BARCODETEXTHISTORY] WHERE OLDBARCODE = @bc OR NEWBARCODE = @bc OR LTRIM(RTRIM(OLDBARCODE)) = @bc", conn, tx))
                                { cmd.Parameters.AddWithValue("@bc", b); cmd.ExecuteNonQuery(); }
                            }
                            catch { }
                            using (var cmd = new SqlCeCommand("DELETE FROM BARCODEDIMENSION WHERE BARCODE = @bc OR LTRIM(RTRIM(BARCODE)) = @bc", conn, tx))
                            {
                                cmd.Parameters.AddWithValue("@bc", b);
                                // The count goes up once per input barcode, even when the OR match
                                // removes several rows.
                                if (cmd.ExecuteNonQuery() > 0) deleted++;
                            }
                        }
                        tx.Commit();
                    }
                    catch (Exception ex)
                    {
                        try { tx.Rollback(); } catch { }
                        Business.Logger.Error("BulkDeleteProducts", ex.Message);
                        throw;
                    }
                }
            }
            return deleted;
        }

        //0-cashierReport, 1-cashierStock, 2-cashierOnCredit
        public string[] cashierSettings = { "CASHIERREPORT", "CASHIERSTOCK" , "CASHIERONCREDIT" };

        public DBOperations() { }
        public static int activeUser = 0;




        /// <summary>
        /// Holds one stock row to import, with its barcode, name, category, subcategory, brand and
        /// unit ids, quantity, sales and buying prices, and Kdv.
        /// </summary>
        public sealed class StockImportRow
        {
            public string Barcode { get; set; }
            public string Name { get; set; }
            public int CatId { get; set; }
            public int SubCatId { get; set; }
            public int BrandId { get; set; }
            public int UnitId { get; set; }
            public double Quantity { get; set; }
            public double SalesPrice { get; set; }
            public double BuyingPrice { get; set; }
            public double Kdv { get; set; }
        }

        /// <summary>
        /// Collects the outcome of a bulk stock import: counts of added, updated and failed rows,
        /// an error log text, and whether the import was cancelled.
        /// </summary>
        public sealed class BulkStockImportResult
        {
            public int Added { get; set; }
            public int Updated { get; set; }
            public int Errors { get; set; }
            public string ErrorLog { get; set; }
            public bool Cancelled { get; set; }
        }
    }
}
