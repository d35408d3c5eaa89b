/*
 * Exports report rows to a file the user picks. Each public method asks for a path with a save
 * dialog and returns false on cancel. Otherwise it hands a writer delegate to Run, which shows a
 * success or error message box and logs failures. Sales report rows become either an .xlsx sheet
 * with typed cells or a CSV joined with Export.sep using Turkish number and date formats; both add
 * a leading branch column only when some row names a branch. Generic string rows go to .xlsx,
 * turning number-like cells into numbers except in the columns listed as text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using ClosedXML.Excel;
using Microsoft.Win32;

namespace MelsaFen.utils
{
    /// <summary>
    /// Rapor ekranlarının (satış raporu, cari listesi, fiş detayı) dışa aktarımı: kaydetme
    /// penceresi, ardından ClosedXML ile .xlsx (AnalyticsExport gibi) ya da ";" ayraçlı .csv.
    /// </summary>
    public static class ExcelExportHelper
    {
        /// <summary>
        /// The header order must match the column order both sales writers use, offset by one when
        /// the branch column is present.
        /// </summary>
        private static readonly string[] SalesReportHeaders =
        {
            "FİŞ NO", "BARKOD", "ÜRÜN ADI", "MİKTAR", "TARİH", "ALIŞ FİYATI", "SATIŞ FİYATI", "TUTAR", "KÂR"
        };

        /// <summary>
        /// Returns true only when the file was written; false on cancel or on a write error already
        /// reported to the user.
        /// </summary>
        public static bool ExportSalesReportRows(List<SalesReportRowVm> rows, string title)
        {
            string path = AskPath(title, "Excel Dosyası (*.xlsx)|*.xlsx", ".xlsx");
            if (path == null) return false;
            return Run(path, () => WriteSalesReportXlsx(rows, title, path));
        }

        public static bool ExportSalesReportRowsToCsv(List<SalesReportRowVm> rows, string title)
        {
            string path = AskPath(title, "CSV Dosyası (*.csv)|*.csv", ".csv");
            if (path == null) return false;
            return Run(path, () => WriteSalesReportCsv(rows, path));
        }

        /// <summary>
        /// numericCols: sayı gibi görünüp metin kalması gereken sütunlar (0 tabanlı; telefon, barkod),
        /// "@" biçimiyle yazılır. Diğer hücreler sayıya çevrilebiliyorsa sayı olarak yazılır.
        /// </summary>
        public static bool ExportRowStringsToExcel(List<string[]> rows, string title, string[] headers, int[] numericCols)
        {
            string path = AskPath(title, "Excel Dosyası (*.xlsx)|*.xlsx", ".xlsx");
            if (path == null) return false;
            return Run(path, () => WriteRowStringsXlsx(rows, title, headers, numericCols, path));
        }

        internal static void WriteSalesReportXlsx(List<SalesReportRowVm> rows, string title, string path)
        {
            rows = rows ?? new List<SalesReportRowVm>();
            // The branch column is decided once over all rows; rows without a branch then get an
            // empty cell in it.
            bool withBranch = rows.Any(r => r != null && !string.IsNullOrWhiteSpace(r.BranchName));
            using (XLWorkbook wb = new XLWorkbook())
            {
                IXLWorksheet ws = wb.Worksheets.Add(SheetName(title));
                string[] headers = withBranch ? new[] { "ŞUBE" }.Concat(SalesReportHeaders).ToArray() : SalesReportHeaders;
                WriteHeaders(ws, headers);
                // Every later column index is shifted by off, so the barcode column is 2 without
                // branches and 3 with them.
                int off = withBranch ? 1 : 0;
                // The barcode column is text-formatted so the spreadsheet keeps codes with leading
                // zeros or long digit runs as text.
                ws.Column(off + 2).Style.NumberFormat.Format = "@";
                // Row 1 holds headers; data starts at row 2, and null rows are skipped without
                // leaving a blank row.
                int row = 2;
                foreach (SalesReportRowVm r in rows.Where(x => x != null))
                {
                    if (withBranch) ws.Cell(row, 1).SetValue(r.BranchName ?? "");
                    // Rows without a display receipt number fall back to the transaction id.
                    ws.Cell(row, off + 1).SetValue(string.IsNullOrWhiteSpace(r.FisNoDisplay) ? r.TransactionId.ToString() : r.FisNoDisplay);
                    ws.Cell(row, off + 2).SetValue(r.Barcode ?? "");
                    ws.Cell(row, off + 3).SetValue(r.Name ?? "");
                    ws.Cell(row, off + 4).SetValue(r.Quantity);
                    ws.Cell(row, off + 5).SetValue(r.Timestamp);
                    ws.Cell(row, off + 5).Style.DateFormat.Format = "dd.MM.yyyy HH:mm:ss";
                    ws.Cell(row, off + 6).SetValue(r.BuyingPrice);
                    ws.Cell(row, off + 7).SetValue(r.DisplaySalesPrice);
                    ws.Cell(row, off + 8).SetValue(r.Price);
                    ws.Cell(row, off + 9).SetValue(r.Profit);
                    row++;
                }
                // Column widths are fitted after all rows are written, so they account for the
                // data as well as the headers.
                ws.Columns().AdjustToContents();
                wb.SaveAs(path);
            }
        }

        /// <summary>UTF-8 (BOM'lu) ve ";" ayraçlı, Excel'in Türkçe ayarıyla doğrudan açtığı biçim.</summary>
        internal static void WriteSalesReportCsv(List<SalesReportRowVm> rows, string path)
        {
            rows = rows ?? new List<SalesReportRowVm>();
            bool withBranch = rows.Any(r => r != null && !string.IsNullOrWhiteSpace(r.BranchName));
            CultureInfo tr = CultureInfo.GetCultureInfo("tr-TR");
            // The file is overwritten, and the UTF-8 preamble (BOM) is written so Turkish
            // characters open correctly.
            using (StreamWriter sw = new StreamWriter(path, false, new UTF8Encoding(true)))
            {
                string[] headers = withBranch ? new[] { "ŞUBE" }.Concat(SalesReportHeaders).ToArray() : SalesReportHeaders;
                sw.WriteLine(string.Join(Export.sep, headers.Select(Csv)));
                foreach (SalesReportRowVm r in rows.Where(x => x != null))
                {
                    var cells = new List<string>();
                    if (withBranch) cells.Add(r.BranchName ?? "");
                    cells.Add(string.IsNullOrWhiteSpace(r.FisNoDisplay) ? r.TransactionId.ToString() : r.FisNoDisplay);
                    cells.Add(r.Barcode ?? "");
                    cells.Add(r.Name ?? "");
                    // Quantity keeps up to three decimals with a comma, e.g. 1.5 → "1,5"; money
                    // fields always show two, e.g. 12 → "12,00".
                    cells.Add(r.Quantity.ToString("0.###", tr));
                    cells.Add(r.Timestamp.ToString("dd.MM.yyyy HH:mm:ss", tr));
                    cells.Add(r.BuyingPrice.ToString("0.00", tr));
                    cells.Add(r.DisplaySalesPrice.ToString("0.00", tr));
                    cells.Add(r.Price.ToString("0.00", tr));
                    cells.Add(r.Profit.ToString("0.00", tr));
                    sw.WriteLine(string.Join(Export.sep, cells.Select(Csv)));
                }
            }
        }

        internal static void WriteRowStringsXlsx(List<string[]> rows, string title, string[] headers, int[] numericCols, string path)
        {
            // These columns are kept as text; null means every column may be converted to a
            // number.
            HashSet<int> textCols = new HashSet<int>(numericCols ?? new int[0]);
            using (XLWorkbook wb = new XLWorkbook())
            {
                IXLWorksheet ws = wb.Worksheets.Add(SheetName(title));
                WriteHeaders(ws, headers ?? new string[0]);
                // Column indices are zero-based here and one-based in the sheet, hence the +1.
                foreach (int c in textCols)
                    ws.Column(c + 1).Style.NumberFormat.Format = "@";
                int row = 2;
                foreach (string[] cells in rows ?? new List<string[]>())
                {
                    // A null row is skipped without advancing row, so no blank line appears; rows
                    // may have different cell counts.
                    if (cells == null) continue;
                    for (int c = 0; c < cells.Length; c++)
                    {
                        string v = cells[c] ?? "";
                        double d;
                        // Cells outside the text columns that parse as numbers are stored as
                        // numbers; everything else, including blanks, is stored as text.
                        if (!textCols.Contains(c) && TryNumber(v, out d))
                            ws.Cell(row, c + 1).SetValue(d);
                        else
                            ws.Cell(row, c + 1).SetValue(v);
                    }
                    row++;
                }
                ws.Columns().AdjustToContents();
                wb.SaveAs(path);
            }
        }

        /// <summary>
        /// Under a Turkish culture "12,5" parses on the first try and "12.5" on the second;
        /// "1.234,5" fails both and stays text.
        /// </summary>
        private static bool TryNumber(string v, out double d)
        {
            // Ekranda görünen biçim (makine kültürü) önce, sonra nokta ondalıklı; binlik ayraç kabul edilmez.
            return double.TryParse(v, NumberStyles.Float, CultureInfo.CurrentCulture, out d)
                || double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }

        private static void WriteHeaders(IXLWorksheet ws, string[] headers)
        {
            for (int i = 0; i < headers.Length; i++)
            {
                // Only as many header cells as names are written and styled; a null header array
                // leaves row 1 empty.
                ws.Cell(1, i + 1).Value = headers[i];
                ws.Cell(1, i + 1).Style.Font.Bold = true;
                ws.Cell(1, i + 1).Style.Fill.BackgroundColor = XLColor.LightSteelBlue;
            }
        }

        /// <summary>
        /// Values containing ';', a quote or a line break are quoted with inner quotes doubled,
        /// e.g. a"b → "a""b"; other values pass through unchanged.
        /// </summary>
        private static string Csv(string v)
        {
            v = v ?? "";
            if (v.IndexOfAny(new[] { ';', '"', '\r', '\n' }) >= 0)
                return "\"" + v.Replace("\"", "\"\"") + "\"";
            return v;
        }

        /// <summary>Sayfa adı en çok 31 karakter olabilir ve : \ / ? * [ ] içeremez.</summary>
        private static string SheetName(string title)
        {
            // Forbidden characters are removed before trimming; an empty result becomes "Rapor",
            // and longer names are cut to 31 characters.
            string s = new string((title ?? "Rapor").Where(ch => ":\\/?*[]".IndexOf(ch) < 0).ToArray()).Trim();
            if (s.Length == 0) s = "Rapor";
            return s.Length > 31 ? s.Substring(0, 31) : s;
        }

        private static string AskPath(string title, string filter, string ext)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = filter;
            dlg.DefaultExt = ext;
            // The suggested file name is the title (or "Rapor") plus a yyyyMMdd_HHmm timestamp and
            // the extension.
            dlg.FileName = (string.IsNullOrWhiteSpace(title) ? "Rapor" : title.Trim()) + " " + DateTime.Now.ToString("yyyyMMdd_HHmm", CultureInfo.InvariantCulture) + ext;
            dlg.Title = title;
            // ShowDialog returns a nullable bool; only true counts, so a cancelled or closed
            // dialog yields null.
            return dlg.ShowDialog() == true ? dlg.FileName : null;
        }

        /// <summary>
        /// Any exception from the writer is caught; only its message is logged and shown, and false
        /// is returned.
        /// </summary>
        private static bool Run(string path, Action write)
        {
            try
            {
                write();
                MessageBox.Show("Dosya kaydedildi:\n" + path, "Dışa aktarma", MessageBoxButton.OK, MessageBoxImage.Information);
                return true;
            }
            catch (Exception ex)
            {
                MelsaFen.Business.Logger.Error("ExcelExportHelper", ex.Message);
                MessageBox.Show("Dosya yazılamadı:\n" + ex.Message, "Dışa aktarma", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
    }
}
