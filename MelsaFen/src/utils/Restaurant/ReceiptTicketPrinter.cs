/*
 * Prints an informational bill slip, marked as having no fiscal value, for a table order. Print
 * chooses the target printers in order: Receipt role, then Bar role, then a caller-supplied
 * Windows printer. It calls PrintTicket once for each usable printer. PrintTicket builds a
 * PrintDocument whose paper width comes from RestTicketLayout, and its PrintPage handler
 * DrawTicket renders the header, item lines, totals and footer top-down by advancing one y
 * coordinate. The helpers measure strings with the page Graphics, so right-aligned amounts and
 * wrapped item names stay within the margin width.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using Newtonsoft.Json.Linq;
using MelsaFen.Business;

namespace MelsaFen.utils.Restaurant
{
    public static class ReceiptTicketPrinter
    {
        /// <summary>
        /// SentToPrinterCount counts printers whose PrintTicket call returned without throwing.
        /// LastError holds the latest failure message, or the configuration error when no printer
        /// could be chosen.
        /// </summary>
        public class PrintResult
        {
            public int SentToPrinterCount;
            public string LastError;
        }

        /// <summary>
        /// Yazıcı bulma önceliği:
        ///   1) Receipt (Adisyon) rolündeki yazıcı
        ///   2) Bar rolündeki yazıcı
        ///   3) <paramref name="fallbackWindowsPrinter"/>
        /// Hiçbiri yoksa SentToPrinterCount=0 doner; aksi hâlde her eşleşen yazıcıya ayrı basar.
        /// </summary>
        public static PrintResult Print(
            RestArea area,
            RestTable table,
            RestOrder order,
            IList<RestOrderItem> items,
            string waiterName,
            string fallbackWindowsPrinter = null,
            bool isFinalBill = false)
        {
            var r = new PrintResult();
            // With no items, nothing is printed and no error is set: the caller sees a count of
            // zero and a null LastError.
            if (items == null || items.Count == 0) return r;

            // Bar printers are used only when no Receipt printer is found; the two role lists are
            // never combined.
            var printers = RestaurantPrinterHelper.GetPrintersByRole(RestPrinterRole.Receipt);
            if (printers == null || printers.Count == 0)
                printers = RestaurantPrinterHelper.GetPrintersByRole(RestPrinterRole.Bar);
            if (printers == null || printers.Count == 0)
            {
                if (!string.IsNullOrWhiteSpace(fallbackWindowsPrinter))
                {
                    printers = new List<RestPrinter>
                    {
                        new RestPrinter
                        {
                            // Id -1 marks a printer built on the spot from the caller's Windows
                            // printer name rather than loaded from configuration.
                            Id = -1,
                            Name = "Varsayılan",
                            ConnectionType = "WindowsPrinter",
                            Endpoint = fallbackWindowsPrinter,
                            Role = RestPrinterRole.Receipt,
                            Active = true
                        }
                    };
                }
                else
                {
                    r.LastError = "Adisyon yazıcısı tanımlı değil (Receipt rolünde yazıcı yok ve varsayılan boş).";
                    return r;
                }
            }

            // Each printer is tried separately, so one failing printer does not stop the slip from
            // reaching the others.
            foreach (var p in printers)
            {
                // Inactive printers and printers without an endpoint are skipped silently; they
                // neither count nor set LastError.
                if (p == null || !p.Active || string.IsNullOrWhiteSpace(p.Endpoint)) continue;
                try
                {
                    PrintTicket(p, area, table, order, items, waiterName, isFinalBill);
                    r.SentToPrinterCount++;
                }
                catch (Exception ex)
                {
                    r.LastError = ex.Message;
                    Logger.Error("ReceiptTicketPrinter.Print", (p.Name ?? "?") + " | " + ex.Message);
                }
            }

            // Hiçbir RestPrinter eşleşmediyse (ör. Endpoint boş) settings'teki Receipt fallback'ine de dene
            if (r.SentToPrinterCount == 0 && !string.IsNullOrWhiteSpace(fallbackWindowsPrinter))
            {
                try
                {
                    // When the synthesized fallback was already the only entry in the list and
                    // failed, it is tried a second time here.
                    var pFb = new RestPrinter
                    {
                        Id = -1,
                        Name = "Varsayılan",
                        ConnectionType = "WindowsPrinter",
                        Endpoint = fallbackWindowsPrinter,
                        Role = RestPrinterRole.Receipt,
                        Active = true
                    };
                    PrintTicket(pFb, area, table, order, items, waiterName, isFinalBill);
                    r.SentToPrinterCount++;
                    // A successful fallback print clears the earlier printer errors.
                    r.LastError = null;
                }
                catch (Exception ex)
                {
                    // If an earlier error exists, it is kept instead of the fallback's own error.
                    if (string.IsNullOrWhiteSpace(r.LastError)) r.LastError = ex.Message;
                    Logger.Error("ReceiptTicketPrinter.Print.fallback", ex.Message);
                }
            }

            return r;
        }

        private static void PrintTicket(
            RestPrinter printer,
            RestArea area,
            RestTable table,
            RestOrder order,
            IList<RestOrderItem> items,
            string waiterName,
            bool isFinalBill)
        {
            // An exception from this call or from doc.Print propagates to the per-printer catch in
            // Print.
            RestaurantPrinterHelper.EnsureWindowsPrinterReady(printer);
            var doc = new PrintDocument
            {
                PrinterSettings = { PrinterName = RestaurantPrinterHelper.GetPrintQueueName(printer.Endpoint) }
            };

            // PaperSize takes hundredths of an inch, so the width comes from the layout width in
            // those units. The height is fixed at 1400 hundredths, and the margins are 6
            // hundredths on every side.
            int w = RestTicketLayout.FromPrinter(printer);
            doc.DefaultPageSettings.PaperSize = new PaperSize("BillSlip", RestTicketLayout.PaperWidthHundredths(w), 1400);
            doc.DefaultPageSettings.Margins = new Margins(6, 6, 6, 6);
            doc.PrintPage += (s, e) =>
            {
                DrawTicket(e, printer, area, table, order, items, waiterName, isFinalBill);
            };
            doc.Print();
        }

        private static void DrawTicket(
            PrintPageEventArgs e,
            RestPrinter printer,
            RestArea area,
            RestTable table,
            RestOrder order,
            IList<RestOrderItem> items,
            string waiterName,
            bool isFinalBill)
        {
            // The layout width is read again so that font sizes and separator lengths match the
            // paper width chosen in PrintTicket.
            int w = RestTicketLayout.FromPrinter(printer);
            var g = e.Graphics;
            var tr = CultureInfo.GetCultureInfo("tr-TR");

            using (var titleFont = new Font("Consolas", RestTicketLayout.TitlePt(w), FontStyle.Bold))
            using (var boldFont  = new Font("Consolas", RestTicketLayout.BoldPt(w), FontStyle.Bold))
            using (var regFont   = new Font("Consolas", RestTicketLayout.RegPt(w), FontStyle.Regular))
            using (var smallFont = new Font("Consolas", RestTicketLayout.SmallPt(w), FontStyle.Regular))
            using (var totalFont = new Font("Consolas", RestTicketLayout.TotalPt(w), FontStyle.Bold))
            {
                // Drawing starts 4 units from the page origin, while lineW is the width of the
                // margin rectangle; every later line moves y down by its own height.
                int x = 4;
                int y = 4;
                int lineW = e.MarginBounds.Width;
                // The base line step is the regular font height plus 2, never below 14; small-font
                // lines use lineH - 2.
                int lineH = Math.Max(14, (int)regFont.GetHeight(g) + 2);

                // -- BASLIK (ADİSYON BILGI — mali fiş/legal yazıcı entegrasyonu yok) --
                string docTitle = isFinalBill ? "HESAP FİŞİ" : "ADİSYON";
                var titleSize = g.MeasureString(docTitle, titleFont);
                // Centered in lineW and clamped so that a wider title starts at x: with lineW 280
                // and a 120-wide title, x is 4 + 80 = 84.
                g.DrawString(docTitle, titleFont, Brushes.Black, x + Math.Max(0f, (lineW - titleSize.Width) / 2f), y);
                y += (int)titleSize.Height + 2;

                var subSize = g.MeasureString("(Bilgi — Mali değeri yok)", smallFont);
                g.DrawString("(Bilgi — Mali değeri yok)", smallFont, Brushes.Black, x + Math.Max(0f, (lineW - subSize.Width) / 2f), y);
                y += (int)subSize.Height + 4;

                g.DrawString(RestTicketLayout.Sep(w, '='), regFont, Brushes.Black, x, y); y += lineH;

                // -- MASA / TARIH --
                string masaLine = (area != null ? area.Name + " / " : "") + (table != null ? table.Name : "");
                g.DrawString("Masa  : " + masaLine, boldFont, Brushes.Black, x, y); y += lineH;
                g.DrawString("Tarih : " + DateTime.Now.ToString("dd.MM.yyyy HH:mm"), regFont, Brushes.Black, x, y); y += lineH;
                // The guest count and order id lines appear only when an order is given.
                if (order != null)
                {
                    g.DrawString("Kişi  : " + order.GuestCount, regFont, Brushes.Black, x, y); y += lineH;
                    g.DrawString("Adisyon: " + order.Id, smallFont, Brushes.Black, x, y); y += lineH - 2;
                }
                if (!string.IsNullOrWhiteSpace(waiterName))
                {
                    g.DrawString("Garson: " + waiterName, smallFont, Brushes.Black, x, y); y += lineH - 2;
                }

                g.DrawString(RestTicketLayout.Sep(w, '-'), regFont, Brushes.Black, x, y); y += lineH;

                // -- SATIRLAR --
                double subTotal = 0;
                foreach (var it in items)
                {
                    // Cancelled items are neither printed nor counted; free items print their
                    // price but add nothing to the subtotal, as on the takeaway slip.
                    if (it == null || it.Cancelled) continue;
                    // For example, 2.5 units at 40.00 give 100.00.
                    double lineTotal = it.UnitPrice * it.Quantity;
                    if (!it.IsGratis) subTotal += lineTotal;

                    string lhs = FormatQty(it.Quantity) + "x " + it.Name;
                    string rhs = string.Format(tr, "{0:N2}", lineTotal);

                    var rhsSize = g.MeasureString(rhs, boldFont);
                    // The name wraps in the space left of the price, with an 8-unit gap, but is
                    // never given less than 40 units.
                    int wrapW = Math.Max(40, lineW - (int)rhsSize.Width - 8);
                    int wrapLines, wrapLh;
                    DrawWrappedLine(g, lhs, boldFont, x, y, wrapW, out wrapLines, out wrapLh);
                    // The price sits on the first row of a wrapped name, right-aligned 2 units in
                    // from the edge.
                    g.DrawString(rhs, boldFont, Brushes.Black, x + lineW - rhsSize.Width - 2, y);   // fiyatı sağına
                    // Moves past every row the name used, plus one unit.
                    y += wrapLh * Math.Max(1, wrapLines) + 1;

                    // A unit-price detail line appears for quantities above 1, or when unit price
                    // and line total differ, as with 0.5 x 40.00 = 20.00; a quantity of exactly 1
                    // shows none. The small tolerances absorb floating-point error.
                    if (it.Quantity > 1.0001 || Math.Abs(it.UnitPrice - lineTotal) > 0.005)
                    {
                        var detail = "  " + FormatQty(it.Quantity) + " x " + string.Format(tr, "{0:N2}", it.UnitPrice);
                        g.DrawString(detail, smallFont, Brushes.Black, x, y); y += lineH - 2;
                    }

                    // Each modifier label, and then the note, goes on its own indented small-font
                    // line below the item.
                    foreach (var mod in ParseModifierLabels(it.ModifierJson))
                    {
                        g.DrawString("  > " + mod, smallFont, Brushes.Black, x, y); y += lineH - 2;
                    }
                    if (!string.IsNullOrWhiteSpace(it.Note))
                    {
                        g.DrawString("  NOT: " + it.Note, smallFont, Brushes.Black, x, y); y += lineH - 2;
                    }
                }

                g.DrawString(RestTicketLayout.Sep(w, '-'), regFont, Brushes.Black, x, y); y += lineH;

                DrawAmountLine(g, regFont, x, ref y, lineW, "Ara Toplam", subTotal, tr, lineH);

                // Cover is charged for at least one guest, so 15.00 per guest with a guest count
                // of 0 still gives 15.00. Amounts are rounded to 2 decimals, with halves away from
                // zero.
                double cover = order != null
                    ? Math.Round(order.CoverFeePerGuest * Math.Max(1, order.GuestCount), 2, MidpointRounding.AwayFromZero)
                    : 0;
                // Service is a percentage of the item subtotal only, without cover or discount:
                // 250.00 at 10 percent gives 25.00.
                double svcAmt = order != null
                    ? Math.Round(subTotal * (order.ServicePercent / 100.0), 2, MidpointRounding.AwayFromZero)
                    : 0;
                double disc = order != null ? order.DiscountTotal : 0;

                // The cover, discount and service lines print only when non-zero, but each
                // computed amount enters the grand total regardless.
                if (order != null && order.CoverFeePerGuest > 0.0001)
                    DrawAmountLine(g, regFont, x, ref y, lineW, "Kuver (" + Math.Max(1, order.GuestCount) + ")", cover, tr, lineH);
                if (disc > 0.0001)
                    DrawAmountLine(g, regFont, x, ref y, lineW, "İndirim", -disc, tr, lineH);
                if (order != null && order.ServicePercent > 0.0001)
                    DrawAmountLine(g, regFont, x, ref y, lineW, "Servis (%" + order.ServicePercent.ToString("0.##", tr) + ")", svcAmt, tr, lineH);

                g.DrawString(RestTicketLayout.Sep(w, '='), regFont, Brushes.Black, x, y); y += lineH;

                // For example, 250.00 + 30.00 cover + 25.00 service - 20.00 discount = 285.00; a
                // discount larger than everything else gives 0, never a negative total.
                double grand = Math.Round(subTotal + cover + svcAmt - disc, 2, MidpointRounding.AwayFromZero);
                if (grand < 0) grand = 0;

                // tr-TR formatting prints 1234.5 as 1.234,50.
                string totalStr = string.Format(tr, "TL {0:N2}", grand);
                string totalLabel = "TOPLAM";
                var tsize = g.MeasureString(totalStr, totalFont);
                g.DrawString(totalLabel, totalFont, Brushes.Black, x, y);
                g.DrawString(totalStr, totalFont, Brushes.Black, x + lineW - tsize.Width - 2, y);
                y += (int)tsize.Height + 4;

                g.DrawString(RestTicketLayout.Sep(w, '='), regFont, Brushes.Black, x, y); y += lineH;

                g.DrawString("Teşekkürler.", smallFont, Brushes.Black, x, y); y += lineH - 2;
                g.DrawString("Mali fiş: ÖKC çıktısıdır.", smallFont, Brushes.Black, x, y);
            }

            // The whole slip is drawn on one page; a second page is never requested.
            e.HasMorePages = false;
        }

        private static void DrawAmountLine(
            Graphics g,
            Font f,
            int x,
            ref int y,
            int w,
            string label,
            double amount,
            CultureInfo tr,
            int lineH = 16)
        {
            // The label goes at x and the amount is right-aligned against x + w; y then advances
            // by lineH, which every caller here passes explicitly.
            string s = string.Format(tr, "{0:N2}", amount);
            var size = g.MeasureString(s, f);
            g.DrawString(label, f, Brushes.Black, x, y);
            g.DrawString(s, f, Brushes.Black, x + w - size.Width - 2, y);
            y += lineH;
        }

        // ITEM ADI UZUNSA KELIMEYE GORE SARMA (ZIG-ZAG KAYMA YOK — HEP SOL HIZALI SOL KOLONDAN BASLAR)
        private static void DrawWrappedLine(Graphics g, string text, Font font, int x, int y, int maxWidth, out int linesUsed, out int lineHeight)
        {
            // Row height is the rounded-up font height plus 2. linesUsed starts at 1, so text that
            // fits on one line, including empty text, reports one row.
            lineHeight = (int)Math.Ceiling(font.GetHeight(g)) + 2;
            linesUsed = 1;
            if (g.MeasureString(text, font).Width <= maxWidth)
            {
                g.DrawString(text, font, Brushes.Black, x, y);
                return;
            }
            // Greedy word wrap: words join the current row until the next word would exceed
            // maxWidth, then the row is drawn and a new one starts. A single word wider than
            // maxWidth still gets a row of its own and is drawn unbroken past the limit.
            var words = text.Split(' ');
            string current = "";
            int cy = y;
            foreach (var w in words)
            {
                string test = current.Length == 0 ? w : current + " " + w;
                if (g.MeasureString(test, font).Width > maxWidth && current.Length > 0)
                {
                    g.DrawString(current, font, Brushes.Black, x, cy);
                    cy += lineHeight;
                    linesUsed++;
                    current = w;
                }
                else
                {
                    current = test;
                }
            }
            // The last row is drawn after the loop; linesUsed already counts it.
            if (current.Length > 0)
                g.DrawString(current, font, Brushes.Black, x, cy);
        }

        private static string FormatQty(double q)
        {
            // Values within 0.001 of a whole number print as integers, so 2.0004 gives 2; others
            // keep up to three decimals with the Turkish comma, so 1.5 gives 1,5.
            if (Math.Abs(q - Math.Round(q)) < 0.001)
                return ((int)Math.Round(q)).ToString();
            return q.ToString("0.###", CultureInfo.GetCultureInfo("tr-TR"));
        }

        /// <summary>Modifier json (gruplu/eski format) → "Grup: Secenek" etiketleri.</summary>
        private static List<string> ParseModifierLabels(string json)
        {
            var list = new List<string>();
            if (string.IsNullOrWhiteSpace(json)) return list;
            try
            {
                // Accepts either a bare array or an object whose selections array, or failing that
                // options array, holds the entries.
                var root = JToken.Parse(json);
                JArray arr = null;
                if (root.Type == JTokenType.Array) arr = (JArray)root;
                else
                {
                    arr = root["selections"] as JArray;
                    if (arr == null) arr = root["options"] as JArray;
                }
                if (arr != null)
                {
                    foreach (var it in arr)
                    {
                        // Group and option names are read from several alternative keys, and the
                        // first one present wins. Entries without an option name are skipped, and
                        // a missing group leaves just the option name.
                        string g = (string)it["groupName"] ?? (string)it["group"] ?? "";
                        string n = (string)it["optionName"] ?? (string)it["name"] ?? (string)it["n"] ?? "";
                        if (string.IsNullOrWhiteSpace(n)) continue;
                        list.Add(string.IsNullOrWhiteSpace(g) ? n : g + ": " + n);
                    }
                }
            }
            catch { }
            // Invalid JSON or an entry of unexpected shape ends parsing quietly; labels collected
            // before the error are still returned.
            return list;
        }
    }
}
