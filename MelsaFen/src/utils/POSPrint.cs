/*
 * Prints sales receipts, customer account statements and shelf labels through System.Drawing
 * printing. Each public entry point (print, printCariBalance, printSticker) first copies its
 * arguments into instance fields. It then builds a PrintDocument, attaches a PrintPage handler and
 * calls Print, which raises that handler; the handler reads the fields back to lay out the page.
 * The receipt and statement handlers place lines with a shared running vertical offset that grows
 * by offsetLow or offsetHigh. The label handler picks one of two layouts from oldSticker. Failures
 * are logged and shown in a message box instead of being thrown; printSticker can skip the dialog
 * and reports success as a bool.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using MelsaFen.Business;
using MelsaFen.Data;
using MelsaFen.Data.utils;
using MelsaFen.Model;

namespace MelsaFen.utils
{
    /// <summary>
    /// One instance holds the state of one print job at a time: the fields set by an entry point
    /// are read later by the PrintPage handler it registers.
    /// </summary>
    class POSPrint
    {
        /// <summary>
        /// Appends a line stamped with hours, minutes, seconds and milliseconds to the debug log
        /// file. Any IO error is swallowed, so a failed write cannot interrupt a print.
        /// </summary>
        public void LogDebug(string msg)
        {
            try
            {
                System.IO.File.AppendAllText(logPath, DateTime.Now.ToString("HH:mm:ss.fff") + " - " + msg + Environment.NewLine);
            }
            catch { }
        }
        /// <summary>
        /// The debug log sits in the application's base directory, or in the current directory if
        /// that is null.
        /// </summary>
        private string logPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? ".", "POS_DEBUG_LOG.txt");

        /// <summary>
        /// Both constructor paths set this to true; print and printCariBalance return at once while
        /// it is false.
        /// </summary>
        public bool printerExist;
        private string printerName;
        /// <summary>
        /// Holds the Turkish payment label chosen in print. ProvideContent prints it and also
        /// compares it with "Cari" to decide whether to show the balance line.
        /// </summary>
        private string paymentType = "";
        /// <summary>
        /// startX and startY are not assigned in this class, so the receipt and statement layouts
        /// draw from x = 0 and y = offset.
        /// </summary>
        int startX;
        int startY;
        /// <summary>
        /// Running vertical position in page units for the receipt, statement and
        /// ProvideContentSticker2 layouts. centerText and centerText2 also advance it, and this
        /// class only ever adds to it.
        /// </summary>
        int offset;
        /// <summary>
        /// Small and large line steps for the running offset, in page units (hundredths of an inch
        /// on a printer page).
        /// </summary>
        int offsetLow = 10;
        int offsetHigh = 15;
        /// <summary>
        /// Characters per wrapped line for centered text and item names. It is 15 for a "POS-58"
        /// printer and is doubled to 30 for any other type.
        /// </summary>
        int productLength = 15;
        string title = "";
        string subTitle = "";
        string barcode = "";
        string productName = "";
        double price = 0.0;
        bool yerli = false;
        string date;
        bool stickerJob = false;
        /// <summary>
        /// Label layout selector: "1" picks NewSticker and "0" picks OldSticker.
        /// </summary>
        string oldSticker = "0";
        string lastChangedPriceDate = "";
        /// <summary>
        /// Receipt lines set by print; ProvideContent totals and prints each one.
        /// </summary>
        List<BARCODEDIMENSION> barcodeDimension = new List<BARCODEDIMENSION>();
        BARCODEDIMENSION product = new BARCODEDIMENSION();
        /// <summary>
        /// Account balance for the receipt footer; printed only when it has a value and the payment
        /// label is "Cari".
        /// </summary>
        double? currentBalance = null;

        /// <summary>
        /// Only "POS-58" keeps the narrow 15-character wrap. Any other type string, including null,
        /// gets 30 characters. printerExist ends up true either way.
        /// </summary>
        public POSPrint(string printer, string type, string title, string subtitle, string date, string oldsticker = "0")
        {
            this.title = title;
            this.subTitle = subtitle;
            this.date = date;
            // A blank or null value becomes "1", so an empty setting falls back to the NewSticker
            // layout. Other values are trimmed but not otherwise checked until
            // ProvideContentSticker runs.
            this.oldSticker = string.IsNullOrWhiteSpace(oldsticker) ? "1" : oldsticker.Trim();
            if (type == "POS-58")
            {
                this.printerName = printer;
                this.printerExist = true;
                return;
            }
            this.printerName = printer;
            this.productLength = this.productLength * 2;
            this.printerExist = true;
        }

        /// <summary>
        /// Prints one label synchronously and returns true once Print has run. On any failure,
        /// including a printer name that the system does not know, it logs the error, shows a
        /// dialog unless showErrorDialog is false, and returns false. The
        /// HandleProcessCorruptedStateExceptions attribute lets the catch block also receive
        /// corrupted-state exceptions on .NET Framework.
        /// </summary>
        [System.Security.SecurityCritical]
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public bool printSticker(string barcode, BARCODEDIMENSION product, string productName, double price, bool yerli, string lastChangedPriceDate, bool showErrorDialog = true)
        {
            try
            {
                // These fields must be set before Print, because Print raises
                // ProvideContentSticker on this thread and that handler reads them. stickerJob =
                // true is also what OldSticker checks when deciding on rotation.
                this.stickerJob = true;
                this.barcode = barcode;
                this.product = product;
                this.lastChangedPriceDate = lastChangedPriceDate;
                this.productName = productName;
                this.price = price;
                // The product's own YERLI flag can turn the flag on but cannot turn it off.
                this.yerli = yerli || (product != null && product.YERLI);

                PrintDocument printDoc = new PrintDocument();

                try
                {
                    // If building the controller fails, or it comes back null, the document keeps
                    // its default controller.
                    var controller = GetSilentPrintController();
                    if (controller != null) printDoc.PrintController = controller;
                }
                catch { }

                // Clears cached label settings so that orientation, size, fonts and flags are
                // re-read for this print.
                LabelFontSettings.Invalidate();
                printDoc.PrintPage += new PrintPageEventHandler(this.ProvideContentSticker);
                try
                {
                    // A negative Orientation leaves the printer's default. A value of 1 means
                    // landscape, and any other non-negative value means portrait.
                    int orient = LabelFontSettings.Orientation;
                    if (orient >= 0)
                        printDoc.DefaultPageSettings.Landscape = (orient == 1);
                }
                catch { }
                try
                {
                    if (LabelFontSettings.HasCustomSize)
                    {
                        // Treats LabelWidth and LabelHeight as millimetres and converts them to
                        // the hundredths of an inch that PaperSize expects. For example, a 50 mm
                        // width gives 50 / 25.4 × 100 = 196.85, which rounds to 197.
                        int paperW = (int)Math.Round(LabelFontSettings.LabelWidth / 25.4 * 100.0);
                        int paperH = (int)Math.Round(LabelFontSettings.LabelHeight / 25.4 * 100.0);
                        printDoc.DefaultPageSettings.PaperSize = new PaperSize("TrendPOS Etiket", paperW, paperH);
                        printDoc.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                    }
                }
                catch { }
                // The printer name is applied last; IsValid then checks whether the system knows
                // that printer.
                printDoc.PrinterSettings.PrinterName = this.printerName;
                
                if (printDoc.PrinterSettings.IsValid)
                {
                    printDoc.Print();
                    return true;
                }
                else
                {
                    // Thrown on purpose so that the missing-printer case goes through the same
                    // log, dialog and return-false path as any other failure.
                    throw new Exception("Seçilen yazıcı sistemde bulunamadı: " + this.printerName);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("POSPrint:printSticker_Crash", ex.Message);
                if (showErrorDialog)
                {
                    GardatixMessageBox.GardatixMessageBox.Show(null, "Yazdırma hatası: " + ex.Message, "Hata", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, true);
                }
                return false;
            }
        }


        /// <summary>
        /// Prints one sales receipt for the given lines. It maps the numeric payment type to a
        /// label, then prints synchronously through ProvideContent. Errors are logged and always
        /// shown in a dialog, and nothing is returned.
        /// </summary>
        [System.Security.SecurityCritical]
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public void print(List<BARCODEDIMENSION> barcodeDimension, int paymentType, double? currentBalance = null)
        {
            try
            {
                // Returns before anything is printed or stored when printerExist is false.
                if (!this.printerExist) return;

                // Clears cached receipt font settings so that ProvideContent reads current sizes
                // and money formatting.
                PrintFontSettings.Invalidate();
                this.barcodeDimension = barcodeDimension;
                this.currentBalance = currentBalance;
                // The label text matters beyond display: ProvideContent shows the balance only
                // when this label equals "Cari", which comes from PAYMENT_TYPE.DEALER.
                if (paymentType == (int)Constants.PAYMENT_TYPE.CASH)
                {
                    this.paymentType = "Nakit";
                }
                else if (paymentType == (int)Constants.PAYMENT_TYPE.BANK)
                {
                    this.paymentType = "Kredi Kartı";
                }
                else if (paymentType == (int)Constants.PAYMENT_TYPE.REFUND)
                {
                    this.paymentType = "İADE";
                }
                else if (paymentType == (int)Constants.PAYMENT_TYPE.DEALER)
                {
                    this.paymentType = "Cari";
                }
                else if (paymentType == (int)Constants.PAYMENT_TYPE.PARTIAL)
                {
                    this.paymentType = "Parçalı";
                }
                else if (paymentType == (int)Constants.PAYMENT_TYPE.PACKAGE_SERVICE)
                {
                    this.paymentType = "Paket Servis";
                }
                else if (paymentType == (int)Constants.PAYMENT_TYPE.PACKAGE_SERVICE_CREDIT)
                {
                    this.paymentType = "Paket Servis (Kart)";
                }
                else if (paymentType == (int)Constants.PAYMENT_TYPE.MEAL_CARD)
                {
                    this.paymentType = "Yemek Kartı";
                }
                else
                {
                    // Any payment type that matches none of the constants prints as "Bilinmiyor".
                    this.paymentType = "Bilinmiyor";
                }

                PrintDocument printDoc = new PrintDocument();
                
                try
                {
                    var controller = GetSilentPrintController();
                    if (controller != null) printDoc.PrintController = controller;
                }
                catch { }

                // The handler does not set HasMorePages, so each receipt is a single page however
                // many lines it has.
                printDoc.PrintPage += new PrintPageEventHandler(this.ProvideContent);
                
                printDoc.PrinterSettings.PrinterName = this.printerName;

                // An unknown printer name becomes an exception, which the catch below logs and
                // shows.
                if (printDoc.PrinterSettings.IsValid)
                {
                    printDoc.Print();
                }
                else
                {
                    throw new Exception("Seçilen yazıcı sistemde bulunamadı: " + this.printerName);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error("POSPrint:print_Crash", ex.Message);
                GardatixMessageBox.GardatixMessageBox.Show(null, "Yazdırma hatası: " + ex.Message, "Hata", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, true);
            }
        }

        /// <summary>
        /// Satırı verilen genişlik ve yüksekliğe sığdırmak için font boyutunu küçültür (en az 4pt).
        /// </summary>
        private Font CreateScaledFontForLine(Graphics g, string text, Font baseFont, float maxWidth, float maxHeight)
        {
            // Empty text, or a width under 20 units, skips measuring and returns half the base
            // size, never below 4 pt. For example, a 10 pt base gives 5 pt. The caller owns and
            // disposes every returned font.
            if (string.IsNullOrEmpty(text) || maxWidth < 20f)
                return new Font(baseFont.FontFamily, Math.Max(4f, baseFont.Size * 0.5f), baseFont.Style, GraphicsUnit.Point);

            float emSize = baseFont.SizeInPoints;
            Font current = null;
            try
            {
                // Each pass measures the line and shrinks the size by 12% until it fits both
                // limits, for at most 32 tries. For example, 10 pt becomes 8.8, then 7.74, then
                // 6.81 pt. The previous font is disposed before each new one is made.
                for (int i = 0; i < 32; i++)
                {
                    current?.Dispose();
                    current = new Font(baseFont.FontFamily, emSize, baseFont.Style, GraphicsUnit.Point);
                    SizeF sz = g.MeasureString(text, current);
                    if (sz.Width <= maxWidth && sz.Height <= maxHeight)
                        return current;
                    emSize *= 0.88f;
                    // Once the next size would fall below 4 pt, the last font already measured is
                    // returned, even though it did not fit.
                    if (emSize < 4f)
                        return current;
                }
                return current;
            }
            catch
            {
                current?.Dispose();
                // If measuring or font creation throws, the partial font is disposed and a fixed 8
                // pt font is returned.
                return new Font(baseFont.FontFamily, 8f, baseFont.Style, GraphicsUnit.Point);
            }
        }

        /// <summary>
        /// Splits text into chunks of productLength characters. Each chunk moves the running offset
        /// down by offsetLow and is drawn horizontally centered within width. For example, 35
        /// characters at 15 per line give 35 / 15 + 1 = 3 chunks: 15, 15 and 5 characters. At
        /// exactly 30 characters the third chunk is empty but still moves the offset. A null text
        /// throws.
        /// </summary>
        public void centerText(Graphics graphics, int width, int productLength, string text, Font font, Brush brush)
        {
            for (int i = 0; i < text.Length / productLength + 1; i++)
            {
                string text2 = "";
                // The last pass takes whatever remains, so no chunk reads past the end of the
                // string.
                if (i == text.Length / productLength)
                {
                    text2 = text.Substring(i * productLength);
                }
                else
                {
                    text2 = text.Substring(i * productLength, productLength);
                }
                this.offset += offsetLow;
                graphics.DrawString(text2, font, brush, (width - graphics.MeasureString(text2, font).Width) / 2, startY + offset);
            }
        }

        /// <summary>
        /// Uses the same chunking as centerText. Each chunk is drawn with center alignment inside a
        /// rectangle that starts at the page top and is as tall as the current offset.
        /// </summary>
        public void centerText2(Graphics graphics, int width, int productLength, string text, Font font, Brush brush)
        {
            for (int i = 0; i < text.Length / productLength + 1; i++)
            {
                string text2 = "";

                if (i == text.Length / productLength)
                {
                    text2 = text.Substring(i * productLength);
                }
                else
                {
                    text2 = text.Substring(i * productLength, productLength);
                }
                this.offset += offsetLow;

                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Center;

                graphics.DrawString(text2, font, brush, new Rectangle(0, 0, width, offset), stringFormat);
            }
        }

        /// <summary>
        /// Lays out the receipt from top to bottom: title, subtitle, date, payment label, a
        /// separator, each item line, the grand total, an optional balance line and the footer.
        /// Vertical placement comes from the running offset. Exceptions are logged and shown, and
        /// whatever was drawn before the failure stays on the page.
        /// </summary>
        public void ProvideContent(object sender, PrintPageEventArgs e)
        {
            try
            {
            // Sizes come from PrintFontSettings, which print has just invalidated.
            int headerSize = PrintFontSettings.HeaderFontSize;
            int bodySize = PrintFontSettings.BodyFontSize;
            int footerSize = PrintFontSettings.FooterFontSize;

            string text = title;
            Font font = new Font("Courier New", headerSize, FontStyle.Bold);
            string text2 = subTitle;
            Font font2 = new Font("Courier New", bodySize, FontStyle.Bold);
            string text3 = "-------------------------------------------------------------------------------------------------------";
            Font font3 = new Font("Courier New", bodySize, FontStyle.Bold);
            Font fontBody = new Font("Courier New", bodySize, FontStyle.Bold);
            Brush brushBody = new SolidBrush(Color.Black);

            Font fontTotals = new Font("Courier New", footerSize, FontStyle.Bold);
            double num = 0.0;
            Graphics graphics = e.Graphics;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;

            // Width is the paper width minus 20 units; printableWidth takes 8 more off but never
            // goes below 30. Together they set the area used for centering and for fitting item
            // and total lines.
            int width = e.PageSettings.PaperSize.Width - 20;

            float printableWidth = Math.Max(30f, width - 8f);

            // A null title or subtitle makes centerText throw, which sends control to this
            // method's catch.
            centerText(graphics, width, productLength, text, font, brushBody);
            offset += offsetLow;
            // The subtitle wraps at six characters more per line than the title.
            centerText(graphics, width, productLength + 6, text2, font2, brushBody);
            offset += offsetHigh;
            graphics.DrawString("Tarih: " + date, fontBody, new SolidBrush(Color.Black), startX, startY + offset);
            offset += offsetHigh;
            graphics.DrawString("Ödeme Şekli: " + this.paymentType, fontBody, new SolidBrush(Color.Black), startX, startY + offset);
            offset += offsetLow;
            graphics.DrawString(text3, font3, new SolidBrush(Color.Black), startX, startY + offset);
            // The running total num adds QUANTITY × SALESPRICE for every line, including the
            // special discount barcodes, and becomes the printed grand total.
            foreach (BARCODEDIMENSION barcodedimension in this.barcodeDimension)
            {
                string line1 = null;
                string line2 = null;
                num += barcodedimension.QUANTITY * (double)barcodedimension.SALESPRICE;
                // Names longer than productLength are split into two lines of at most
                // productLength characters each, and any remainder is dropped. For example, a
                // 40-character name at 15 per line prints characters 0–14 and 15–29, and
                // characters 30–39 are not printed.
                if (barcodedimension.NAME.Length > productLength)
                {
                    line1 = barcodedimension.NAME.Substring(0, productLength);
                    line2 = barcodedimension.NAME.Substring(productLength);
                    if (line2.Length > productLength)
                    {
                        line2 = line2.Substring(0, productLength);
                    }
                    // For a split name the large step is taken here, before line1, and the small
                    // step is taken before line2. A short name takes the large step just before
                    // line2. Either way each item starts offsetHigh below the previous one.
                    offset += offsetHigh;
                }
                else
                {
                    line2 = barcodedimension.NAME;
                }

                // Sabit satır yüksekliği — taşma önleme
                float bodyLineH = Math.Max(14f, bodySize * 1.6f);

                // Draws one line into a fixed-height box, shrinking its font until it fits
                // printableWidth by bodyLineH. NoWrap keeps the text on one line and NoClip lets
                // an overflow still show. For example, body size 8 gives a box max(14, 12.8) = 14
                // tall.
                void DrawFitted(string line, float yOffset)
                {
                    using (Font lineFont = CreateScaledFontForLine(graphics, line, fontBody, printableWidth, bodyLineH))
                    {
                        var sf = new StringFormat
                        {
                            Alignment = StringAlignment.Near,
                            LineAlignment = StringAlignment.Near,
                            Trimming = StringTrimming.None,
                            FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip
                        };
                        graphics.DrawString(line, lineFont, brushBody,
                            new RectangleF(startX, startY + yOffset, printableWidth, bodyLineH), sf);
                    }
                }

                if (line1 != null)
                    DrawFitted(line1, offset);

                string unitName = barcodedimension.UNITDIMENSION?.NAME ?? "";
                // A unit counts as weight when its name matches "KG" or "BARKODLUTERAZI", either
                // translated or raw, ignoring case.
                bool isWeightUnit = string.Equals(unitName, TranslateHelper.checkAndTranslate("KG"),            StringComparison.OrdinalIgnoreCase)
                                 || string.Equals(unitName, TranslateHelper.checkAndTranslate("BARKODLUTERAZI"), StringComparison.OrdinalIgnoreCase)
                                 || string.Equals(unitName, "KG",                                                StringComparison.OrdinalIgnoreCase)
                                 || string.Equals(unitName, "BARKODLUTERAZI",                                    StringComparison.OrdinalIgnoreCase);

                // The line total is computed once and reused, both at the end of the quantity line
                // and, for the special barcodes below, as the unit price.
                string lineTotal = PrintFontSettings.FormatReceiptMoney(barcodedimension.QUANTITY * (double)barcodedimension.SALESPRICE);
                string qtyText;
                string priceText;
                if (isWeightUnit)
                {
                    qtyText = PrintFontSettings.FormatReceiptMoney(barcodedimension.QUANTITY) + " kg";
                    priceText = "x " + PrintFontSettings.FormatReceiptMoney((double)barcodedimension.SALESPRICE);
                }
                else
                {
                    // Count quantities use Turkish formatting. For example, 2.5 prints as "2,5",
                    // while 2.99995 is within 0.0001 of 3 and prints as "3".
                    string adetText = barcodedimension.QUANTITY.ToString(System.Globalization.CultureInfo.GetCultureInfo("tr-TR"));
                    // Tam sayıya çok yakın miktar ondalıksız yazılır
                    double qv = barcodedimension.QUANTITY;
                    if (Math.Abs(qv - Math.Round(qv)) < 0.0001)
                        adetText = ((int)Math.Round(qv)).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    priceText = "x " + PrintFontSettings.FormatReceiptMoney((double)barcodedimension.SALESPRICE);
                    // These special barcodes hold their amount in QUANTITY: they print as one item
                    // priced at the line's total, for example "1 adet x -4,50 = -4,50".
                    if (barcodedimension.BARCODE == "%İ" || barcodedimension.BARCODE == "-İ" || barcodedimension.BARCODE == "%M")
                    {
                        adetText = "1";
                        priceText = "x " + lineTotal;
                    }
                    qtyText = adetText + " adet";
                }

                if (line1 == null)
                    offset += offsetHigh;
                else
                    offset += offsetLow;

                DrawFitted(line2 ?? "", offset);
                offset += offsetLow;
                // The third line reads quantity, unit price and total, for example "3 adet x
                // <price> = <total>", with both money values formatted by FormatReceiptMoney.
                string line3 = qtyText + " " + priceText + " = " + lineTotal;
                DrawFitted(line3, offset);
            }

            // Closes the item list with a separator drawn one large step below the last item.
            offset += offsetHigh;
            graphics.DrawString(text3, font3, new SolidBrush(Color.Black), startX, startY + offset);
            offset += offsetHigh;

            string text4 = "İŞLEM TUTARI : " + PrintFontSettings.FormatReceiptMoney(num) + " TL";
            // The total's box is at least 36 units tall, or 3.2 × the footer size if that is
            // larger. The shrunk font must fit this height and printableWidth.
            float totalLineH = Math.Max(36f, footerSize * 3.2f);
            using (Font fTotal = CreateScaledFontForLine(graphics, text4, fontTotals, printableWidth, totalLineH))
            {
                StringFormat totalFmt = new StringFormat
                {
                    Alignment = StringAlignment.Near,
                    LineAlignment = StringAlignment.Near,
                    Trimming = StringTrimming.None,
                    FormatFlags = StringFormatFlags.NoClip
                };
                graphics.DrawString(text4, fTotal, brushBody, new RectangleF(startX, startY + offset, printableWidth, totalLineH), totalFmt);
                // The offset then moves by the text's measured height plus offsetLow, so the next
                // line sits below the actual drawn height rather than below the nominal box.
                offset += (int)Math.Ceiling(graphics.MeasureString(text4, fTotal).Height) + offsetLow;
            }
            
            // The balance line appears only for an account ("Cari") sale that was given a balance.
            // Otherwise a plain large step keeps the footer spacing similar.
            if (currentBalance.HasValue && this.paymentType == "Cari")
            {
                string remText = "GÜNCEL BORÇ  : " + PrintFontSettings.FormatReceiptMoney(currentBalance.Value) + " TL";
                using (Font fTotal = CreateScaledFontForLine(graphics, remText, fontTotals, printableWidth, totalLineH))
                {
                    StringFormat finalFmt = new StringFormat
                    {
                        Alignment = StringAlignment.Near,
                        LineAlignment = StringAlignment.Near,
                        Trimming = StringTrimming.None,
                        FormatFlags = StringFormatFlags.NoClip
                    };
                    graphics.DrawString(remText, fTotal, brushBody, new RectangleF(startX, startY + offset, printableWidth, totalLineH), finalFmt);
                    offset += (int)Math.Ceiling(graphics.MeasureString(remText, fTotal).Height) + offsetLow;
                }
            }
            else
            {
                offset += offsetHigh;
            }

            offset += offsetHigh;
            graphics.DrawString(text3, font3, new SolidBrush(Color.Black), startX, startY + offset);
            string text5 = "***MALİ DEĞERİ YOKTUR***";
            Font font4 = new Font("Courier New", bodySize, FontStyle.Bold);
            offset += offsetHigh;
            graphics.DrawString(text5, font4, Brushes.Black, startX, startY + offset);

            }
            catch (System.Exception ex)
            {
                // Failures while building the page are logged and shown here; print's own catch
                // does not see them.
                Logger.Error(":ProvideContent:Printer", ex.Message);
                GardatixMessageBox.GardatixMessageBox.Show(null, "Yazdırma İçeriği Hatası: " + ex.Message, "Hata", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, true);
            }
        }

        /// <summary>
        /// Simple label layout with three centered blocks: title (18 pt), product name (12 pt) and
        /// price (22 pt). Each block moves the running offset and is followed by two more small
        /// steps. The price uses the format "0.00TL", so 12.5 prints as "12.50TL" with the current
        /// culture's decimal separator.
        /// </summary>
        public void ProvideContentSticker2(object sender, PrintPageEventArgs e)
        {
            string text = title;
            Font font = new Font("Courier New", 18, FontStyle.Bold);
            Font font2 = new Font("Courier New", 12, FontStyle.Bold);
            Font font4 = new Font("Courier New", 22, FontStyle.Bold);

            Brush brush = new SolidBrush(Color.Black);
            Graphics graphics = e.Graphics;
            int width = e.PageSettings.PaperSize.Width - 20;
            centerText2(graphics, width, productLength, text, font, brush);
            offset += offsetLow;
            offset += offsetLow;
            centerText2(graphics, width, productLength, productName, font2, brush);
            offset += offsetLow;
            offset += offsetLow;
            centerText2(graphics, width, productLength, price.ToString("0.00TL"), font4, brush);
            offset += offsetLow;
            offset += offsetLow;
        }

        /// <summary>
        /// Scales a preferred font in a single proportional step so the text fits Room. The ratio
        /// is the smaller of height room / measured height and width room / measured width. For
        /// example, 20 pt text measuring 300 wide in a room 150 wide gives a ratio of 0.5, so 10
        /// pt. Results are clamped to 4–200 pt. Each call returns a new Font.
        /// </summary>
        private Font FindFont(Graphics g, string longString, SizeF Room, Font PreferedFont, bool allowGrow = false, bool wrap = false)
        {
            // A null font or an empty room returns the preferred font unchanged, or Arial 12 pt
            // when the font itself is null.
            if (PreferedFont == null || Room.Width <= 0 || Room.Height <= 0)
                return PreferedFont ?? new Font("Arial", 12f);

            // An empty string is measured as a single space, so the measured size is never zero in
            // normal use.
            string testStr = string.IsNullOrEmpty(longString) ? " " : longString;
            SizeF RealSize;
            // With wrap, measuring inside the room's size lets the height reflect the text broken
            // over several lines, so wrapped text shrinks only as needed.
            if (wrap)
                RealSize = g.MeasureString(testStr, PreferedFont, new SizeF(Room.Width, Room.Height));
            else
                RealSize = g.MeasureString(testStr, PreferedFont);

            float h = RealSize.Height;
            float w = RealSize.Width;
            if (h < 0.0001f) h = 0.0001f;
            if (w < 0.0001f) w = 0.0001f;

            float heightScaleRatio = Room.Height / h;
            float widthScaleRatio = Room.Width / w;
            float scaleRatio = Math.Min(heightScaleRatio, widthScaleRatio);
            if (float.IsNaN(scaleRatio) || float.IsInfinity(scaleRatio))
                scaleRatio = 1f;

            // Unless allowGrow is set, the ratio is capped at 1, so text that already fits keeps
            // its preferred size.
            if (!allowGrow && scaleRatio > 1f)
                scaleRatio = 1f;

            float newSize = PreferedFont.Size * scaleRatio;
            if (float.IsNaN(newSize) || float.IsInfinity(newSize))
                newSize = PreferedFont.Size;
            newSize = Math.Max(4f, Math.Min(200f, newSize));

            try
            {
                return new Font(PreferedFont.FontFamily, newSize, PreferedFont.Style);
            }
            catch
            {
                // If creating the scaled font fails, the preferred size is used, clamped to the
                // same 4–200 pt range.
                return new Font(PreferedFont.FontFamily, Math.Max(4f, Math.Min(200f, PreferedFont.Size)), PreferedFont.Style);
            }
        }

        /// <summary>
        /// Renders barcode as a CODE_128 bitmap with no human-readable text, scales it uniformly to
        /// fit rect, and centers it there. An empty barcode, or a rect narrower than 10 or shorter
        /// than 8 units, draws nothing. Errors are logged and shown in a dialog.
        /// </summary>
        public void DrawBarcode(Graphics graphics, string barcode, RectangleF rect, PrintPageEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(barcode) || rect.Width < 10f || rect.Height < 8f) return;

                // Yükseklik/genişlik birlikte belirle
                int targetH = Math.Max(40, (int)Math.Ceiling(rect.Height));
                // The bitmap is requested at least 120 × 40 pixels and then scaled down into rect.
                // For example, a 180 × 30 rect asks for 180 × 40.
                int targetW = Math.Max(120, (int)Math.Ceiling(rect.Width));

                ZXing.BarcodeWriter writer = new ZXing.BarcodeWriter();
                writer.Format = ZXing.BarcodeFormat.CODE_128;
                writer.Options = new ZXing.Common.EncodingOptions
                {
                    Width = targetW,
                    Height = targetH,
                    Margin = 1,
                    PureBarcode = true
                };

                using (Bitmap barcodeMap = writer.Write(barcode))
                {
                    if (barcodeMap == null) return;

                    // Uses the smaller scale so the aspect ratio is kept. For example, a 180 × 40
                    // bitmap in a 180 × 30 rect gives a scale of 0.75, a 135 × 30 image, and 22.5
                    // units of space on each side.
                    float scaleX = rect.Width / barcodeMap.Width;
                    float scaleY = rect.Height / barcodeMap.Height;
                    float scale = Math.Min(scaleX, scaleY);
                    if (scale <= 0f || float.IsNaN(scale) || float.IsInfinity(scale))
                        return;

                    float drawWidth = barcodeMap.Width * scale;
                    float drawHeight = barcodeMap.Height * scale;
                    float drawX = rect.X + (rect.Width - drawWidth) / 2f;
                    float drawY = rect.Y + (rect.Height - drawHeight) / 2f;

                    // Nearest-neighbour sampling keeps bar edges sharp when scaling. These modes
                    // stay set on the page's Graphics for anything drawn afterwards.
                    graphics.InterpolationMode =
                        System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                    graphics.PixelOffsetMode =
                        System.Drawing.Drawing2D.PixelOffsetMode.Half;
                    graphics.DrawImage(barcodeMap, drawX, drawY, drawWidth, drawHeight);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(":DrawBarcode:Crash", ex.Message);
                GardatixMessageBox.GardatixMessageBox.Show(null, "Barkod Çizim Hatası: " + ex.Message, "Hata", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, true);
            }
        }

        /// <summary>
        /// PrintPage handler for labels. It dispatches on oldSticker and reports both an unknown
        /// value and any exception through the log and a dialog.
        /// </summary>
        public void ProvideContentSticker(object sender, PrintPageEventArgs e)
        {
            try
            {
                // A blank value again means "1", so only an explicit "0" selects OldSticker.
                string type = string.IsNullOrWhiteSpace(oldSticker) ? "1" : oldSticker.Trim();

                if (type == "1")
                {
                    NewSticker(sender, e);
                }
                else if (type == "0")
                {
                    OldSticker(sender, e);
                }
                else
                {
                    // Any other value, for example "2", leaves the page blank apart from logging
                    // and showing an error.
                    Logger.Error(":ProvideContentSticker:Printer", "OldSticker değeri hatalı: " + oldSticker);
                    GardatixMessageBox.GardatixMessageBox.Show(null, "Etiket Tipi Hatası: Geçersiz OldSticker Değeri", "Hata", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(":ProvideContentSticker:Printer", ex.Message);
                GardatixMessageBox.GardatixMessageBox.Show(null, "Etiket Yazdırma Hatası: " + ex.Message, "Hata", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, true);
            }
        }

        // Türkçe karakter (ı İ ş Ş ğ Ğ) destekli etiket fontu; yoksa Arial
        private static string _stickerFontFamily;
        /// <summary>
        /// Resolved lazily and cached in a static field, so the installed-font scan runs at most
        /// once per process while it succeeds. It is "Gesta" when a family of that name is
        /// installed, compared ignoring case, and "Arial" otherwise. OldSticker is its only user
        /// here.
        /// </summary>
        private static string StickerFontFamily
        {
            get
            {
                if (_stickerFontFamily == null)
                {
                    try
                    {
                        using (var families = new System.Drawing.Text.InstalledFontCollection())
                        {
                            bool hasGesta = false;
                            foreach (var f in families.Families)
                            {
                                if (string.Equals(f.Name, "Gesta", StringComparison.OrdinalIgnoreCase))
                                {
                                    hasGesta = true;
                                    break;
                                }
                            }
                            _stickerFontFamily = hasGesta ? "Gesta" : "Arial";
                        }
                    }
                    catch
                    {
                        // If the font enumeration throws, the cache is set to "Arial" so the scan
                        // is not retried.
                        _stickerFontFamily = "Arial";
                    }
                }
                return _stickerFontFamily;
            }
        }

        // ─────────────────────────────────────────────────────────────────
        // NewSticker — Modern, compact sticker design
        // ─────────────────────────────────────────────────────────────────
        [System.Security.SecurityCritical]
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        private void NewSticker(object sender, PrintPageEventArgs e)
        {
            // Configurable label layout. It stacks an optional header, product name, barcode with
            // its digits, and a row holding the locally made logo and the price, then an optional
            // price-date line. Heights are precomputed so that the whole block can be aligned to
            // the top, center or bottom. It declares its own local startY, which hides the startY
            // field.
            try
            {
                LogDebug("Inside NewSticker");
                Graphics graphics = e.Graphics;
                
                string headerText = title ?? "";
                string productNameStr = productName ?? "";
                // The format "0.00₺" appends the lira sign literally. For example, 12.5 prints as
                // "12.50₺" with the current culture's decimal separator.
                string priceText = price.ToString("0.00₺");
                string lastPriceDate = lastChangedPriceDate ?? "";

                // ── Settings (fonts in POINTS 1pt=0.0138") ─────────────────
                int hdrSize  = LabelFontSettings.HeaderFontSize;
                int prdSize  = LabelFontSettings.ProductFontSize;
                int priceSize= LabelFontSettings.PriceFontSize;
                int barH     = LabelFontSettings.BarcodeHeight;
                // TextAlign: 0=Left, 1=Center, 2=Right
                StringAlignment align = LabelFontSettings.TextAlign == 1 ? StringAlignment.Center
                                      : LabelFontSettings.TextAlign == 2 ? StringAlignment.Far
                                      : StringAlignment.Near;

                // ── Fonts (Arial for clean look) ─────────────────────────
Font fntHeader  = new Font("Arial", hdrSize, FontStyle.Bold);
                Font fntProduct = new Font("Arial", prdSize, FontStyle.Regular);
                Font fntBarNum  = new Font("Arial", priceSize, FontStyle.Bold);
                // The barcode digits use 85% of the product size, kept within 7–11 pt. The small
                // date font uses 40% of the price size, kept within 5–8 pt.
                Font fntFDate   = new Font("Arial", Math.Max(7f, Math.Min(11f, (prdSize * 0.85f))), FontStyle.Regular);
                Font fntSmall   = new Font("Arial", Math.Max(5f, Math.Min(8f, ( priceSize * 0.40f))), FontStyle.Bold);

                Brush brush = new SolidBrush(Color.Black);
                // The canvas is the page bounds less a 4-unit margin. Width is at least 40 and
                // height at least 24.
                float M = 4f;                          // margin
                float left = M;
                float canvasW = Math.Max(40, e.PageBounds.Width - (M * 2));
                float canvasH = Math.Max(M + 20, e.PageBounds.Height - M);

                bool showPriceSticker = LabelFontSettings.ShowPrice;
                // Yerli (Tescilli) ürün logosu: büyük fiyatın solunda
                bool drawYerli = ShouldDrawYerliLogo();
                // Point sizes are turned into page units (hundredths of an inch) as pt × 100 / 72.
                // For example, a 12 pt header gives 12 × 100 / 72 + 2 ≈ 18.7, larger than 12 + 4 =
                // 16, so 18.7.
                float headerH  = Math.Max(hdrSize * 100f / 72f + 2f, hdrSize + 4f);
                // Product height is 1.6 × one line, which leaves room for about two wrapped lines.
                // For example, 10 pt gives (13.9 + 2) × 1.6 ≈ 25.4.
                float productH = Math.Max((prdSize * 100f / 72f + 2f) * 1.6f, prdSize + 10f);
                float priceH   = Math.Max(priceSize * 100f / 72f + 6f, priceSize + 10f);
                float fDateH   = string.IsNullOrWhiteSpace(lastPriceDate) ? 0f : fntSmall.GetHeight(graphics) + 2f;
                // Barkod bölümü kalın yazıdan sonra başlamalı; fiyat/yerli logo/tarih alanı aşağıda
                float priceRowH = (drawYerli || showPriceSticker) ? priceH + 1f : 0f;
                // Space kept at the bottom for the price row, the date line and 6 units of
                // padding, so that the barcode cannot push them off the label.
                float bottomSection = priceRowH + fDateH + 6f;
                float topUsed = 0f;
                if (LabelFontSettings.ShowHeader) topUsed += headerH + 1f;
                if (LabelFontSettings.ShowProduct) topUsed += productH + 2f;
                // Whatever height is left after the top sections and the bottom reserve goes to
                // the barcode. For example, canvasH 196 with a header (19.7) and product (27.4)
                // on, and a 34.8 price row with no date, gives 196 − 4 − 47.1 − 40.8 ≈ 104.
                float roomForBars = Math.Max(24f, canvasH - M - topUsed - bottomSection);
                // The configured bar height is raised to at least 28 and capped at 82% of the
                // room. With a room of 104 and a setting of 50 the result is 50; a setting of 120
                // would give about 85.
                float barcodeH = Math.Min(Math.Max(28f, barH), roomForBars * 0.82f);
                // The barcode section adds the bars, one unit of gap, the height of the digit line
                // and four units of padding. It counts only when barcodes are enabled and a
                // barcode exists.
                float barNumH  = LabelFontSettings.ShowBarcode && !string.IsNullOrEmpty(barcode)
                                 ? barcodeH + 1f + fntFDate.GetHeight(graphics) + 2f + 2f
                                 : 0f;
                // contentH has to add up the same sections, with the same gaps, that are drawn
                // below. Otherwise center and bottom alignment will be off.
                float contentH = (LabelFontSettings.ShowHeader ? headerH + 1f : 0f) +
                                 (LabelFontSettings.ShowProduct ? productH + 2f : 0f) +
                                 barNumH +
                                 priceRowH + fDateH;
                float availableH = Math.Max(0, canvasH - M);
                float startY = M;
                // 1 centers the content in the remaining height, 2 pushes it to the bottom but not
                // above the margin, and any other value keeps it at the top.
                int vAlign = LabelFontSettings.VerticalAlign;
                if (vAlign == 1) // Center
                    startY = M + Math.Max(0f, (availableH - contentH) / 2f);
                else if (vAlign == 2) // Bottom
                    startY = Math.Max(M, canvasH - contentH);

                // ── 1. Header ────────────────────────────────────────────
                if (LabelFontSettings.ShowHeader)
                {
                    RectangleF headerRect = new RectangleF(left, startY, canvasW, headerH);
                    // The header font only shrinks to fit its one-line box; it never grows.
                    Font fHeader = FindFont(graphics, headerText, headerRect.Size, fntHeader);
                    graphics.DrawString(headerText, fHeader, brush, headerRect,
                        new StringFormat { Alignment = align, LineAlignment = StringAlignment.Near });
                    startY += headerRect.Height + 1;
                }

                // ── 2. Product Name (wraps) ──────────────────────────────
                if (LabelFontSettings.ShowProduct)
                {
                    RectangleF productRect = new RectangleF(left, startY, canvasW, productH);
                    // The product name is measured wrapped, so it shrinks only until its wrapped
                    // lines fit. Any remaining overflow ends with an ellipsis.
                    Font fProduct = FindFont(graphics, productNameStr, productRect.Size, fntProduct, wrap: true);
                    graphics.DrawString(productNameStr, fProduct, brush, productRect,
                        new StringFormat { Alignment = align, LineAlignment = StringAlignment.Near, Trimming = StringTrimming.EllipsisCharacter });
                    startY += productRect.Height + 2;
                }

                // ── 3. Barcode ───────────────────────────────────────────
                if (LabelFontSettings.ShowBarcode && !string.IsNullOrEmpty(barcode))
                {
                    LogDebug("Starting Barcode Draw");
                    RectangleF barcodeRect = new RectangleF(left, startY, canvasW, barcodeH);
                    DrawBarcode(graphics, barcode, barcodeRect, e);
                    startY += barcodeH + 1f;
                    LogDebug("Finished Barcode Draw");

                    // The barcode digits are printed under the bars, always centered whatever the
                    // TextAlign setting.
                    RectangleF numRect = new RectangleF(left, startY, canvasW, fntFDate.GetHeight(graphics) + 2f);
                    graphics.DrawString(barcode, fntFDate, brush, numRect,
                        new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near });
                    startY += numRect.Height + 2;
                }

                // ── 4. Satır: Yerli logo (sol) + büyük fiyat (sağ) ─────────
                float yerliW = 0f;
                // The row is reserved when either the logo or the price is shown. startY advances
                // by priceH + 1 even if the logo fails to load.
                if (drawYerli || showPriceSticker)
                {
                    if (drawYerli)
                    {
                        try
                        {
                            using (Bitmap yerliImg = LoadYerliLogoForThermal())
                            {
                                if (yerliImg != null)
                                {
                                    // The logo is at most priceH tall, or 22 if that is larger.
                                    // Its width is capped at 38% of the canvas or 2.6 × that
                                    // height, whichever is smaller, but allowed at least 40. It
                                    // keeps its aspect ratio, with minimums of 18 × 12.
                                    float maxSide = Math.Max(22f, priceH);
                                    float targetW = Math.Max(40f, Math.Min(canvasW * 0.38f, maxSide * 2.6f));
                                    float scale = Math.Min(targetW / yerliImg.Width, maxSide / yerliImg.Height);
                                    if (scale <= 0f || float.IsNaN(scale) || float.IsInfinity(scale))
                                        scale = 0.1f;
                                    float logoWp = Math.Max(18f, yerliImg.Width * scale);
                                    float logoHp = Math.Max(12f, yerliImg.Height * scale);
                                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                                    graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                                    // The logo is centered vertically within the price row.
                                    graphics.DrawImage(yerliImg, left, startY + Math.Max(0, (priceH - logoHp) / 2), logoWp, logoHp);
                                    // Width taken by the logo plus a 4-unit gap. The price box
                                    // starts after it, so the two never overlap.
                                    yerliW = logoWp + 4f;
                                    LogDebug("Yerli logo çizildi NewSticker " + logoWp.ToString("0.0") + "x" + logoHp.ToString("0.0"));
                                }
                                else
                                    LogDebug("Yerli logo: kaynak bitmap null");
                            }
                        }
                        catch (Exception exLogo)
                        {
                            LogDebug("Yerli logo hata: " + exLogo.Message);
                            yerliW = 0f;
                        }
                    }
                    if (showPriceSticker)
                    {
                        // The price box takes the width the logo leaves free.
                        RectangleF priceRect = new RectangleF(left + yerliW, startY, canvasW - yerliW, priceH);
                        Font fPrice = FindFont(graphics, priceText, priceRect.Size, fntBarNum);
                        // Left alignment becomes right alignment for the price, so a left-aligned
                        // label still shows the price at the right edge. Center and right are kept
                        // as they are.
                        StringAlignment priceAlign = align == StringAlignment.Near ? StringAlignment.Far : align;
                        graphics.DrawString(priceText, fPrice, brush, priceRect,
                            new StringFormat { Alignment = priceAlign, LineAlignment = StringAlignment.Center });
                    }
                    startY += priceH + 1;
                }

                // ── 5. Fiyat Güncelleme Tarihi ───────────────────────────
                if (!string.IsNullOrWhiteSpace(lastPriceDate))
                {
                    // The date line is drawn at the current position but moved up if needed, so it
                    // always ends inside canvasH.
                    RectangleF fDateRect = new RectangleF(left, Math.Min(startY, canvasH - fntSmall.GetHeight(graphics) - 2f), canvasW, fntSmall.GetHeight(graphics) + 2f);
                    graphics.DrawString("F.D Tarihi: " + lastPriceDate, fntSmall, brush, fDateRect,
                        new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near });
                }
                LogDebug("Finished NewSticker Successfully");
            }
            catch (Exception ex)
            {
                LogDebug("ERROR in NewSticker: " + ex.Message);
                Logger.Error(":NewSticker:Crash", ex.Message);
                GardatixMessageBox.GardatixMessageBox.Show(null, "Yeni Etiket Yazdırma Hatası: " + ex.Message, "Hata", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, true);
            }
        }

        /// <summary>
        /// Yerli üretim logosunu kaynaklardan ya da images klasöründen yükler ve termal yazıcı için siyah/beyaza çevirir.
        /// </summary>
        private static Bitmap LoadYerliLogoForThermal()
        {
            // Fresh bitmaps are built on every call, and the caller owns and disposes the returned
            // one. The embedded resource is tried first; if it is missing, images/yerliuretim.jpg
            // in the base directory is used; if neither exists the result is null.
            Bitmap img = null;
            bool fromDisk = false;
            try
            {
                try
                {
                    img = global::MelsaFen.Properties.Resources.yerliuretim;
                }
                catch
                {
                    img = null;
                }

                // The disk fallback is marked fromDisk so that the finally block disposes that
                // source bitmap after copying it.
                if (img == null)
                {
                    string logoPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? ".", "images", "yerliuretim.jpg");
                    if (System.IO.File.Exists(logoPath))
                    {
                        img = new Bitmap(logoPath);
                        fromDisk = true;
                    }
                }

                if (img == null)
                    return null;

                int logoW = Math.Max(1, img.Width);
                int logoH = Math.Max(1, img.Height);
                // Wide logos are scaled down to at most 360 pixels wide, keeping the aspect ratio.
                // For example, 720 × 240 becomes 360 × 120; narrower images keep their size.
                int targetW = Math.Min(logoW, 360);
                int targetH = Math.Max(1, (int)Math.Round(logoH * ((double)targetW / logoW)));
                Bitmap scaled = new Bitmap(targetW, targetH, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics gScaled = Graphics.FromImage(scaled))
                {
                    // The white fill turns transparent areas white before the black-and-white step
                    // below.
                    gScaled.Clear(Color.White);
                    gScaled.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    gScaled.DrawImage(img, 0, 0, targetW, targetH);
                }
                for (int y = 0; y < targetH; y++)
                {
                    for (int x = 0; x < targetW; x++)
                    {
                        Color px = scaled.GetPixel(x, y);
                        // Luminance uses weights of 30/59/11 percent. Anything under 200 becomes
                        // black and the rest white. For example, grey (128, 128, 128) gives 128
                        // and turns black, while (220, 220, 220) turns white.
                        int lum = (px.R * 30 + px.G * 59 + px.B * 11) / 100;
                        scaled.SetPixel(x, y, lum < 200 ? Color.Black : Color.White);
                    }
                }
                return scaled;
            }
            finally
            {
                // Only a bitmap loaded from disk is disposed here; the resource bitmap is not.
                if (fromDisk && img != null)
                    try { img.Dispose(); } catch { }
            }
        }

        /// <summary>
        /// Reads the ShowYerliUretim label setting and writes a debug line when it is off.
        /// </summary>
        private bool ShouldDrawYerliLogo()
        {
            bool ok = LabelFontSettings.ShowYerliUretim;
            if (!ok)
                LogDebug("Yerli logo: ayar kapalı (LABEL_YERLI_URETIM)");
            return ok;
        }

        /// <summary>
        /// Fixed-size label layout: the title in a 30-unit box, the product name in a 22-unit box
        /// 45 units lower, and the logo and right-aligned price 90 units below the top. Title and
        /// name fonts shrink to fit through FindFont; the price uses a fixed 20 pt.
        /// </summary>
        private void OldSticker(object sender, PrintPageEventArgs e)
        {
            try
            {
                string text = title ?? "";
                Font font = new Font(StickerFontFamily, 18f, FontStyle.Bold);
                Font font2 = new Font(StickerFontFamily, 18f, FontStyle.Regular);
                Font font4 = new Font(StickerFontFamily, 20f, FontStyle.Bold);
                Brush brush = new SolidBrush(Color.Black);
                Graphics graphics = e.Graphics;
                int offset2 = 0;
                // Applies only when stickerJob is false and the 15-character POS-58 width is in
                // use. In that case the page is rotated 90 degrees and the y origin is shifted to
                // 45 − paper width.
                if (!this.stickerJob && productLength == 15)
                {
                    graphics.RotateTransform(90f);
                    offset2 = -e.PageSettings.PaperSize.Width;
                    offset2 += 45;
                }

                var centerFmt = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                var rightFmt = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Far };

                // If the paper width is under 40, the page bounds width is used instead, with a
                // floor of 40.
                float pageW = e.PageSettings.PaperSize.Width;
                if (pageW < 40) pageW = Math.Max(40, e.PageBounds.Width);

                RectangleF rectangle = new RectangleF(0f, offset2, pageW, 30f);
                Font font3 = FindFont(graphics, text, rectangle.Size, font);
                graphics.DrawString(text, font3, brush, rectangle, centerFmt);

                RectangleF rectangle2 = new RectangleF(0f, offset2 + 45, pageW, 22f);
                Font font5 = FindFont(graphics, productName ?? "", rectangle2.Size, font2);
                graphics.DrawString(productName ?? "", font5, brush, rectangle2, centerFmt);

                // Yerli logo image
                float logoW = 0f;
                float logoH = 0f;
                Bitmap logoImg = null;
                try
                {
                    if (ShouldDrawYerliLogo())
                    {
                        logoImg = LoadYerliLogoForThermal();
                        if (logoImg != null)
                        {
                            float bandH = 32f;
                            // The logo fits a band 32 units tall and at most 40% of the page or 90
                            // units wide, whichever is smaller. It is given minimums of 24 × 14.
                            float scale = Math.Min(Math.Min(pageW * 0.40f, 90f) / logoImg.Width, bandH / logoImg.Height);
                            if (scale <= 0f || float.IsNaN(scale) || float.IsInfinity(scale))
                                scale = 0.1f;
                            logoW = Math.Max(24f, logoImg.Width * scale);
                            logoH = Math.Max(14f, logoImg.Height * scale);

                            RectangleF imgRect = new RectangleF(2f, offset2 + 90f, logoW, logoH);
                            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                            graphics.DrawImage(logoImg, imgRect);
                            LogDebug("Yerli logo çizildi OldSticker " + logoW.ToString("0.0") + "x" + logoH.ToString("0.0"));
                            // Adds a 4-unit gap after the logo so the price box begins to its
                            // right.
                            logoW += 4f;
                        }
                        else
                            LogDebug("Yerli logo: kaynak bitmap null (OldSticker)");
                    }
                }
                catch (Exception exInner)
                {
                    Logger.Error(":OldSticker:Image", exInner.Message);
                    logoW = 0f;
                }
                finally
                {
                    // The logo bitmap is disposed whether or not drawing succeeded.
                    try { logoImg?.Dispose(); } catch { }
                }

                // The price box covers the width the logo leaves free. The price sits at its
                // bottom-right corner.
                RectangleF rectangle4 = new RectangleF(logoW, offset2 + 90f, pageW - logoW, 35f);
                graphics.DrawString(price.ToString("0.00TL"), font4, brush, rectangle4, rightFmt);
            }
            catch (Exception ex)
            {
                Logger.Error(":OldSticker:Crash", ex.Message);
                GardatixMessageBox.GardatixMessageBox.Show(null, "Eski Etiket Yazdırma Hatası: " + ex.Message, "Hata", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, true);
            }
        }

        /// <summary>
        /// Account statement inputs, set by printCariBalance and read back by ProvideCariContent
        /// during Print.
        /// </summary>
        string printAccountName;
        double printAccountBalance;
        string printAccountPhone;
        int printAccountType;
        dynamic printAccountHistory;
        /// <summary>
        /// The fields are stored before the try, so they are set even when printerExist is false
        /// and nothing prints. Otherwise this follows the same flow as print: invalidate font
        /// settings, attach the handler, check the printer, and print synchronously.
        /// </summary>
        public void printCariBalance(string accountName, double balance, string phone, int accountType, dynamic history)
        {
            printAccountName = accountName;
            printAccountBalance = balance;
            printAccountPhone = phone;
            printAccountType = accountType;
            printAccountHistory = history;

            try
            {
                if (!this.printerExist) return;

                PrintFontSettings.Invalidate();
                PrintDocument printDoc = new PrintDocument();
                
                try
                {
                    var controller = GetSilentPrintController();
                    if (controller != null) printDoc.PrintController = controller;
                }
                catch { }

                printDoc.PrintPage += new PrintPageEventHandler(ProvideCariContent);
                printDoc.PrinterSettings.PrinterName = this.printerName;

                if (printDoc.PrinterSettings.IsValid)
                {
                    printDoc.Print();
                }
                else
                {
                    throw new Exception("Seçilen yazıcı sistemde bulunamadı: " + this.printerName);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("POSPrint:printCari_Crash", ex.Message);
                GardatixMessageBox.GardatixMessageBox.Show(null, "Yazdırma hatası: " + ex.Message, "Hata", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, true);
            }
        }

        /// <summary>
        /// Lays out the account statement: store title, date, customer block, one row for each
        /// history entry, and the balance marked as debt or credit. Exceptions are only logged
        /// here; no dialog is shown.
        /// </summary>
        public void ProvideCariContent(object sender, PrintPageEventArgs e)
        {
            try
            {
            int headerSize = PrintFontSettings.HeaderFontSize;
            int bodySize   = PrintFontSettings.BodyFontSize;

            string text = title;          // Store Title
            Font font = new Font("Courier New", headerSize, FontStyle.Bold);
            string text2 = subTitle;      // Store Subtitle
            Font font2 = new Font("Courier New", bodySize, FontStyle.Bold);

            string text3 = "-------------------------------------------------------------------------------------------------------";
            Font fontHeaderBig = new Font("Courier New", bodySize, FontStyle.Bold);
            Font fontLarge = new Font("Courier New", bodySize + 2, FontStyle.Bold);
            Brush brush2 = new SolidBrush(Color.Black);
            Graphics graphics = e.Graphics;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;

            int width = e.PageSettings.PaperSize.Width - 20;
            float printableWidth = Math.Max(30f, width - 8f);

            // The title and subtitle use the same wrapping as the receipt, and null values throw
            // into this method's catch.
            centerText(graphics, width, productLength, text, font, brush2);
            offset += offsetLow;
            centerText(graphics, width, productLength + 6, text2, font2, brush2);
            offset += offsetHigh;
            // Ticket Date 
            graphics.DrawString("Tarih: " + date, new Font("Courier New", 8, FontStyle.Bold), new SolidBrush(Color.Black), startX, startY + offset);
            offset += offsetLow;

            // Main separator
            graphics.DrawString(text3, fontHeaderBig, new SolidBrush(Color.Black), startX, startY + offset);
            
            offset += offsetHigh; offset += 10;
            graphics.DrawString("MÜŞTERİ BİLGİLERİ", new Font("Courier New", 10, FontStyle.Bold | FontStyle.Underline), brush2, startX, startY + offset);
            offset += offsetHigh + 5;
            
            graphics.DrawString("Ünvan   : " + printAccountName, fontLarge, brush2, startX, startY + offset);
            if (!string.IsNullOrEmpty(printAccountPhone)) {
                offset += offsetHigh;
                graphics.DrawString("Telefon : " + printAccountPhone, fontLarge, brush2, startX, startY + offset);
            }
            offset += offsetLow;
            graphics.DrawString(text3, fontHeaderBig, brush2, startX, startY + offset);

            offset += offsetHigh; offset += 10;
            graphics.DrawString("HAREKET DÖKÜMÜ", new Font("Courier New", 10, FontStyle.Bold | FontStyle.Underline), brush2, startX, startY + offset);
            offset += offsetHigh + 5;

            // Draw Table Header formatted: Date(16), Type(15), Amount(Right)
            Font fxDetail = new Font("Courier New", 7, FontStyle.Bold);
            // The table uses a fixed-width Courier font, so padding with spaces is what lines up
            // the columns.
            graphics.DrawString("Tarih".PadRight(16) + "İşlemTürü".PadRight(15) + "Tarih/Tutar", fxDetail, brush2, startX, startY + offset);
            offset += offsetLow;
            graphics.DrawString(text3, fontHeaderBig, brush2, startX, startY + offset);

            // Each history item is read dynamically. It must have a TIMESTAMP, a TYPE and a PRICE
            // that can be cast to DateTime, int and double; an item that cannot be cast aborts the
            // rest of the page through the catch.
            if (printAccountHistory != null)
            {
                foreach (var h in printAccountHistory)
                {
                    DateTime tDate = (DateTime)h.TIMESTAMP;
                    int type = (int)h.TYPE;
                    double amount = (double)h.PRICE;
                    
                    string descStr = "";
                    // For dealer accounts the labels come from the SALE and PAYMENT history types.
                    // For other accounts, TYPE 3 and 4 are labelled directly, and anything else is
                    // "Diger".
                    if (this.printAccountType == (int)MelsaFen.Constants.ACCOUNT_TYPE.DEALER)
                    {
                        if (type == (int)MelsaFen.Constants.ACCOUNT_HISTORY_TYPE.SALE) descStr = "Borc";
                        else if (type == (int)MelsaFen.Constants.ACCOUNT_HISTORY_TYPE.PAYMENT) descStr = "Tahsilat";
                        else descStr = "Diger";
                    }
                    else
                    {
                        if (type == 3) descStr = "Acik Hesap";
                        else if (type == 4) descStr = "Odeme";
                        else descStr = "Diger";
                    }

                    // Truncate description to 14 chars
                    if (descStr.Length > 14) descStr = descStr.Substring(0, 14);

                    string dStr = tDate.ToString("dd.MM.yyyy HH:mm");
                    string tAmt = PrintFontSettings.FormatReceiptMoney(amount);

                    offset += offsetHigh;
                    // Each row is the date padded to 16 characters, the label padded to 14, and
                    // the amount right-aligned in 9.
                    graphics.DrawString(dStr.PadRight(16) + descStr.PadRight(14) + tAmt.PadLeft(9), fxDetail, brush2, startX, startY + offset);
                }
            }
            
            offset += offsetLow;
            graphics.DrawString(text3, fontHeaderBig, brush2, startX, startY + offset);

            offset += offsetHigh; offset += 10;
            graphics.DrawString("GÜNCEL DURUM", new Font("Courier New", 10, FontStyle.Bold | FontStyle.Underline), brush2, startX, startY + offset);
            offset += offsetHigh + 5;

            // Zero or positive balances print as debt ("Borç") and negative ones as credit
            // ("Alacak"), always as the absolute amount. For example, −250 prints as 250 with
            // "(Alacak)".
            string balanceStatus = printAccountBalance >= 0 ? "(Borç)" : "(Alacak)";
            double absBal = Math.Abs(printAccountBalance);

            string printBalStrFull = "Bakiye  : " + PrintFontSettings.FormatReceiptMoney(absBal) + " TL " + balanceStatus;
            // The balance line is fitted to printableWidth and 44 units of height. The offset then
            // moves by the height actually measured plus 2.
            float lineH = 44f;
            using (Font fBal = new Font("Courier New", 11, FontStyle.Bold))
            using (Font balanceLineFont = CreateScaledFontForLine(graphics, printBalStrFull, fBal, printableWidth, lineH))
            {
                StringFormat balFmt = new StringFormat { FormatFlags = StringFormatFlags.NoClip };
                graphics.DrawString(printBalStrFull, balanceLineFont, brush2,
                    new RectangleF(startX, startY + offset, printableWidth, lineH), balFmt);
                offset += (int)Math.Ceiling(graphics.MeasureString(printBalStrFull, balanceLineFont).Height) + 2;
            }

            offset += offsetLow;
            graphics.DrawString(text3, fontHeaderBig, brush2, startX, startY + offset);
            offset += offsetHigh; offset += 20;
            graphics.DrawString("Bilgi ve kontrol fisidir. Mali degeri yoktur.", new Font("Courier New", 8, FontStyle.Italic), brush2, startX, startY + offset);
            }
            catch (Exception ex)
            {
                Logger.Error("CariPrintEx", ex.Message);
            }
        }


        /// <summary>
        /// Returns a SilentPrintController, or a StandardPrintController if constructing it throws.
        /// Each entry point assigns the result only when it is not null.
        /// </summary>
        [System.Security.SecurityCritical]
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public PrintController GetSilentPrintController() {
            try {
                return new SilentPrintController();
            } catch {
                return new StandardPrintController();
            }
        }
    }
}
