/*
 * Writes a successful analytics response to an .xlsx file the user picks in a save dialog, and
 * reports the outcome in message boxes. The summary sheet is always created. The table sheet and
 * the chart-data sheet are added only when the response carries that data. Table cells go through
 * FormatCell as Turkish-formatted text, while chart values are written as numbers. Any exception
 * while building or saving the workbook is shown to the user and turned into a false return.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using ClosedXML.Excel;
using Microsoft.Win32;

namespace MelsaFen.Analytics
{
    internal static class AnalyticsExport
    {
        /// <summary>
        /// Turkish culture is used for the file-name timestamp, fallback row labels and number
        /// formatting, so the output does not depend on the machine's culture.
        /// </summary>
        private static readonly CultureInfo Tr = CultureInfo.GetCultureInfo("tr-TR");

        /// <summary>
        /// Returns true only after the file is saved; a null or unsuccessful response, a cancelled
        /// dialog or any exception returns false.
        /// </summary>
        public static bool TryExport(AnalyticsResponse response, Window owner)
        {
            if (response == null || !response.Ok)
            {
                MessageBox.Show(owner, "Dışa aktarılacak başarılı bir yanıt yok.", "Excel", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Excel Dosyası (*.xlsx)|*.xlsx";
            dlg.FileName = "TrendPOS_Analitik_" + DateTime.Now.ToString("yyyyMMdd_HHmm", Tr) + ".xlsx";
            dlg.Title = "Analitik sonucu kaydet";
            // ShowDialog returns bool?, so comparing to true treats both false and null as a
            // cancel.
            if (dlg.ShowDialog(owner) != true) return false;

            try
            {
                using (XLWorkbook wb = new XLWorkbook())
                {
                    // Özet sayfası
                    IXLWorksheet wsSummary = wb.Worksheets.Add("Özet");
                    wsSummary.Cell(1, 1).Value = "Özet";
                    wsSummary.Cell(1, 1).Style.Font.Bold = true;
                    wsSummary.Cell(2, 1).Value = response.Summary ?? "";
                    wsSummary.Cell(3, 1).Value = "Intent";
                    wsSummary.Cell(3, 2).Value = response.IntentId ?? "";
                    wsSummary.Cell(4, 1).Value = "Süre (ms)";
                    wsSummary.Cell(4, 2).Value = response.ElapsedMs;

                    // Row 5 stays blank as a gap. With two insights, the header goes in row 6, the
                    // insights in rows 7–8, row 9 is left blank and the actions header lands in
                    // row 10.
                    int row = 6;
                    if (response.Insights != null && response.Insights.Count > 0)
                    {
                        wsSummary.Cell(row, 1).Value = "Yorumlar";
                        wsSummary.Cell(row, 1).Style.Font.Bold = true;
                        row++;
                        foreach (string ins in response.Insights)
                        {
                            wsSummary.Cell(row, 1).Value = ins;
                            row++;
                        }
                        // Leaves an empty row between the insights block and the actions block.
                        row++;
                    }

                    if (response.Actions != null && response.Actions.Count > 0)
                    {
                        wsSummary.Cell(row, 1).Value = "Öneriler";
                        wsSummary.Cell(row, 1).Style.Font.Bold = true;
                        row++;
                        foreach (string ac in response.Actions)
                        {
                            wsSummary.Cell(row, 1).Value = ac;
                            row++;
                        }
                    }

                    // Runs after all summary cells are written so the column widths reflect the
                    // final content.
                    wsSummary.Columns().AdjustToContents();

                    // Tablo sayfası
                    if (response.Table != null && response.Table.Count > 0)
                    {
                        IXLWorksheet wsTable = wb.Worksheets.Add("Tablo");
                        // Headers come only from the first row's keys, in that dictionary's
                        // enumeration order; keys that appear only in later rows are not exported.
                        List<string> cols = response.Table[0].Keys.ToList();
                        for (int c = 0; c < cols.Count; c++)
                        {
                            wsTable.Cell(1, c + 1).Value = cols[c];
                            wsTable.Cell(1, c + 1).Style.Font.Bold = true;
                            wsTable.Cell(1, c + 1).Style.Fill.BackgroundColor = XLColor.LightSteelBlue;
                        }
                        for (int r = 0; r < response.Table.Count; r++)
                        {
                            for (int c = 0; c < cols.Count; c++)
                            {
                                object val;
                                // A missing key leaves val null, which FormatCell turns into an
                                // empty cell.
                                response.Table[r].TryGetValue(cols[c], out val);
                                wsTable.Cell(r + 2, c + 1).Value = FormatCell(val);
                            }
                        }
                        wsTable.Columns().AdjustToContents();
                    }

                    // Grafik verisi sayfası
                    if (response.Chart != null && response.Chart.Series != null && response.Chart.Series.Count > 0)
                    {
                        IXLWorksheet wsChart = wb.Worksheets.Add("GrafikVeri");
                        wsChart.Cell(1, 1).Value = "Etiket";
                        wsChart.Cell(1, 1).Style.Font.Bold = true;
                        // A null XAxis is treated as no labels, so every row falls back to a
                        // numeric label.
                        List<string> labels = response.Chart.XAxis ?? new List<string>();
                        for (int s = 0; s < response.Chart.Series.Count; s++)
                        {
                            // An unnamed series gets a 1-based fallback header, e.g. the third
                            // series becomes "Seri3".
                            wsChart.Cell(1, s + 2).Value = response.Chart.Series[s].Name ?? ("Seri" + (s + 1));
                            wsChart.Cell(1, s + 2).Style.Font.Bold = true;
                        }
                        // The row count is the longest of the labels and all series. With 3 labels
                        // and a 5-point series there are 5 rows, and rows 4–5 are labelled "4" and
                        // "5".
                        int maxLen = labels.Count;
                        foreach (AnalyticsSeries ser in response.Chart.Series)
                            if (ser.Data != null) maxLen = Math.Max(maxLen, ser.Data.Count);
                        for (int i = 0; i < maxLen; i++)
                        {
                            wsChart.Cell(i + 2, 1).Value = i < labels.Count ? labels[i] : (i + 1).ToString(Tr);
                            for (int s = 0; s < response.Chart.Series.Count; s++)
                            {
                                List<double> data = response.Chart.Series[s].Data;
                                // Shorter or null series leave their cells blank rather than
                                // writing zero.
                                if (data != null && i < data.Count)
                                    wsChart.Cell(i + 2, s + 2).Value = data[i];
                            }
                        }
                        wsChart.Columns().AdjustToContents();
                    }

                    // Saving happens inside the using block, so the workbook is disposed
                    // afterwards; any IO error here is caught below.
                    wb.SaveAs(dlg.FileName);
                }

                MessageBox.Show(owner, "Excel kaydedildi:\n" + dlg.FileName, "Excel", MessageBoxButton.OK, MessageBoxImage.Information);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(owner, "Excel yazılamadı:\n" + ex.Message, "Excel", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Null becomes "". Double, float and decimal values use "N2" in Turkish format, so 1234.5
        /// becomes "1.234,50". Integers and other types go through Convert.ToString without
        /// grouping or decimals.
        /// </summary>
        private static string FormatCell(object val)
        {
            if (val == null) return "";
            if (val is double || val is float || val is decimal)
                return Convert.ToDouble(val).ToString("N2", Tr);
            return Convert.ToString(val, Tr) ?? "";
        }
    }
}
