/*
 * Shows a fixed dialog that paints a sample receipt with the header, body and footer font sizes
 * and line width given to the constructor, so print settings can be seen before use. The
 * constructor stores these values and uses sample shop text when the title or subtitle is null.
 * Load invalidates the panel, and the panel's Paint handler redraws the whole receipt on every
 * repaint. Escape or the close tile closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MetroFramework.Forms;
using MelsaFen.utils;

namespace MelsaFen.Component.GeneralPages
{
    /// <summary>
    /// Ayarlanan font boyutlari ile ornek bir fisi ekranda gosteren onizleme sayfasi.
    /// </summary>
    public class PrintPreviewPage : MetroForm
    {
        /// <summary>
        /// Point sizes for the three font groups, fixed at construction; the body size also drives
        /// the subtitle, date and closing-notice fonts.
        /// </summary>
        private readonly int headerFontSize;
        private readonly int bodyFontSize;
        private readonly int footerFontSize;
        /// <summary>
        /// Character budget per line: item names are cut to it, and the subtitle wraps at it plus
        /// six.
        /// </summary>
        private readonly int charPerLine;
        private readonly string title;
        private readonly string subTitle;

        public PrintPreviewPage(int headerSize, int bodySize, int footerSize, int charPerLine, string title, string subTitle)
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this, true, true);
            this.headerFontSize = headerSize;
            this.bodyFontSize = bodySize;
            this.footerFontSize = footerSize;
            this.charPerLine = charPerLine;
            // Only null falls back to sample text; an empty subtitle is kept, and then no subtitle
            // line is drawn.
            this.title = title ?? "ÖRNEK MARKET";
            this.subTitle = subTitle ?? "ÖRNEK MAH. DENEME SOK. NO:1 MERKEZ TEL:000 000 00 00";
        }

        private void PrintPreviewPage_Load(object sender, EventArgs e)
        {
            // Invalidating forces a Paint, which does the actual drawing; nothing is cached
            // between paints.
            this.previewPanel.Invalidate();
        }

        private void previewPanel_Paint(object sender, PaintEventArgs e)
        {
            DrawReceiptPreview(e.Graphics, this.previewPanel.Width);
        }

        /// <summary>
        /// Panel uzerine ornek verilerle fis onizlemesi cizer.
        /// </summary>
        private void DrawReceiptPreview(Graphics g, int panelWidth)
        {
            g.Clear(Color.White);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            // Vertical steps are fixed pixel counts that do not grow with the chosen font sizes;
            // charWidth is used as a shorter vertical step, not a horizontal one, and yOffset
            // holds the running vertical position.
            int lineSpacing = 15;
            int charWidth = 10;
            int leftMargin = 5;
            int topMargin = 5;
            int yOffset = 0;

            // Width used for centring: x = (maxTextWidth - textWidth) / 2 + leftMargin, so on the
            // 340 px panel a 130 px title starts at (330 - 130) / 2 + 5 = 105.
            int maxTextWidth = panelWidth - 10;

            Brush brush = Brushes.Black;

            // All fonts are bold Courier New, and all are disposed when this block ends; four of
            // them share bodyFontSize.
            using (Font headerFont = new Font("Courier New", headerFontSize, FontStyle.Bold))
            using (Font subFont = new Font("Courier New", bodyFontSize, FontStyle.Bold))
            using (Font bodyFont = new Font("Courier New", bodyFontSize, FontStyle.Bold))
            using (Font footerFont = new Font("Courier New", footerFontSize, FontStyle.Bold))
            using (Font adFont = new Font("Courier New", bodyFontSize, FontStyle.Bold))
            using (Font dateFont = new Font("Courier New", bodyFontSize, FontStyle.Bold))
            {
                // The separator is always 60 dashes, whatever charPerLine is; anything past the
                // panel edge is not shown.
                string separator = new string('-', 60);

                // Firma adi - Ortali
                SizeF titleSize = g.MeasureString(title, headerFont);
                g.DrawString(title, headerFont, brush, (maxTextWidth - titleSize.Width) / 2 + leftMargin, topMargin + yOffset);
                yOffset += (int)titleSize.Height + 2;

                // Alt bilgi - Ortali
                int wrapLen = charPerLine + 6;
                // Splits the subtitle by characters, not words, into chunks of charPerLine + 6 and
                // centres each chunk. With charPerLine 32 the 52-character sample subtitle becomes
                // 38 + 14 characters, and Math.Min keeps the last Substring within range.
                for (int i = 0; i < subTitle.Length; i += wrapLen)
                {
                    string subToDraw = subTitle.Substring(i, Math.Min(wrapLen, subTitle.Length - i));
                    SizeF subSize = g.MeasureString(subToDraw, subFont);
                    g.DrawString(subToDraw, subFont, brush, (maxTextWidth - subSize.Width) / 2 + leftMargin, topMargin + yOffset);
                    yOffset += (int)subSize.Height;
                }

                yOffset += 5;

                // Tarih ve Odeme Bilgisi
                string dateStr = "Tarih: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
                // The date is taken from the clock at paint time, so it changes with each repaint.
                g.DrawString(dateStr, dateFont, brush, leftMargin, topMargin + yOffset);
                yOffset += lineSpacing;
                g.DrawString("Ödeme Şekli: Nakit", dateFont, brush, leftMargin, topMargin + yOffset);
                yOffset += charWidth;
                g.DrawString(separator, bodyFont, brush, leftMargin, topMargin + yOffset);
                yOffset += lineSpacing;

                // Urun Tablosu - Ornek verilerle
                string[][] sampleItems =
                {
                    new[] { "EKMEK", "1 adet x 15,00 = 15,00" },
                    new[] { "YUMURTA", "1 adet x 7,50 = 7,50" },
                    new[] { "SÜT 1LT", "2 adet x 22,50 = 45,00" },
                    new[] { "PEYNIR", "1 adet x 85,00 = 85,00" },
                };
                // Equals the sum of the sample rows (15 + 7.50 + 45 + 85), but it is kept
                // separately, so changing the rows needs this value changed too.
                const double sampleGrandTotal = 152.50;
                foreach (string[] item in sampleItems)
                {
                    string name = item[0];
                    string qtyPrice = item[1];
                    // Only the name is cut to charPerLine (with a limit of 5, "YUMURTA" becomes
                    // "YUMUR"); the quantity and price text is drawn whole.
                    if (name.Length > charPerLine) name = name.Substring(0, charPerLine);
                    // Each item takes lineSpacing before its name and charWidth before its price
                    // line, 25 px in all.
                    yOffset += lineSpacing;
                    g.DrawString(name, bodyFont, brush, leftMargin, topMargin + yOffset);
                    yOffset += charWidth;
                    g.DrawString(qtyPrice, bodyFont, brush, leftMargin, topMargin + yOffset);
                }

                yOffset += lineSpacing;
                g.DrawString(separator, bodyFont, brush, leftMargin, topMargin + yOffset);
                yOffset += lineSpacing;

                // Toplam
                string total = "İŞLEM TUTARI : " + PrintFontSettings.FormatReceiptMoney(sampleGrandTotal) + " TL";
                g.DrawString(total, footerFont, brush, leftMargin, topMargin + yOffset);
                // The measured footer height moves the next separator down when larger footer
                // fonts are used.
                yOffset += (int)g.MeasureString(total, footerFont).Height + 5;
                g.DrawString(separator, bodyFont, brush, leftMargin, topMargin + yOffset);
                yOffset += lineSpacing;

                string ad = "***MALİ DEĞERİ YOKTUR***";
                g.DrawString(ad, adFont, brush, leftMargin, topMargin + yOffset);
            }
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void PrintPreviewPage_KeyDown(object sender, KeyEventArgs e)
        {
            // This works even while a child control has focus, because KeyPreview is set in
            // InitializeComponent.
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components = null;
        private Panel previewPanel;
        private MetroFramework.Controls.MetroTile closeButton;
        private MetroFramework.Controls.MetroLabel infoLabel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a 340x450 preview panel with the info label above it and the close tile below it,
        /// and wires the Paint, Load and KeyDown handlers; the form can't be resized or moved and
        /// stays on top.
        /// </summary>
        private void InitializeComponent()
        {
            this.previewPanel = new Panel();
            this.closeButton = new MetroFramework.Controls.MetroTile();
            this.infoLabel = new MetroFramework.Controls.MetroLabel();
            this.SuspendLayout();

            this.previewPanel.BackColor = Color.White;
            this.previewPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.previewPanel.Location = new Point(23, 80);
            this.previewPanel.Name = "previewPanel";
            this.previewPanel.Size = new Size(340, 450);
            this.previewPanel.TabIndex = 0;
            this.previewPanel.Paint += new PaintEventHandler(this.previewPanel_Paint);

            this.closeButton.ActiveControl = null;
            this.closeButton.Location = new Point(23, 540);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(340, 40);
            this.closeButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.closeButton.TabIndex = 1;
            this.closeButton.Text = "Kapat";
            this.closeButton.TextAlign = ContentAlignment.MiddleCenter;
            this.closeButton.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.closeButton.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.closeButton.UseSelectable = true;
            this.closeButton.Click += new EventHandler(this.closeButton_Click);

            this.infoLabel.FontSize = MetroFramework.MetroLabelSize.Small;
            this.infoLabel.Location = new Point(23, 60);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Size = new Size(340, 18);
            this.infoLabel.TabIndex = 2;
            this.infoLabel.Text = "Fiş önizlemesi (örnek verilerle)";
            this.infoLabel.TextAlign = ContentAlignment.MiddleCenter;

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(386, 590);
            this.Controls.Add(this.infoLabel);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.previewPanel);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Movable = false;
            this.Name = "PrintPreviewPage";
            this.Resizable = false;
            this.ShowInTaskbar = false;
            this.Text = "Fiş Önizleme";
            this.TopMost = true;
            this.Load += new EventHandler(this.PrintPreviewPage_Load);
            this.KeyDown += new KeyEventHandler(this.PrintPreviewPage_KeyDown);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
