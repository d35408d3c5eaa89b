/*
 * Prints a one-page paper slip for a takeaway order. Print checks its arguments, PickPrinter
 * chooses a target, PrintTo sets up a PrintDocument for it, and DrawTicket renders the whole slip
 * inside the PrintPage event. The column count that RestTicketLayout derives from the chosen
 * printer drives both the paper width in PrintTo and the fonts and separators in DrawTicket.
 * Helpers wrap free text, format quantities and turn an item's modifier JSON into short labels,
 * and amounts are formatted with the tr-TR culture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using Newtonsoft.Json.Linq;
using MelsaFen.Business;

namespace MelsaFen.utils.Restaurant
{
    /// <summary>
    /// Paket Servis siparişi tamamlanırken müşteriye teslim edilmek üzere verilen kâğıt fiş.
    /// Sadece yazıcıya bir kez basılır; veritabanına kayıt yapılmaz.
    /// </summary>
    public static class TakeawayTicketPrinter
    {
        /// <summary>
        /// Fallback: aktif yazdırma yazıcıları içinde Receipt rolü tercih edilir; bulunamazsa Kitchen;
        /// o da yoksa caller'dan gelen fallbackWindowsPrinter (Windows driver adı) kullanılır.
        /// </summary>
        public static bool Print(RestOrder order, IList<RestOrderItem> items, TakeawayInfo info,
                                 string waiterName, string fallbackWindowsPrinter = null)
        {
            // Only a null order throws. Missing items print an empty list, and missing takeaway
            // info prints '-' for the customer name and phone.
            if (order == null) throw new ArgumentNullException("order");
            if (items == null) items = new List<RestOrderItem>();
            if (info == null) info = new TakeawayInfo();

            // PickPrinter returns null when no printer could be chosen, and that null becomes the
            // exception below.
            RestPrinter target = PickPrinter(fallbackWindowsPrinter);
            if (target == null)
                throw new InvalidOperationException("Adisyon yazıcısı tanımlı değil. Ayarlar → Yazıcılar bölümünden Receipt rolünde bir yazıcı tanımlayın veya Windows varsayılan yazıcısını seçin.");

            PrintTo(target, order, items, info, waiterName);
            return true;
        }

        private static RestPrinter PickPrinter(string fallbackWindowsPrinter)
        {
            try
            {
                // Null and inactive entries are dropped before the role search, and among several
                // active printers with the same role the first one listed wins.
                var all = RestaurantPrinterHelper.GetPrinters()
                    .Where(p => p != null && p.Active).ToList();

                var receipt = all.FirstOrDefault(p => p.Role == RestPrinterRole.Receipt);
                if (receipt != null) return receipt;

                var kitchen = all.FirstOrDefault(p => p.Role == RestPrinterRole.Kitchen);
                if (kitchen != null) return kitchen;
            }
            catch (Exception ex)
            {
                // A failure while reading the printer list is logged, and the Windows-name
                // fallbacks below are still tried.
                Logger.Error("TakeawayTicketPrinter.PickPrinter", ex.Message);
            }

            if (!string.IsNullOrWhiteSpace(fallbackWindowsPrinter))
            {
                // A synthetic printer with Id -1 wraps the caller's Windows driver name so PrintTo
                // can handle it like a configured printer.
                return new RestPrinter
                {
                    Id = -1,
                    Name = "Varsayılan",
                    ConnectionType = "WindowsPrinter",
                    Endpoint = fallbackWindowsPrinter,
                    Role = RestPrinterRole.Receipt,
                    Active = true
                };
            }

            try
            {
                // A new PrinterSettings starts with the system default printer's name. An
                // exception or a blank name leaves null as the result.
                string sysDefault = new PrinterSettings().PrinterName;
                if (!string.IsNullOrWhiteSpace(sysDefault))
                    return new RestPrinter
                    {
                        Id = -1,
                        Name = sysDefault,
                        ConnectionType = "WindowsPrinter",
                        Endpoint = sysDefault,
                        Role = RestPrinterRole.Receipt,
                        Active = true
                    };
            }
            catch { }

            return null;
        }

        private static void PrintTo(RestPrinter printer, RestOrder order, IList<RestOrderItem> items,
                                    TakeawayInfo info, string waiterName)
        {
            // The queue name is derived from the endpoint, so a printer without one is rejected
            // before anything is sent.
            if (printer == null || string.IsNullOrWhiteSpace(printer.Endpoint))
                throw new InvalidOperationException("Adisyon yazıcısı endpoint boş.");

            RestaurantPrinterHelper.EnsureWindowsPrinterReady(printer);
            string queueName = RestaurantPrinterHelper.GetPrintQueueName(printer.Endpoint);

            var doc = new PrintDocument();
            doc.PrinterSettings.PrinterName = queueName;
            int wCols = RestTicketLayout.FromPrinter(printer);
            // PaperSize takes hundredths of an inch, so the height of 1100 is 11 inches, and the
            // width comes from the column count. Everything is drawn on this single page.
            var paper = new PaperSize("TakeawaySlip", RestTicketLayout.PaperWidthHundredths(wCols), 1100);
            doc.DefaultPageSettings.PaperSize = paper;
            // Margins are also in hundredths of an inch, 0.08 inch on each side, and DrawTicket
            // reads MarginBounds.Width as its printable width.
            doc.DefaultPageSettings.Margins = new Margins(8, 8, 8, 8);

            // The handler captures the arguments. Print raises PrintPage, and DrawTicket sets
            // HasMorePages to false so it runs only once.
            doc.PrintPage += (s, e) => DrawTicket(e, printer, order, items, info, waiterName);
            doc.Print();
        }

        private static void DrawTicket(PrintPageEventArgs e, RestPrinter printer, RestOrder order, IList<RestOrderItem> items,
                                       TakeawayInfo info, string waiterName)
        {
            // This is computed from the same printer as in PrintTo, so the font sizes match the
            // paper width chosen there.
            int wCols = RestTicketLayout.FromPrinter(printer);
            Graphics g = e.Graphics;
            float wantTitle = RestTicketLayout.TitlePt(wCols) + 1f;
            using (var fTitle = new Font("Consolas", wantTitle, FontStyle.Bold))
            using (var fBold = new Font("Consolas", RestTicketLayout.BoldPt(wCols), FontStyle.Bold))
            using (var fReg = new Font("Consolas", RestTicketLayout.RegPt(wCols), FontStyle.Regular))
            using (var fSmall = new Font("Consolas", RestTicketLayout.SmallPt(wCols), FontStyle.Regular))
            using (var fTotal = new Font("Consolas", RestTicketLayout.TotalPt(wCols), FontStyle.Bold))
            {
                int x = 6;
                int y = 6;
                int printW = e.MarginBounds.Width;
                // The line step is the regular font height plus 2 but never below 14, and each row
                // moves y down by this step or a small variation of it.
                int lineH = Math.Max(14, (int)fReg.GetHeight(g) + 2);

                var culture = System.Globalization.CultureInfo.GetCultureInfo("tr-TR");

                // Baslik
                string title = "*** PAKET SERVIS ***";
                SizeF szTitle = g.MeasureString(title, fTitle);
                // The title is centred in the printable width: with printW 280 and a title 200
                // wide, it starts at x + 40. A title wider than the page starts at x.
                g.DrawString(title, fTitle, Brushes.Black, x + Math.Max(0, (printW - szTitle.Width) / 2), y);
                y += (int)szTitle.Height + 2;
                g.DrawString(RestTicketLayout.Sep(wCols, '='), fReg, Brushes.Black, x, y);
                y += lineH;

                g.DrawString("Tarih   : " + DateTime.Now.ToString("dd.MM.yyyy HH:mm"), fReg, Brushes.Black, x, y); y += lineH;
                if (order != null && !string.IsNullOrEmpty(order.Id))
                {
                    // Only the first 8 characters of the order id are printed, so a 36-character
                    // id shows its leading 8.
                    string idShort = order.Id.Length > 8 ? order.Id.Substring(0, 8) : order.Id;
                    g.DrawString("Adisyon : " + idShort, fReg, Brushes.Black, x, y); y += lineH;
                }
                if (!string.IsNullOrWhiteSpace(waiterName))
                {
                    g.DrawString("Garson  : " + waiterName, fReg, Brushes.Black, x, y); y += lineH;
                }
                g.DrawString(RestTicketLayout.Sep(wCols, '-'), fReg, Brushes.Black, x, y); y += lineH;

                // Musteri bilgileri
                g.DrawString("MUSTERI BILGILERI", fBold, Brushes.Black, x, y); y += lineH;
                g.DrawString("Ad      : " + (string.IsNullOrWhiteSpace(info.CustomerName) ? "-" : info.CustomerName), fReg, Brushes.Black, x, y); y += lineH;
                g.DrawString("Telefon : " + (string.IsNullOrWhiteSpace(info.Phone) ? "-" : info.Phone), fReg, Brushes.Black, x, y); y += lineH;
                if (!string.IsNullOrWhiteSpace(info.Address))
                {
                    g.DrawString("Adres   :", fReg, Brushes.Black, x, y); y += lineH;
                    // The wrap width is the separator width minus 2 because each wrapped line is
                    // indented by two spaces, and address lines step lineH - 1 so they sit closer
                    // together.
                    foreach (var line in WrapText(info.Address, RestTicketLayout.SepChars(wCols) - 2))
                    {
                        g.DrawString("  " + line, fReg, Brushes.Black, x, y);
                        y += lineH - 1;
                    }
                }
                if (!string.IsNullOrWhiteSpace(info.Note))
                {
                    g.DrawString("Not     :", fReg, Brushes.Black, x, y); y += lineH;
                    foreach (var line in WrapText(info.Note, RestTicketLayout.SepChars(wCols) - 2))
                    {
                        g.DrawString("  " + line, fBold, Brushes.Black, x, y);
                        y += lineH;
                    }
                }

                g.DrawString(RestTicketLayout.Sep(wCols, '-'), fReg, Brushes.Black, x, y); y += lineH;

                // Urunler
                g.DrawString("SIPARIS ICERIGI", fBold, Brushes.Black, x, y); y += lineH;
                double total = 0;
                foreach (var it in items)
                {
                    // Cancelled items are left out entirely, while gratis items are printed but
                    // excluded from the total.
                    if (it == null || it.Cancelled) continue;
                    string left = (FormatQty(it.Quantity) + "x") + "  " + it.Name;
                    // Amounts use tr-TR grouping, so 1234.5 prints as '1.234,50'.
                    string right = string.Format(culture, "{0:N2}", it.LineTotal);
                    SizeF szR = g.MeasureString(right, fBold);
                    // The space for the left text is the printable width minus the amount's width
                    // and an 8-unit gap, with a floor of 40.
                    int availW = Math.Max(40, printW - (int)szR.Width - 8);
                    // Urun adi sigmiyorsa kucuk yazi tipiyle basilir
                    SizeF szL = g.MeasureString(left, fBold);
                    // Text that is too wide is not wrapped; it is drawn in the small font instead,
                    // and the amount stays right aligned 4 units from the edge in both branches.
                    if (szL.Width > availW)
                    {
                        g.DrawString(left, fSmall, Brushes.Black, x, y);
                        g.DrawString(right, fBold, Brushes.Black, x + printW - szR.Width - 4, y);
                        y += lineH;
                    }
                    else
                    {
                        g.DrawString(left, fBold, Brushes.Black, x, y);
                        g.DrawString(right, fBold, Brushes.Black, x + printW - szR.Width - 4, y);
                        y += lineH;
                    }
                    // The total adds the same LineTotal values that are printed, so it equals the
                    // sum of the printed amounts of non-gratis items.
                    if (!it.IsGratis) total += it.LineTotal;
                    foreach (var m in ParseModifierLabels(it.ModifierJson))
                    {
                        // Modifier rows use the small font and a step 2 units shorter than a
                        // normal line.
                        g.DrawString("  > " + m, fSmall, Brushes.Black, x, y); y += lineH - 2;
                    }
                    if (!string.IsNullOrWhiteSpace(it.Note))
                    {
                        g.DrawString("  NOT: " + it.Note, fBold, Brushes.Black, x, y); y += lineH;
                    }
                    if (it.IsGratis)
                    {
                        g.DrawString("  IKRAM", fSmall, Brushes.Black, x, y); y += lineH - 2;
                    }
                }

                g.DrawString(RestTicketLayout.Sep(wCols, '-'), fReg, Brushes.Black, x, y); y += lineH;
                string sTotal = string.Format(culture, "TOPLAM : {0:N2}", total);
                SizeF szT = g.MeasureString(sTotal, fTotal);
                // The total is right aligned like the item amounts, and y then moves down by the
                // text height plus 4.
                g.DrawString(sTotal, fTotal, Brushes.Black, x + Math.Max(0, printW - szT.Width - 4), y); y += (int)szT.Height + 4;
                g.DrawString(RestTicketLayout.Sep(wCols, '='), fReg, Brushes.Black, x, y); y += lineH;

                e.HasMorePages = false;
            }
        }

        private static IEnumerable<string> WrapText(string text, int width)
        {
            if (string.IsNullOrWhiteSpace(text)) yield break;
            // Line breaks are turned into spaces, so a multi-line address is re-wrapped as a
            // single paragraph.
            text = text.Replace("\r", " ").Replace("\n", " ").Trim();
            var words = text.Split(' ');
            string line = "";
            foreach (var w in words)
            {
                if (line.Length == 0) { line = w; continue; }
                // Words are filled greedily: with width 10, 'kapi zili calmayin' gives 'kapi zili'
                // (9 characters) and then 'calmayin'. A word longer than the width stays whole on
                // its own line.
                if (line.Length + 1 + w.Length <= width) line += " " + w;
                else { yield return line; line = w; }
            }
            if (line.Length > 0) yield return line;
        }

        private static string FormatQty(double q)
        {
            // Values within 0.001 of a whole number print as integers, so 2.0004 prints '2'. Other
            // values use up to three decimals with a comma, so 1.5 prints '1,5'.
            if (Math.Abs(q - Math.Round(q)) < 0.001) return ((int)Math.Round(q)).ToString();
            return q.ToString("0.###", System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));
        }

        private static List<string> ParseModifierLabels(string json)
        {
            var list = new List<string>();
            if (string.IsNullOrWhiteSpace(json)) return list;
            try
            {
                var tok = JToken.Parse(json);
                JArray arr = null;
                // Three shapes are accepted: a bare array, an object holding a 'selections' array,
                // or otherwise an object holding an 'options' array. Any other shape yields an
                // empty list.
                if (tok.Type == JTokenType.Array) arr = (JArray)tok;
                else
                {
                    var sel = tok["selections"] as JArray;
                    if (sel != null) arr = sel;
                    else
                    {
                        var opts = tok["options"] as JArray;
                        if (opts != null) arr = opts;
                    }
                }
                if (arr != null)
                {
                    foreach (var s in arr)
                    {
                        // Both naming schemes are accepted, and the dialog's short "n". For example,
                        // {"groupName":"Boy","optionName":"Büyük"} becomes "Boy: Büyük".
                        var group = (string)s["groupName"] ?? (string)s["group"] ?? "";
                        var name = (string)s["optionName"] ?? (string)s["name"] ?? (string)s["n"] ?? "";
                        // Entries without an option name are skipped, and a missing group prints
                        // the option name alone.
                        if (!string.IsNullOrWhiteSpace(name))
                            list.Add(string.IsNullOrWhiteSpace(group) ? name : group + ": " + name);
                    }
                }
            }
            catch { }
            // Malformed JSON is caught above, and the method returns whatever labels were
            // collected before the error, usually none.
            return list;
        }
    }
}
