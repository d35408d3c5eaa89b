/*
 * Splits an order's items by the kitchen printers assigned to their product categories and prints
 * one ticket per printer: a preparation ticket or a cancellation ticket, drawn with System.Drawing
 * printing. Print and PrintCancellation group items the same way. They map each barcode to a
 * category through DBOperations and each category to printers through RestaurantPrinterHelper, and
 * use a synthetic fallback printer when nothing is assigned. Each bucket goes to PrintTicket or
 * PrintCancellationTicket, which copy the items. Their PrintPage handler draws one page, removes
 * the drawn items from the copy and asks for another page until the copy is empty. DrawWrapped,
 * FormatQty and ParseModifierLabels shape the individual text lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelsaFen.utils.Restaurant
{
    public static class KitchenTicketPrinter
    {
        /// <summary>
        /// Siparişin items'ını kategorilere göre bölüp, o kategorilere atanmış mutfak yazıcılarına
        /// KOT (Kitchen Order Ticket) olarak basar. Kategori ataması yoksa, sessizce atla;
        /// fallback olarak <paramref name="fallbackWindowsPrinter"/> verilirse ona bas.
        /// Yazıcı hataları loglanır; hiçbir yazıcıya basılamazsa InvalidOperationException fırlatılır.
        /// 
        /// Not: Sadece bu çağrıda verilen item listesi yazdırılır. Böylece garson sonradan
        /// yeni ürün eklediğinde tüm sipariş değil, sadece yeni eklenenler mutfağa gider.
        /// </summary>
        /// <returns>KOT başarıyla gönderilen mutfak yazıcı id listesi.</returns>
        public static List<int> Print(RestArea area, RestTable table, RestOrder order,
            IList<RestOrderItem> items, string waiterName, string fallbackWindowsPrinter = null)
        {
            // A null or empty list returns an empty id list before any database or printer work is
            // done.
            if (items == null || items.Count == 0) return new List<int>();
            var printedKitchenIds = new List<int>();

            DBOperations conn = new DBOperations();

            // 1) Her item için barkod → CATID → target kategoriyi bul. Bir printer kategoriye
            //    atanmışsa o item'ı hedef printer'ın grubuna ekle.
            Dictionary<string, List<RestOrderItem>> byPrinterKey =
                new Dictionary<string, List<RestOrderItem>>();
            // Uses the same Id|Endpoint key as byPrinterKey and keeps the first RestPrinter object
            // seen for each key, so the print loop can recover the printer behind each bucket.
            Dictionary<string, RestPrinter> printerLookup =
                new Dictionary<string, RestPrinter>();

            foreach (RestOrderItem it in items)
            {
                // An item with no barcode cannot be mapped to a category, so it is left off every
                // ticket.
                if (it == null || string.IsNullOrEmpty(it.Barcode)) continue;
                int catId = 0;
                // If the product lookup throws or finds nothing, catId stays 0, and the printers
                // assigned to category 0, if any, are looked up instead.
                try
                {
                    MelsaFen.Data.utils.BARCODEDIMENSION product = conn.GetProduct(it.Barcode);
                    if (product != null) catId = product.CATID;
                }
                catch { }

                List<RestPrinter> targets;
                // A failing printer lookup is treated like having no assignment, which lets the
                // fallback below take over.
                try { targets = RestaurantPrinterHelper.GetPrinterObjectsForCategory(catId); }
                catch { targets = new List<RestPrinter>(); }

                // Atama yoksa son çare: fallback yazıcıyı sentetik bir RestPrinter nesnesi
                // olarak kullan. Sentetik id <0 'dır — DB tracking dışı.
                if ((targets == null || targets.Count == 0) && !string.IsNullOrWhiteSpace(fallbackWindowsPrinter))
                {
                    targets = new List<RestPrinter> {
                        new RestPrinter {
                            // Id -1 keeps this printer out of the returned id list, because only
                            // ids above zero are collected. Every item that falls back shares one
                            // bucket because they all produce the same -1|endpoint key.
                            Id = -1, Name = "Varsayılan", ConnectionType = "WindowsPrinter",
                            Endpoint = fallbackWindowsPrinter, Role = RestPrinterRole.Kitchen, Active = true
                        }
                    };
                }
                // With neither an assignment nor a fallback, the item is dropped without any
                // error.
                if (targets == null || targets.Count == 0) continue;

                foreach (RestPrinter target in targets)
                {
                    // Inactive printers receive nothing, even when one is the only printer
                    // assigned to the category.
                    if (target == null || !target.Active) continue;
                    // Keying on id and endpoint together puts items of different categories bound
                    // for the same printer on one ticket, while an item assigned to two printers
                    // goes into both buckets. Example: a dessert mapped to printers 3 and 5 lands
                    // under keys 3|… and 5|… and appears on both tickets.
                    string key = target.Id.ToString() + "|" + target.Endpoint;
                    if (!printerLookup.ContainsKey(key)) printerLookup[key] = target;
                    List<RestOrderItem> bucket;
                    if (!byPrinterKey.TryGetValue(key, out bucket))
                    {
                        bucket = new List<RestOrderItem>();
                        byPrinterKey[key] = bucket;
                    }
                    bucket.Add(it);
                }
            }

            // 2) Her unique printer için TEK bir KOT üret. Birden fazla printer'ın aynı
            //    ürünü alması mümkün (örn. hem "Ana Mutfak" hem "Bar" aynı kokteyli
            //    yapıyor olabilir — istersen aynı printer'ı iki kategoriye de atayabilirsin).
            int printed = 0;
            string firstError = null;
            // Each bucket prints on its own; a failure on one printer is logged and the loop
            // continues with the remaining printers.
            foreach (KeyValuePair<string, List<RestOrderItem>> kv in byPrinterKey)
            {
                RestPrinter target = printerLookup[kv.Key];
                try
                {
                    PrintTicket(target, area, table, order, kv.Value, waiterName);
                    printed++;
                    // The Contains check keeps an id from appearing twice when the same printer id
                    // occurs with two different endpoints.
                    if (target.Id > 0 && !printedKitchenIds.Contains(target.Id)) printedKitchenIds.Add(target.Id);
                }
                catch (Exception ex)
                {
                    // Only the first failure message is kept for the exception text, while every
                    // failure is logged.
                    if (firstError == null)
                        firstError = (target != null ? target.Name : "?") + ": " + ex.Message;
                    Business.Logger.Error("KitchenTicketPrinter.Print",
                        (target != null ? target.Name : "?") + " | " + ex.Message);
                }
            }

            // Hiçbiri başarılı değilse, üst seviyeye bildir ki garson "✓ KOT gönderildi"
            // sanmasın. printed>0 ise kısmi başarı kabul edilir.
            if (printed == 0 && byPrinterKey.Count > 0)
                throw new InvalidOperationException(firstError ?? "Mutfak yazıcısına gönderilemedi.");

            // On partial success only the ids that printed are returned. When no bucket was built
            // at all (no assignment and no fallback), the result is an empty list and nothing is
            // thrown.
            return printedKitchenIds;
        }

        /// <summary>Bekleyen kalemlerin fiş kopyaları: miktar, mutfağa henüz gitmemiş olanı (sonradan eklenen adet).</summary>
        public static List<RestOrderItem> PendingSlip(IEnumerable<RestOrderItem> pending)
        {
            // Each copy is a new object whose Quantity is the source item's PendingKitchenQty, so
            // the slip shows only the units not yet sent. The source items are left unchanged, and
            // any field not listed here keeps its default on the copy.
            return pending.Select(i => new RestOrderItem
            {
                Id = i.Id, OrderId = i.OrderId, Barcode = i.Barcode, Name = i.Name, Quantity = i.PendingKitchenQty,
                UnitPrice = i.UnitPrice, Note = i.Note, ModifierJson = i.ModifierJson
            }).ToList();
        }

        /// <summary>
        /// İptal edilen kalemlerin mutfağa giden "HAZIRLAMAYIN" fişini basar. Yazıcı seçimi
        /// Print ile aynı: kategoriye göre yazıcı hedefi, yoksa fallback (sentetik).
        /// "İPTAL" başlığı ile basılır; herhangi bir yazıcıya basılamazsa fırlatır.
        /// </summary>
        public static List<int> PrintCancellation(RestArea area, RestTable table, RestOrder order,
            IList<RestOrderItem> cancelledItems, string waiterName, string fallbackWindowsPrinter = null,
            string reason = null)
        {
            // With no cancelled items there is nothing to print, so an empty id list is returned.
            if (cancelledItems == null || cancelledItems.Count == 0) return new List<int>();
            var printedKitchenIds = new List<int>();

            DBOperations conn = new DBOperations();
            Dictionary<string, List<RestOrderItem>> byPrinterKey =
                new Dictionary<string, List<RestOrderItem>>();
            Dictionary<string, RestPrinter> printerLookup = new Dictionary<string, RestPrinter>();

            // Grouping works exactly as in Print: barcode to category, category to active
            // printers, and the id -1 fallback printer when none is assigned.
            foreach (RestOrderItem it in cancelledItems)
            {
                if (it == null || string.IsNullOrEmpty(it.Barcode)) continue;
                int catId = 0;
                try
                {
                    MelsaFen.Data.utils.BARCODEDIMENSION product = conn.GetProduct(it.Barcode);
                    if (product != null) catId = product.CATID;
                }
                catch { }

                List<RestPrinter> targets;
                try { targets = RestaurantPrinterHelper.GetPrinterObjectsForCategory(catId); }
                catch { targets = new List<RestPrinter>(); }

                if ((targets == null || targets.Count == 0) && !string.IsNullOrWhiteSpace(fallbackWindowsPrinter))
                {
                    targets = new List<RestPrinter> {
                        new RestPrinter {
                            Id = -1, Name = "Varsayılan", ConnectionType = "WindowsPrinter",
                            Endpoint = fallbackWindowsPrinter, Role = RestPrinterRole.Kitchen, Active = true
                        }
                    };
                }
                if (targets == null || targets.Count == 0) continue;

                foreach (RestPrinter target in targets)
                {
                    if (target == null || !target.Active) continue;
                    string key = target.Id.ToString() + "|" + target.Endpoint;
                    if (!printerLookup.ContainsKey(key)) printerLookup[key] = target;
                    List<RestOrderItem> bucket;
                    if (!byPrinterKey.TryGetValue(key, out bucket))
                    {
                        bucket = new List<RestOrderItem>();
                        byPrinterKey[key] = bucket;
                    }
                    bucket.Add(it);
                }
            }

            // This counter is only incremented in the catch block below, so it holds the number of
            // printers that failed.
            int attempted = 0;
            string firstError = null;
            foreach (KeyValuePair<string, List<RestOrderItem>> kv in byPrinterKey)
            {
                RestPrinter target = printerLookup[kv.Key];
                try
                {
                    PrintCancellationTicket(target, area, table, order, kv.Value, waiterName, reason);
                    if (target.Id > 0 && !printedKitchenIds.Contains(target.Id)) printedKitchenIds.Add(target.Id);
                }
                catch (Exception ex)
                {
                    attempted++;
                    if (firstError == null)
                        firstError = (target != null ? target.Name : "?") + ": " + ex.Message;
                    Business.Logger.Error("KitchenTicketPrinter.PrintCancellation",
                        (target != null ? target.Name : "?") + " | " + ex.Message);
                }
            }
            // Unlike Print, one failed printer makes the whole call throw even when others
            // printed. In that case the ids collected for the printers that succeeded are not
            // returned to the caller.
            if (attempted > 0)
                throw new InvalidOperationException("İptal (KOT) fişi bazı mutfak yazıcılarına basılamadı: " + firstError);
            return printedKitchenIds;
        }

        private static void PrintCancellationTicket(RestPrinter printer, RestArea area, RestTable table,
            RestOrder order, List<RestOrderItem> items, string waiterName, string reason)
        {
            // A printer without an endpoint, or an empty item list, returns without printing and
            // without throwing.
            if (printer == null || string.IsNullOrWhiteSpace(printer.Endpoint)) return;
            if (items == null || items.Count == 0) return;
            // Any exception from the readiness check or from printing propagates to the
            // per-printer catch in PrintCancellation.
            RestaurantPrinterHelper.EnsureWindowsPrinterReady(printer);

            PrintDocument doc = new PrintDocument();
            doc.PrinterSettings.PrinterName = RestaurantPrinterHelper.GetPrintQueueName(printer.Endpoint);
            // The character width derived from the printer sets the paper width here and the font
            // sizes in DrawCancellationTicket.
            int nChars = RestTicketLayout.FromPrinter(printer);
            // Page height is fixed at 700 hundredths of an inch. Items that do not fit are
            // carried onto further pages.
            doc.DefaultPageSettings.PaperSize = new PaperSize("CancelSlip", RestTicketLayout.PaperWidthHundredths(nChars), 700);
            doc.DefaultPageSettings.Margins = new Margins(8, 8, 8, 8);
            // The PrintPage handler consumes this copy: each page removes the items it drew, so
            // the caller's list stays intact and the next page starts at the first undrawn item.
            List<RestOrderItem> pending = new List<RestOrderItem>(items);
            doc.PrintPage += delegate(object s, PrintPageEventArgs e)
            {
                DrawCancellationTicket(e, printer, area, table, order, pending, waiterName, reason);
            };
            // Print raises PrintPage once per page until the handler sets HasMorePages to false.
            doc.Print();
        }

        private static void DrawCancellationTicket(PrintPageEventArgs e, RestPrinter printer, RestArea area,
            RestTable table, RestOrder order, List<RestOrderItem> items, string waiterName, string reason)
        {
            // Recomputed on every page from the same printer, so the fonts match the paper width
            // set in PrintCancellationTicket.
            int nChars = RestTicketLayout.FromPrinter(printer);
            Graphics g = e.Graphics;
            // The title is two points larger than on the preparation ticket.
            using (Font titleFont = new Font("Consolas", RestTicketLayout.TitlePt(nChars) + 2, FontStyle.Bold))
            using (Font boldFont = new Font("Consolas", RestTicketLayout.BoldPt(nChars), FontStyle.Bold))
            using (Font regFont = new Font("Consolas", RestTicketLayout.RegPt(nChars), FontStyle.Regular))
            using (Font smallFont = new Font("Consolas", RestTicketLayout.SmallPt(nChars), FontStyle.Regular))
            {
                int x = 6, y = 6;
                int maxW = e.MarginBounds.Width;
                // Each bold line advances by the bold font height plus 2, with a floor of 14;
                // regular and small lines advance 2 less.
                int lineH = Math.Max(14, (int)boldFont.GetHeight(g) + 2);

                // 1) Vurgulu başlık: "*** İPTAL — MUTFAK ***"
                string hdr = "*** İPTAL — " + (printer.Name ?? "Mutfak") + " ***";
                DrawWrappedCentered(g, hdr, titleFont, x, ref y, maxW);

                // Ayraç, iptali net ayırsın
                y += 2;
                g.DrawString(RestTicketLayout.Sep(nChars, '#'), boldFont, Brushes.Black, x, y);
                y += lineH;

                // 2) Masa / zaman / iptal eden
                string tbl = (area != null ? area.Name + " / " : "") + (table != null ? table.Name : "");
                DrawWrapped(g, "Masa  : " + tbl, boldFont, x, ref y, maxW, lineH);
                // The time printed is the local time at printing, not the time of the order or of
                // the cancellation.
                DrawWrapped(g, "Saat  : " + DateTime.Now.ToString("HH:mm dd.MM"), regFont, x, ref y, maxW, lineH - 2);
                if (order != null) DrawWrapped(g, "Adisyon: " + order.Id, smallFont, x, ref y, maxW, lineH - 2);
                if (!string.IsNullOrWhiteSpace(waiterName))
                    DrawWrapped(g, "İptal eden : " + waiterName, smallFont, x, ref y, maxW, lineH - 2);
                if (!string.IsNullOrWhiteSpace(reason))
                    DrawWrapped(g, "Sebep : " + reason, smallFont, x, ref y, maxW, lineH - 2);

                g.DrawString(RestTicketLayout.Sep(nChars, '-'), regFont, Brushes.Black, x, y);
                y += lineH;

                DrawWrapped(g, "HAZIRLAMAYIN / SERVİS ETMEYİN:", boldFont, x, ref y, maxW, lineH);

                // Every page repeats the full header, followed by as many items as fit.
                int drawn = 0;
                foreach (RestOrderItem it in items)
                {
                    List<string> mods = ParseModifierLabels(it.ModifierJson);
                    // Estimated height of one item: one bold line for the name, plus one shorter
                    // line per modifier and one for the note. Example: with lineH 20, two
                    // modifiers and a note give 20 + 3 × 18 = 74.
                    int need = lineH + (mods.Count + (string.IsNullOrWhiteSpace(it.Note) ? 0 : 1)) * (lineH - 2);
                    // The extra lineH reserves room for the closing separator. The drawn > 0 test
                    // always places the first item on a page, so an item taller than a page still
                    // prints and pagination cannot stall. Example: y 600, need 74, lineH 20 and
                    // bottom 692 give 694, so the item moves to the next page.
                    if (drawn > 0 && y + need + lineH > e.MarginBounds.Bottom) break;
                    string qtyStr = FormatQty(it.Quantity) + "x";
                    DrawWrapped(g, "X " + qtyStr + "  " + it.Name, boldFont, x, ref y, maxW, lineH);

                    foreach (string m in mods)
                        DrawWrapped(g, "    > " + m, regFont, x, ref y, maxW, lineH - 2);
                    if (!string.IsNullOrWhiteSpace(it.Note))
                        DrawWrapped(g, "    NOT: " + it.Note, regFont, x, ref y, maxW, lineH - 2);
                    drawn++;
                }

                // Alta da bir ayraç
                g.DrawString(RestTicketLayout.Sep(nChars, '#'), boldFont, Brushes.Black, x, y);
                y += lineH;
                // Removing the drawn items from the shared list is what advances the next
                // PrintPage call.
                items.RemoveRange(0, drawn);
                e.HasMorePages = items.Count > 0;
            }
        }

        private static void PrintTicket(RestPrinter printer, RestArea area, RestTable table, RestOrder order,
            List<RestOrderItem> items, string waiterName)
        {
            // As with the cancellation slip, a missing endpoint or an empty list returns without
            // printing and without throwing.
            if (printer == null || string.IsNullOrWhiteSpace(printer.Endpoint)) return;
            if (items == null || items.Count == 0) return;
            RestaurantPrinterHelper.EnsureWindowsPrinterReady(printer);

            PrintDocument doc = new PrintDocument();
            doc.PrinterSettings.PrinterName = RestaurantPrinterHelper.GetPrintQueueName(printer.Endpoint);

            int nChars = RestTicketLayout.FromPrinter(printer);
            // Taller page (1000) than the cancellation slip; overflow likewise continues on further pages.
            doc.DefaultPageSettings.PaperSize = new PaperSize("KitchenSlip", RestTicketLayout.PaperWidthHundredths(nChars), 1000);
            doc.DefaultPageSettings.Margins = new Margins(8, 8, 8, 8);

            // This copy is consumed page by page by DrawTicket, the same way as on the
            // cancellation slip.
            List<RestOrderItem> pending = new List<RestOrderItem>(items);
            doc.PrintPage += delegate(object s, PrintPageEventArgs e)
            {
                DrawTicket(e, printer, area, table, order, pending, waiterName);
            };
            doc.Print();
        }

        private static void DrawTicket(PrintPageEventArgs e, RestPrinter printer, RestArea area,
            RestTable table, RestOrder order, List<RestOrderItem> items, string waiterName)
        {
            int nChars = RestTicketLayout.FromPrinter(printer);
            Graphics g = e.Graphics;
            using (Font boldFont = new Font("Consolas", RestTicketLayout.BoldPt(nChars), FontStyle.Bold))
            using (Font regFont = new Font("Consolas", RestTicketLayout.RegPt(nChars), FontStyle.Regular))
            using (Font titleFont = new Font("Consolas", RestTicketLayout.TitlePt(nChars), FontStyle.Bold))
            using (Font smallFont = new Font("Consolas", RestTicketLayout.SmallPt(nChars), FontStyle.Regular))
            {
                int x = 6, y = 6;
                int maxW = e.MarginBounds.Width;
                int lineH = Math.Max(14, (int)boldFont.GetHeight(g) + 2);

                // header
                string hdr = "*** KOT — " + (printer.Name ?? "Mutfak") + " ***";
                DrawWrappedCentered(g, hdr, titleFont, x, ref y, maxW);
                y += 4;
                g.DrawString(RestTicketLayout.Sep(nChars, '-'), regFont, Brushes.Black, x, y);
                y += lineH;

                string tbl = (area != null ? area.Name + " / " : "") + (table != null ? table.Name : "");
                DrawWrapped(g, "Masa  : " + tbl, boldFont, x, ref y, maxW, lineH);
                DrawWrapped(g, "Saat  : " + DateTime.Now.ToString("HH:mm dd.MM"), regFont, x, ref y, maxW, lineH - 2);
                // The guest count appears only on the preparation ticket.
                if (order != null) DrawWrapped(g, "Kişi  : " + order.GuestCount.ToString(), regFont, x, ref y, maxW, lineH - 2);
                if (order != null) DrawWrapped(g, "Adisyon: " + order.Id, smallFont, x, ref y, maxW, lineH - 2);
                if (!string.IsNullOrWhiteSpace(waiterName))
                    DrawWrapped(g, "Garson : " + waiterName, smallFont, x, ref y, maxW, lineH - 2);

                g.DrawString(RestTicketLayout.Sep(nChars, '-'), regFont, Brushes.Black, x, y);
                y += lineH;

                int drawn = 0;
                foreach (RestOrderItem it in items)
                {
                    List<string> mods = ParseModifierLabels(it.ModifierJson);
                    int need = lineH + (mods.Count + (string.IsNullOrWhiteSpace(it.Note) ? 0 : 1)) * (lineH - 2);
                    // Same fit test as on the cancellation slip: the first item on a page is
                    // always drawn, and later items only when they and the closing separator fit.
                    if (drawn > 0 && y + need + lineH > e.MarginBounds.Bottom) break;
                    string qtyStr = FormatQty(it.Quantity) + "x";
                    DrawWrapped(g, qtyStr + "  " + it.Name, boldFont, x, ref y, maxW, lineH);
                    foreach (string m in mods)
                        DrawWrapped(g, "    > " + m, regFont, x, ref y, maxW, lineH - 2);
                    if (!string.IsNullOrWhiteSpace(it.Note))
                        DrawWrapped(g, "    NOT: " + it.Note, boldFont, x, ref y, maxW, lineH - 2);
                    drawn++;
                }

                g.DrawString(RestTicketLayout.Sep(nChars, '='), regFont, Brushes.Black, x, y);
                y += lineH;
                // Dropping the drawn items makes the next page start where this one stopped;
                // HasMorePages ends the job once the list is empty.
                items.RemoveRange(0, drawn);
                e.HasMorePages = items.Count > 0;
            }
        }

        /// <summary>Basit kelime-uydur satır sarma (Consolas kullanıldığı için character-level'a gerek yok,
        /// boundary genişliğine göre wrap yeterli).</summary>
        private static void DrawWrapped(Graphics g, string text, Font font, int x, ref int y, int maxWidth, int lineH)
        {
            // Null or empty text draws nothing and leaves y unchanged.
            if (string.IsNullOrEmpty(text)) return;
            SizeF size = g.MeasureString(text, font);
            if (size.Width <= maxWidth)
            {
                g.DrawString(text, font, Brushes.Black, x, y);
                y += lineH;
                return;
            }

            // Kelime kelime sar.
            string[] words = text.Split(' ');
            string line = "";
            // Greedy wrap: words are added while the measured line fits, and the first word that
            // overflows flushes the current line and starts the next one. A single word wider than
            // maxWidth is never split and is drawn whole on its own line.
            foreach (string w in words)
            {
                string candidate = line.Length == 0 ? w : line + " " + w;
                SizeF s2 = g.MeasureString(candidate, font);
                // The line.Length > 0 test stops an over-wide first word from producing an empty
                // line.
                if (s2.Width > maxWidth && line.Length > 0)
                {
                    g.DrawString(line, font, Brushes.Black, x, y);
                    y += lineH;
                    line = w;
                }
                else
                {
                    line = candidate;
                }
            }
            if (line.Length > 0)
            {
                g.DrawString(line, font, Brushes.Black, x, y);
                y += lineH;
            }
        }

        private static void DrawWrappedCentered(Graphics g, string text, Font font, int x, ref int y, int maxWidth)
        {
            // Tek satıra sığıyorsa ortala; sığmıyorsa sola yaslı sar.
            int lineH = Math.Max(16, (int)font.GetHeight(g) + 2);
            SizeF sf = g.MeasureString(text, font);
            if (sf.Width <= maxWidth)
            {
                SizeF s = g.MeasureString(text, font);
                // Centering offset example: x 6, maxWidth 270 and a text width of 200 give dx = 6
                // + 35 = 41.
                float dx = x + (maxWidth - s.Width) / 2f;
                g.DrawString(text, font, Brushes.Black, dx, y);
                y += lineH;
            }
            else
            {
                // Uzunsa sol wrap ile bas.
                DrawWrapped(g, text, font, x, ref y, maxWidth, lineH);
            }
        }

        private static string FormatQty(double q)
        {
            // Values within 0.001 of a whole number print as an integer, so 2.0004 becomes "2".
            if (Math.Abs(q - Math.Round(q)) < 0.001)
                return ((int)Math.Round(q)).ToString();
            // Other values keep up to three decimals with the Turkish decimal comma: 1.5 prints as
            // "1,5" and 0.3333 as "0,333".
            return q.ToString("0.###", CultureInfo.GetCultureInfo("tr-TR"));
        }

        /// <summary>
        /// ModifierJson'dan okunur etiket listesi çıkarır. Kök bir dizi olabilir ya da
        /// {selections:[{groupName,optionName}]} biçiminde; o yoksa {options:[...]} da denenir.
        /// </summary>
        private static List<string> ParseModifierLabels(string json)
        {
            List<string> labels = new List<string>();
            if (string.IsNullOrWhiteSpace(json)) return labels;
            try
            {
                // Invalid JSON, or a root that is a plain value rather than an array or object,
                // throws here or on the indexer below. The empty catch then returns an empty label
                // list.
                JToken root = JToken.Parse(json);
                JArray arr = null;
                if (root.Type == JTokenType.Array) arr = (JArray)root;
                else
                {
                    // selections takes priority; options is read only when selections is absent or
                    // is not an array.
                    JArray sel = root["selections"] as JArray;
                    if (sel != null) arr = sel;
                    else
                    {
                        JArray opts = root["options"] as JArray;
                        if (opts != null) arr = opts;
                    }
                }
                if (arr != null)
                {
                    foreach (JToken t in arr)
                    {
                        // Both long and short property names are accepted ("n" is what
                        // WpfModifierPickDialog writes). An option with no name is skipped, and a
                        // missing group leaves just the option name.
                        string group = (string)t["groupName"] ?? (string)t["group"] ?? "";
                        string name = (string)t["optionName"] ?? (string)t["name"] ?? (string)t["n"] ?? "";
                        if (!string.IsNullOrWhiteSpace(name))
                        {
                            // Example:
                            // {"selections":[{"groupName":"Size","optionName":"Large"},{"n":"Extra"}]}
                            // yields "Size: Large" and "Extra".
                            labels.Add(string.IsNullOrWhiteSpace(group)
                                ? name
                                : group + ": " + name);
                        }
                    }
                }
            }
            catch { }
            return labels;
        }
    }
}
