/*
 * Builds the sales basket view for the selected cart page, sets up the sales form when it loads,
 * and collects extra options before a token-based wireless send. BuildSalesGridItemsFromCart turns
 * cart lines into display rows with a chosen price tier and remaining stock, and
 * SyncHiddenSalesGridFromItems copies those rows into the hidden salesGrid. SyncWpfSelectionToGrid
 * then mirrors the WPF overlay's selection onto that grid by barcode. SalesPage_Load reads feature
 * flags and settings through dbo, builds the quick-sales tabs and sizes the left panel to the
 * working area. The form-level state cart, selectedPage, otherPrice and _wpfView is shared by
 * these methods. The quick-sales panel height is kept in a text file beside the executable.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.Component.SalesPages;
using MelsaFen.Data.utils;

namespace MelsaFen
{
    public partial class SalesPage : MetroFramework.Forms.MetroForm
    {
        /// <summary>
        /// Returns one row per cart line of the selected page, newest line first. Returns an empty
        /// list when selectedPage is outside cart. Stock comes from the database, or from the cart
        /// lines themselves in remote mode or when the query throws.
        /// </summary>
        private List<SalesGridItem> BuildSalesGridItemsFromCart()
        {
            List<SalesGridItem> basketItems = new List<SalesGridItem>();
            if (selectedPage < 0 || selectedPage >= cart.Count)
                return basketItems;

            // The two unit records are fetched once per form and reused on later rebuilds. If both
            // come back null, no line is treated as weighed.
            if (!_unitCacheLoaded)
            {
                _cachedKG = dbo.GetKG();
                _cachedBarcodeScales = dbo.GetBarcodeScales();
                _unitCacheLoaded = true;
            }
            UNITDIMENSION kgUnit = _cachedKG;
            UNITDIMENSION scaleUnit = _cachedBarcodeScales;
            List<BARCODEDIMENSION> cartList = cart[selectedPage].cartList;

            // Distinct barcodes keep the query's IN list short when the same product is scanned
            // several times.
            List<string> allCartBarcodes = cartList.Select(x => x.BARCODE).Distinct().ToList();
            // Lookups ignore case. On duplicate barcodes the first record added wins, because
            // every fill loop below checks ContainsKey first.
            Dictionary<string, BARCODEDIMENSION> stockByBarcode = new Dictionary<string, BARCODEDIMENSION>(StringComparer.OrdinalIgnoreCase);

            if (allCartBarcodes.Count > 0)
            {
                // In remote mode no local query is made. The first cart line for each barcode
                // stands in as the stock record.
                if (MelsaFen.DataAccess.DataServiceFactory.UseRemote)
                {
                    foreach (BARCODEDIMENSION item in cartList)
                    {
                        if (!stockByBarcode.ContainsKey(item.BARCODE))
                            stockByBarcode[item.BARCODE] = item;
                    }
                }
                else
                {
                    try
                    {
                        using (StockDatabaseEntities db = new StockDatabaseEntities())
                        {
                            // This is a read-only, untracked query that skips deleted records.
                            // Barcodes with no row in the database are left out of the dictionary
                            // and fall back to the cart line below.
                            List<BARCODEDIMENSION> dbItems = db.BARCODEDIMENSION.AsNoTracking()
                                .Where(x => allCartBarcodes.Contains(x.BARCODE) && x.DELETED == false)
                                .ToList();
                            foreach (BARCODEDIMENSION item in dbItems)
                            {
                                if (!stockByBarcode.ContainsKey(item.BARCODE))
                                    stockByBarcode[item.BARCODE] = item;
                            }
                        }
                    }
                    catch
                    {
                        // Any database failure is swallowed, and the cart lines are used as the
                        // stock source so the basket still renders.
                        foreach (BARCODEDIMENSION item in cartList)
                        {
                            if (!stockByBarcode.ContainsKey(item.BARCODE))
                                stockByBarcode[item.BARCODE] = item;
                        }
                    }
                }
            }

            // The index counts up while the loop walks backwards, so the last-added line gets
            // Index 1. For example, cart [A, B, C] gives rows C=1, B=2, A=3.
            int index = 0;
            for (int i = cartList.Count - 1; i >= 0; i--)
            {
                BARCODEDIMENSION line = cartList[i];
                BARCODEDIMENSION stockItem = stockByBarcode.ContainsKey(line.BARCODE) ? stockByBarcode[line.BARCODE] : line;

                // otherPrice selects a price tier, and 0 or an empty tier keeps SALESPRICE. For
                // example, with otherPrice 2 and SALESPRICE3 = 12.5 the price is 12.5. If
                // SALESPRICE3 is null, SALESPRICE is used instead.
                double price = line.SALESPRICE;
                if (otherPrice == 1 && line.SALESPRICE2.HasValue)
                    price = line.SALESPRICE2.Value;
                else if (otherPrice == 2 && line.SALESPRICE3.HasValue)
                    price = line.SALESPRICE3.Value;
                else if (otherPrice == 3 && line.SALESPRICE4.HasValue)
                    price = line.SALESPRICE4.Value;
                else if (otherPrice == 4 && line.SALESPRICE5.HasValue)
                    price = line.SALESPRICE5.Value;

                // A line counts as weighed if its unit matches either the KG unit or the
                // barcode-scale unit. Weighed lines show three decimals and a KG suffix.
                bool isWeighed = (kgUnit != null && line.UNITID == kgUnit.UNITID)
                    || (scaleUnit != null && line.UNITID == scaleUnit.UNITID);

                string stockText;
                // For these three fixed barcodes the stock column is always "0", and no stock
                // arithmetic is done.
                if (line.BARCODE == "%İ" || line.BARCODE == "-İ" || line.BARCODE == "%M")
                {
                    stockText = "0";
                }
                else
                {
                    // Remaining stock is the stock record's quantity minus this line's quantity.
                    // For example, 10 in stock minus a weighed 2.5 gives "7.500 KG", and for a
                    // counted item 10 − 3 gives "7".
                    double remaining = stockItem.QUANTITY - line.QUANTITY;
                    stockText = isWeighed ? remaining.ToString("0.000 KG") : remaining.ToString("0");
                }

                // Every value is stored as pre-formatted text. The total is quantity × chosen
                // price, so 3 × 12.5 is shown as "37.50".
                basketItems.Add(new SalesGridItem
                {
                    Index = ++index,
                    Name = line.NAME ?? "",
                    Quantity = isWeighed ? line.QUANTITY.ToString("0.000 KG") : line.QUANTITY.ToString("0.00"),
                    SalesPrice = price.ToString("0.00"),
                    Kdv = "% " + line.KDV.ToString("0"),
                    StockQuantity = stockText,
                    TotalPrice = (line.QUANTITY * price).ToString("0.00"),
                    Barcode = line.BARCODE ?? ""
                });
            }
            return basketItems;
        }
        /// <summary>
        /// Rebuilds the hidden grid so it matches the given rows. A null or empty list leaves the
        /// grid with no rows.
        /// </summary>
        private void SyncHiddenSalesGridFromItems(List<SalesGridItem> items)
        {
            DataGridView grid = salesGrid;
            grid.SuspendLayout();

            // The early return on empty input sits inside try, so finally still calls
            // ResumeLayout. Without that, the grid would stay suspended.
            try
            {
                grid.Rows.Clear();
                if (items == null || items.Count == 0)
                    return;

                foreach (SalesGridItem item in items)
                {
                    int rowIndex = grid.Rows.Add();
                    DataGridViewRow row = grid.Rows[rowIndex];

                    // The cell names must match the grid's column names exactly, or the indexer
                    // throws. SyncWpfSelectionToGrid later reads the BARCODE column back.
                    row.Cells["INDEX"].Value = item.Index;
                    row.Cells["NAME"].Value = item.Name;
                    row.Cells["QUANTITY"].Value = item.Quantity;
                    row.Cells["SALESPRICE"].Value = item.SalesPrice;
                    row.Cells["KDV"].Value = item.Kdv;
                    row.Cells["STOCKQUANTITY"].Value = item.StockQuantity;
                    row.Cells["TOTALPRICE"].Value = item.TotalPrice;
                    row.Cells["BARCODE"].Value = item.Barcode;
                }

                // A newly added row may come selected, so the first row is deselected to start the
                // grid with no active selection.
                if (grid.Rows.Count > 0)
                    grid.Rows[0].Selected = false;
            }
            finally
            {
                grid.ResumeLayout();
            }
        }

        /// <summary>
        /// Copies the selection from the WPF view to the hidden grid by barcode. It does nothing
        /// when there is no view or no selected barcode.
        /// </summary>
        private void SyncWpfSelectionToGrid()
        {
            if (_wpfView == null) return;
            string barcode = _wpfView.GetSelectedBarcode();
            if (barcode == null) return;

            // Hidden grid'deki seçimi güncelle
            foreach (DataGridViewRow row in salesGrid.Rows)
            {
                // Only the first row with a matching barcode is selected. If no row matches, the
                // grid's previous selection is left unchanged.
                if (row.Cells["BARCODE"].Value?.ToString() == barcode)
                {
                    salesGrid.ClearSelection();
                    row.Selected = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Draws a light grey one-pixel border around the sending panel.
        /// </summary>
        private void FlowLayoutPanel3_Paint(object sender, PaintEventArgs e)
        {
            Panel panel = (Panel)sender;
            using (Pen pen = new Pen(Color.FromArgb(200, 200, 200), 1.0f))
            {
                // Width − 1 and Height − 1 keep the right and bottom edges inside the client area.
                // With full width and height those edges would be clipped.
                e.Graphics.DrawRectangle(pen, 0, 0, panel.Width - 1, panel.Height - 1);
            }
        }
        /// <summary>
        /// Runs the form's startup. The order matters because later steps size controls from flags
        /// and visibility set earlier.
        /// </summary>
        private void SalesPage_Load(object sender, EventArgs e)
        {
            ApplyWorkingAreaBoundsForBorderless();
            // Index 0 is a placeholder entry, so the actual serial ports start at index 1.
            this.cmbTeraziPortu.Items.Add("Port Seçiniz");
            this.cmbTeraziPortu.Items.AddRange(SerialPort.GetPortNames());
            string salesScalePort = dbo.GetSalesScaleComPort();
            if (!string.IsNullOrWhiteSpace(salesScalePort))
            {
                // The saved port is matched after trimming. If it is no longer present among the
                // current ports, the placeholder at index 0 is selected.
                int idx = this.cmbTeraziPortu.Items.IndexOf(salesScalePort.Trim());
                this.cmbTeraziPortu.SelectedIndex = idx >= 0 ? idx : 0;
            }
            else this.cmbTeraziPortu.SelectedIndex = 0;

            // The footer panels are only stretched here when more than 400 pixels remain below
            // panel1. ScaleLeftPanel later enforces that 400-pixel minimum.
            int salesFooterAvailableHeight = this.ClientSize.Height - panel1.Location.Y;
            if (salesFooterAvailableHeight > 400)
            {
                panel1.Height = salesFooterAvailableHeight;
                flowLayoutPanel1.Height = salesFooterAvailableHeight - 10;
            }
            flowLayoutPanel1.AutoScroll = false;

            notificationPcitureBox.Visible = false;

            this.quickSalesTabs.Name = "quickSalesTab";
            // The tab strip takes the panel width minus 120, but is never narrower than 300.
            this.quickSalesTabs.Size = new System.Drawing.Size(Math.Max(300, flowLayoutPanel3.ClientSize.Width - 120), 39);
            quickSalesTabs.TabPages.Add("Hızlı Satış 1");
            quickSalesTabs.TabPages.Add("Hızlı Satış 2");
            quickSalesTabs.TabPages.Add("Hızlı Satış 3");
            quickSalesTabs.TabPages.Add("Hızlı Satış 4");
            quickSalesTabs.TabPages.Add("Hızlı Satış 5");
            // Screens wider than 1024 get ten quick-sales tabs, and others get five.
            // LoadQuickSalesTabNames renames only the tabs that exist.
            if (screenWidth > 1024)
            {
                quickSalesTabs.TabPages.Add("Hızlı Satış 6");
                quickSalesTabs.TabPages.Add("Hızlı Satış 7");
                quickSalesTabs.TabPages.Add("Hızlı Satış 8");
                quickSalesTabs.TabPages.Add("Hızlı Satış 9");
                quickSalesTabs.TabPages.Add("Hızlı Satış 10");
            }
            this.quickSalesTabs.SelectedIndexChanged += new System.EventHandler(this.QuickSalesTabs_SelectedIndexChanged);

            MelsaFen.utils.TranslateHelper.Translate(this.Controls);
            MelsaFen.utils.TranslateHelper.Translate(this.flowLayoutPanel1.Controls);
            MelsaFen.utils.TranslateHelper.Translate(this.metroPanel4.Controls);
            MelsaFen.utils.TranslateHelper.Translate(this.metroPanel3.Controls);
            MelsaFen.utils.TranslateHelper.Translate(this.paymentGroup.Controls);
            MelsaFen.utils.TranslateHelper.Translate(this.metroTabControl1.Controls);
            MelsaFen.utils.TranslateHelper.Translate(this.quickSalesTabs.Controls);
            // The remainder button shows a currency symbol as text and drops its image, with the
            // symbol chosen by the selected language.
            if (MelsaFen.utils.TranslateHelper.choosenLanguage == "EN")
            {
                this.remainderPageButton.Text = "€";
                this.remainderPageButton.Image = null;
            }
            else
            {
                this.remainderPageButton.Text = "₺";
                this.remainderPageButton.Image = null;
            }


            // If the status read fails, the quick-sales boxes are still created, since the flag
            // defaults to true. Errors from logging itself are swallowed.
            try { quicksalesstatuschange = dbo.QuickSalesStatus(); }
            catch (Exception ex) { try { MelsaFen.Business.Logger.Error("SalesPage_Load.QuickSalesStatus", ex.Message); } catch { } quicksalesstatuschange = true; }
            // createBox is used when quick sales are on, and ScaleRightPanel when they are off.
            if (quicksalesstatuschange) createBox();
            else ScaleRightPanel();

            // If the read fails, the price combo stays visible because the default is true.
            bool hasMultiSalesPrice = true;
            try { hasMultiSalesPrice = dbo.MultiSalesPriceStatus(); }
            catch (Exception ex) { try { MelsaFen.Business.Logger.Error("SalesPage_Load.MultiSalesPrice", ex.Message); } catch { } }
            // Child order in the flow panel sets the on-screen order. With no combo, the
            // change-amount button follows the amount box directly. Otherwise it comes after the
            // combo.
            if (!hasMultiSalesPrice)
            {
                salesPriceComboBox.Visible = false;
                flowLayoutPanel1.Controls.SetChildIndex(this.changeAmountButton, flowLayoutPanel1.Controls.IndexOf(this.amountTextBox) + 1);
            }
            else
            {
                int _mi = flowLayoutPanel1.Controls.IndexOf(this.amountTextBox);
                flowLayoutPanel1.Controls.SetChildIndex(this.salesPriceComboBox, _mi + 1);
                flowLayoutPanel1.Controls.SetChildIndex(this.changeAmountButton, _mi + 2);
            }

            // The Octopus flag defaults to false on error, and only shows pictureBox3 when it is
            // true.
            try { isOctopusSystem = dbo.OctopusSystemStatus(); }
            catch (Exception ex) { try { MelsaFen.Business.Logger.Error("SalesPage_Load.Octopus", ex.Message); } catch { } isOctopusSystem = false; }
            if (isOctopusSystem) this.pictureBox3.Visible = true;

            // Sekmelerin kendi içine sağ tık menüsü ekle
            InitializeQuickSalesTabContextMenu();

            // The tabs must already be added above, since the saved names are applied by tab
            // index.
            try { LoadQuickSalesTabNames(); }
            catch (Exception ex) { try { MelsaFen.Business.Logger.Error("SalesPage_Load.QuickSalesTabs", ex.Message); } catch { } }

            this.remainderLabel.Text = "";
            // otherPrice is used both as the combo index and as the price tier in
            // BuildSalesGridItemsFromCart. It falls back to tier 0 on error.
            try { otherPrice = dbo.GetSalesPriceType(); }
            catch { otherPrice = 0; }
            salesPriceComboBox.SelectedIndex = otherPrice;

            try { printControl = dbo.GetPrintControl(); }
            catch { printControl = 0; }
            // The print button is shown only when the print-control setting is exactly 3.
            if (printControl == 3)
                printButton.Visible = true;

            cashRadio.Checked = true;
            // ScaleLeftPanel sizes controls from the Visible flags of the price combo, print
            // button and see-price button, so it is called after those are set above.
            ScaleLeftPanel();
            keyboardButton.BringToFront();
            // The WPF overlay is created before its token/USB status indicator is started.
            // Failures of the indicator are only logged.
            InitializeWpfOverlay();
            try
            {
                if (_wpfView != null)
                    _wpfView.InitTokenUsbStatusIndicator();
            }
            catch (Exception ex)
            {
                try { MelsaFen.Business.Logger.Error("SalesPage_Load.TokenUsbStatus", ex.Message); } catch { }
            }

            try
            {
                this.ShowInTaskbar = true;

                string iconPath = MelsaFen.utils.AppIconFile.TryFindIconFile();
                // The icon is loaded only when a path is found and the file exists. Any error in
                // this block leaves the default icon and title.
                if (!string.IsNullOrEmpty(iconPath) && File.Exists(iconPath))
                    this.Icon = new Icon(iconPath);

                // A title is set only when the designer left the form text empty.
                if (string.IsNullOrWhiteSpace(this.Text))
                {
                    const string brand = "TrendPOS";
                    this.Text = (string.IsNullOrWhiteSpace(brand) ? "TrendPOS" : brand) + " — Satış";
                }
            }
            catch { }

            try
            {
                // The customer display service is started if it is enabled, and any error is
                // ignored before the first publish.
                MelsaFen.CustomerDisplay.CustomerDisplayService.Instance.EnsureRunningIfEnabled();
            }
            catch { }

            this.PublishCustomerDisplay();
        }

        /// <summary>
        /// Fits the form to the working area of its current screen, which excludes the taskbar. It
        /// needs a created handle, and skips a minimized window.
        /// </summary>
        internal void ApplyWorkingAreaBoundsForBorderless()
        {
            try
            {
                if (!IsHandleCreated || WindowState == FormWindowState.Minimized)
                    return;

                Rectangle wa = Screen.FromHandle(Handle).WorkingArea;
                SuspendLayout();
                // The window state is set to Normal before Bounds, because explicit bounds would
                // not take effect on a maximized window.
                WindowState = FormWindowState.Normal;
                StartPosition = FormStartPosition.Manual;
                Bounds = wa;
                ResumeLayout(true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lays out the left sales panel from its width and the free client height. It sizes
        /// labels, inputs and action tiles so they fit without scrolling.
        /// </summary>
        private void ScaleLeftPanel()
        {
            int panelWidth = panel1.Width;
            int salesFooterAvailableHeight = this.ClientSize.Height - panel1.Location.Y;
            // The available height is clamped to at least 400 pixels, even if this overflows a
            // small client area.
            if (salesFooterAvailableHeight < 400) salesFooterAvailableHeight = 400;
            panel1.Height = salesFooterAvailableHeight;

            flowLayoutPanel1.Padding = new Padding(0);
            flowLayoutPanel1.Size = new System.Drawing.Size(panelWidth, salesFooterAvailableHeight - 5);
            flowLayoutPanel1.AutoScroll = false;

            int m = 2;
            Padding mPad = new Padding(m);

            // For example, with panelWidth 300: fullWidth = 300 − 4 − 2 = 294, halfWidth = 298 / 2
            // − 4 − 1 = 144, and textBoxW = 294 − 56 − 4 = 234.
            int gap = m * 2;
            int fullWidth = panelWidth - gap - 2;
            int halfWidth = (panelWidth - 2) / 2 - gap - 1;
            int scanBtnW = 56;
            int textBoxW = fullWidth - scanBtnW - m * 2;
            int topH = 65;
            totalAmountlabel1.Size = new System.Drawing.Size(fullWidth - 52, topH);
            totalAmountlabel1.Margin = new Padding(m, m, 0, 8);
            totalAmountlabel1.BackColor = Color.Transparent;
            totalAmountlabel1.ForeColor = Color.FromArgb(0, 120, 215);
            remainderPageButton.Size = new System.Drawing.Size(47, topH);
            remainderPageButton.Margin = new Padding(0, m, m, 8);
            remainderPageButton.BackColor = Color.Transparent;
            remainderPageButton.ForeColor = Color.FromArgb(0, 120, 215);
            // Panels 270 pixels or wider use 30pt for the total and currency button, and narrower
            // ones use 24pt.
            float topFontSize = panelWidth >= 270 ? 30f : 24f;
            totalAmountlabel1.Font = new Font("Segoe UI", topFontSize, FontStyle.Bold);
            remainderPageButton.Font = new Font("Segoe UI Semibold", topFontSize, FontStyle.Bold);
            barcodeTextBox.Size = new System.Drawing.Size(textBoxW, 35);
            barcodeTextBox.Margin = mPad;
            filterProductByNameButton.Size = new System.Drawing.Size(scanBtnW, 35);
            filterProductByNameButton.Margin = mPad;
            // With the price combo shown, the amount box takes the full row and the combo shares
            // the next row with the change button. Otherwise the amount box and button share one
            // row.
            if (salesPriceComboBox.Visible)
            {
                amountTextBox.Size = new System.Drawing.Size(fullWidth, 35);
                amountTextBox.Margin = mPad;
                salesPriceComboBox.Size = new System.Drawing.Size(textBoxW, 30);
                salesPriceComboBox.Margin = mPad;
                changeAmountButton.Size = new System.Drawing.Size(scanBtnW, 30);
                changeAmountButton.Margin = mPad;
            }
            else
            {
                amountTextBox.Size = new System.Drawing.Size(textBoxW, 35);
                amountTextBox.Margin = mPad;
                changeAmountButton.Size = new System.Drawing.Size(scanBtnW, 35);
                changeAmountButton.Margin = mPad;
            }

            // The fixed height used by non-tile rows is 69 + 65 + 35 + 35 + 48 + 75 = 327. Another
            // 34 is added when the combo row is present.
            int reservedH = 69 + topH + 35 + 35 + 48 + 75;
            if (salesPriceComboBox.Visible) reservedH += 34;

            // Each tile row holds two half-width tiles. A hidden print or see-price button removes
            // one row from the five.
            int rows = 5;
            if (!printButton.Visible) rows--;
            if (!seePriceButton.Visible) rows--;
            int maxRowH = 65;
            int minRowH = 40;
            // For example, height 700 with the combo shown and 5 rows gives 700 − 361 − 20 − 10 =
            // 309. That is 309 / 5 = 61 per row, which is inside the 40–65 clamp, so the Medium
            // text size is used.
            int availableRowH = salesFooterAvailableHeight - reservedH - rows * (m * 2) - 10;
            int buttonRowH = availableRowH / rows;
            if (buttonRowH < minRowH) buttonRowH = minRowH;
            if (buttonRowH > maxRowH) buttonRowH = maxRowH;

            MetroFramework.MetroTileTextSize actionTextSize = buttonRowH < 50
                ? MetroFramework.MetroTileTextSize.Small
                : MetroFramework.MetroTileTextSize.Medium;

            clearCartButton.Size = new System.Drawing.Size(halfWidth, buttonRowH);
            clearCartButton.Margin = new Padding(m, 8, m, m);
            removeProductButton.Size = new System.Drawing.Size(halfWidth, buttonRowH);
            removeProductButton.Margin = new Padding(m, 8, m, m);

            paymentGroup.Size = new System.Drawing.Size(fullWidth, 48);
            paymentGroup.Margin = mPad;
            paymentGroup.BackColor = Color.Transparent;

            submitButton.Size = new System.Drawing.Size(halfWidth, buttonRowH);
            submitButton.Margin = mPad;
            submitButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            submitButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            submitButton.TileTextFontSize = actionTextSize;

            paketServisButton.Size = new System.Drawing.Size(halfWidth, buttonRowH);
            paketServisButton.Margin = mPad;
            paketServisButton.TileTextFontSize = actionTextSize;

            printButton.Size = new System.Drawing.Size(halfWidth, buttonRowH);
            printButton.Margin = mPad;
            printButton.TileTextFontSize = actionTextSize;
            try
            {
                // The printer icon is rescaled to 24 pixels on short rows and 32 pixels otherwise.
                // A missing resource or any failure leaves the old image.
                Bitmap baseImg = Properties.Resources.printer;
                if (baseImg != null)
                {
                    int iconSize = buttonRowH < 50 ? 24 : 32;
                    printButton.TileImage = new Bitmap(baseImg, new System.Drawing.Size(iconSize, iconSize));
                }
            }
            catch { }
            productReturnButton.Size = new System.Drawing.Size(halfWidth, buttonRowH);
            productReturnButton.Margin = mPad;
            productReturnButton.TileTextFontSize = actionTextSize;

            discountTile.Size = new System.Drawing.Size(halfWidth, buttonRowH);
            discountTile.Margin = mPad;
            discountTile.TileTextFontSize = actionTextSize;

            if (seePriceButton.Visible)
            {
                seePriceButton.Size = new System.Drawing.Size(halfWidth, buttonRowH);
                seePriceButton.Margin = mPad;
                seePriceButton.TileTextFontSize = actionTextSize;
            }

            addCashButton.Size = new System.Drawing.Size(halfWidth, buttonRowH);
            addCashButton.Margin = mPad;
            addCashButton.TileTextFontSize = actionTextSize;

            metroPanel3.Size = new System.Drawing.Size(fullWidth, 75);

            metroPanel3.Margin = mPad;
            metroPanel3.BackColor = Color.Transparent;
            foreach (Control c in metroPanel3.Controls)
            {
                if (c is MetroFramework.Controls.MetroLabel)
                    c.BackColor = Color.Transparent;
            }

            cmbTeraziPortu.Size = new System.Drawing.Size(halfWidth, 35);
            cmbTeraziPortu.Margin = mPad;
            txtAgirlik.Size = new System.Drawing.Size(halfWidth, 35);
            txtAgirlik.Margin = mPad;
        }

        /// <summary>
        /// When the quick-sales panel is visible, it gets the saved height or a default and shows
        /// the splitter. Otherwise the splitter is hidden.
        /// </summary>
        private void ScaleRightPanel()
        {
            if (flowLayoutPanel2.Visible)
            {
                // A result of 0 means no valid saved height. The default is then 45 + 63 × 2 + 10
                // = 181 on screens below the height limit, or 45 + 80 × 2 + 10 = 215 otherwise.
                int savedH = LoadQuickSalesHeight();
                if (savedH > 0)
                    flowLayoutPanel2.Height = savedH;
                else
                    flowLayoutPanel2.Height = 45 + (screenHeight < screenHeightLimit ? 63 : 80) * 2 + 10;
                quickSalesSplitter.Visible = true;
            }
            else
            {
                quickSalesSplitter.Visible = false;
            }
        }

        /// <summary>
        /// The rename menu is attached to the tab control as a whole. RenameTabMenuItem_Click
        /// handles the click.
        /// </summary>
        private void InitializeQuickSalesTabContextMenu()
        {
            ContextMenuStrip mnu = new ContextMenuStrip();
            ToolStripMenuItem renameItem = new ToolStripMenuItem("Tabı şeniden Adlandır");
            renameItem.Click += RenameTabMenuItem_Click;
            mnu.Items.Add(renameItem);
            quickSalesTabs.ContextMenuStrip = mnu;
        }

        /// <summary>splitter kaydirildiginda yuksekligi kaydet</summary>
        private void QuickSalesSplitter_SplitterMoved(object sender, SplitterEventArgs e)
        {
            // Heights up to 50 are not saved. Saved heights of 51–89 are later rejected by
            // LoadQuickSalesHeight, which then falls back to the default.
            if (flowLayoutPanel2.Visible && flowLayoutPanel2.Height > 50)
                SaveQuickSalesHeight(flowLayoutPanel2.Height);
        }

        /// <summary>yukseklik dosyasi yolu</summary>
        private string GetQuickSalesHeightFilePath()
        {
            // The file lives in the application's base directory, so every user of the
            // installation shares it.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "quicksales_height.txt");
        }

        /// <summary>yukseklik kaydet</summary>
        private void SaveQuickSalesHeight(int height)
        {
            // Write failures are ignored, so the height simply isn't kept.
            try { File.WriteAllText(GetQuickSalesHeightFilePath(), height.ToString()); }
            catch { }
        }

        /// <summary>yukseklik oku</summary>
        private int LoadQuickSalesHeight()
        {
            // Returns a height only if the file exists and holds an integer from 90 to 800. A
            // missing file, bad text, an out-of-range value or a read error all return 0.
            try
            {
                string path = GetQuickSalesHeightFilePath();
                if (File.Exists(path))
                {
                    string val = File.ReadAllText(path).Trim();
                    int h;
                    if (int.TryParse(val, out h) && h >= 90 && h <= 800)
                        return h;
                }
            }
            catch { }
            return 0;
        }

        private void LoadQuickSalesTabNames()
        {
            // Saved names are keyed by tab index. Indexes beyond the current tab count are
            // ignored, and blank names keep the default text.
            Dictionary<int, string> savedNames = dbo.LoadQuickSalesTabNames();
            for (int i = 0; i < quickSalesTabs.TabPages.Count; i++)
            {
                if (savedNames.ContainsKey(i) && !string.IsNullOrWhiteSpace(savedNames[i]))
                    quickSalesTabs.TabPages[i].Text = savedNames[i].Trim();
            }
        }

        /// <summary>
        /// Shows a modal prompt and returns the typed text on Kaydet, or null on İptal or when the
        /// window is closed. Enter and Escape map to the two buttons.
        /// </summary>
        private string ShowInputDialog(string promptText, string defaultText = "")
        {
            MetroFramework.Forms.MetroForm inputForm = new MetroFramework.Forms.MetroForm
            {
                Text = promptText,
                Size = new System.Drawing.Size(400, 150),
                Resizable = false,
                StartPosition = FormStartPosition.CenterScreen,
                Movable = false,
                MaximizeBox = false,
                MinimizeBox = false
            };

            MetroFramework.Controls.MetroTextBox textBox = new MetroFramework.Controls.MetroTextBox
            {
                Location = new System.Drawing.Point(23, 63),
                Width = 350,
                Text = defaultText
            };
            inputForm.Controls.Add(textBox);

            MetroFramework.Controls.MetroTile okButton = new MetroFramework.Controls.MetroTile
            {
                Text = "Kaydet",
                Location = new System.Drawing.Point(298, 100),
                Style = MetroFramework.MetroColorStyle.Green,
                DialogResult = DialogResult.OK,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                TileTextFontSize = MetroFramework.MetroTileTextSize.Tall,
                TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold,
                Size = new System.Drawing.Size(90, 45)
            };
            inputForm.Controls.Add(okButton);

            MetroFramework.Controls.MetroTile cancelButton = new MetroFramework.Controls.MetroTile
            {
                Text = "İptal",
                Location = new System.Drawing.Point(190, 100),
                Style = MetroFramework.MetroColorStyle.Red,
                DialogResult = DialogResult.Cancel,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                TileTextFontSize = MetroFramework.MetroTileTextSize.Tall,
                TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold,
                Size = new System.Drawing.Size(90, 45)
            };
            inputForm.Controls.Add(cancelButton);

            inputForm.AcceptButton = okButton;
            inputForm.CancelButton = cancelButton;

            if (inputForm.ShowDialog() == DialogResult.OK)
            {
                return textBox.Text;
            }
            return null;
        }

        /// <summary>
        /// Prepares the wireless send options before a token basket is sent. It returns false when
        /// the user cancels or enters an invalid value, and may raise totalAmount by reference.
        /// </summary>
        private bool TryApplyTokenWirelessBasketOptions(bool sendWithoutPayment, ref double totalAmount)
        {
            // Earlier options are cleared first, so a call that exits early leaves no stale
            // options. Outside wireless cloud mode nothing more is needed and the call returns
            // true.
            MelsaFen.utils.TokenIntegrationHelper.ClearWirelessSendOptions();
            if (!MelsaFen.utils.TokenIntegrationHelper.IsWirelessCloudMode())
                return true;

            Component.SalesPages.WpfSalesView wpfV = _wpfView;
            // Without a WPF view, the document type is 0 and the note is empty, so neither prompt
            // below is shown.
            var opts = new MelsaFen.utils.TokenIntegrationHelper.TokenWirelessSendOptions
            {
                SendWithoutPayment = sendWithoutPayment,
                DocumentType = wpfV != null ? wpfV.GetTokenWirelessDocumentType() : 0,
                Note = wpfV != null ? wpfV.GetTokenWirelessNote() : ""
            };

            // These three document types require a tax id. An empty or cancelled entry aborts the
            // send.
            if (opts.DocumentType == 9006 || opts.DocumentType == 9007 || opts.DocumentType == 9008)
            {
                string vkn = ShowInputDialog("VKN / TCKN:", "");
                if (string.IsNullOrWhiteSpace(vkn))
                    return false;
                opts.CustomerTaxId = vkn.Trim();
                // The info serial number is a fixed prefix plus the local time to the second,
                // using invariant digits.
                opts.InfoSerialNo = "TKN" + DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
            }

            if (opts.DocumentType == 9008)
            {
                // The prompt is prefilled with the current total in Turkish format, for example
                // 12.5 becomes "12,50". It is left empty when the total is not above 0.009.
                string defTaxFree = totalAmount > 0.009
                    ? totalAmount.ToString("0.00", System.Globalization.CultureInfo.GetCultureInfo("tr-TR"))
                    : "";
                string taxFreeTxt = ShowInputDialog("Matrah dışı tutar (TL):", defTaxFree);
                if (string.IsNullOrWhiteSpace(taxFreeTxt))
                    return false;
                double taxFreeD;
                // Commas are turned into dots before an invariant parse, so "12,50" reads as
                // 12.50. Text that still fails, such as "1.234,50", is passed to
                // Formatter.TryParseCashInput.
                if (!double.TryParse(taxFreeTxt.Replace(',', '.'), System.Globalization.NumberStyles.Number,
                        System.Globalization.CultureInfo.InvariantCulture, out taxFreeD))
                {
                    if (!MelsaFen.utils.Formatter.TryParseCashInput(taxFreeTxt.Trim(), out taxFreeD))
                    {
                        MelsaFen.utils.GardatixMessageBox.GardatixMessageBox.Show(this,
                            "Geçerli bir matrah dışı tutar giriniz.",
                            "Matrah Dışı",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning,
                            true);
                        return false;
                    }
                }
                // Amounts below 0.01 abort the send without a message. The value is then rounded
                // to two decimals.
                if (taxFreeD < 0.01)
                    return false;
                opts.TaxFreeAmountTl = Math.Round(taxFreeD, 2);
                var carts = cart != null && selectedPage >= 0 && selectedPage < cart.Count
                    ? cart[selectedPage].cartList
                    : null;
                // If the selected cart is empty or holds only token-discount lines, the total
                // becomes the tax-free amount itself. Otherwise the amount is added. For example,
                // 100 plus 20 gives 120.
                bool hasNonTokenDiscountLine = carts != null && carts.Count > 0 && carts.Exists(c =>
                    c != null && !MelsaFen.utils.TokenIntegrationHelper.IsTokenDiscountCartLine(c));
                if (!hasNonTokenDiscountLine)
                    totalAmount = opts.TaxFreeAmountTl;
                else
                    totalAmount = Math.Round(totalAmount + opts.TaxFreeAmountTl, 2);
            }

            // The options are stored only after every prompt has passed, and true tells the caller
            // to continue sending.
            MelsaFen.utils.TokenIntegrationHelper.SetWirelessSendOptions(opts);
            return true;
        }
    }
}
