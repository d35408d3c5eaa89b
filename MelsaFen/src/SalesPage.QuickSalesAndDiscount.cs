/*
 * Runs the quick-sales button grid on the sales form and the cart discount and cash-entry actions.
 * flatlistHeader rebuilds the header panel fmp (edit tiles plus the tab strip), and createBox or
 * AddProductQuickSalesFunction then adds one button per product whose QUICKSALES position falls on
 * the current tab, quicksalesstatustab. A button's Name holds its barcode, and an empty Name marks
 * an empty "+" slot. quicksalesstatuseditactive decides whether clicks fill or remove slots or
 * ring the product up. makeDiscount and addCash change cart[selectedPage] directly and keep its
 * totalPrice in step with its lines.
 */
using MetroFramework.Forms;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen
{
    public partial class SalesPage : MetroForm
    {
        /// <summary>
        /// Adds or replaces the picture for a quick-sales button. The menu item's Tag is the
        /// button, set by UpdateButtonContextMenu, and the button's Name supplies the barcode, so
        /// empty slots are skipped.
        /// </summary>
        private void QuickSalesAddImage_Click(object sender, EventArgs e)
        {
            Button btn = (Button)((ToolStripItem)sender).Tag;
            string barcode = btn.Name;
            if (string.IsNullOrEmpty(barcode)) return;
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Title = "Hızlı Satış Resmi Seç";
                ofd.Filter = "Resim Dosyaları|*.png;*.jpg;*.jpeg;*.bmp|Tüm Dosyalar|*.*";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // Old images under any known extension are removed first so only one file
                        // per barcode remains. The copy is named barcode plus the chosen file's
                        // extension, e.g. barcode "123" and "photo.JPG" give "123.JPG".
                        string imageDir = GetQuickSalesImagesDir();
                        DeleteQuickSalesImage(barcode);
                        string ext = System.IO.Path.GetExtension(ofd.FileName);
                        string savedFileName = barcode + ext;
                        string destPath = System.IO.Path.Combine(imageDir, savedFileName);
                        System.IO.File.Copy(ofd.FileName, destPath, overwrite: true);
                        ApplyQuickSalesImage(btn, barcode);
                        // The menu is rebuilt so that the remove item appears now that an image
                        // file exists.
                        UpdateButtonContextMenu(btn);
                    }
                    catch (Exception ex)
                    {
                        GardatixMessageBox.Show(this, "\n\nResim eklenirken hata oluştu: " + ex.Message, "Hata!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
            FocusSalesBarcodeInput();
        }
        /// <summary>
        /// Removes a button's picture and puts back its plain look. The caption is the product's
        /// NAME from the quick-sales list, or the barcode when no product matches.
        /// </summary>
        private void QuickSalesRemoveImage_Click(object sender, EventArgs e)
        {
            Button btn = (Button)((ToolStripItem)sender).Tag;
            string barcode = btn.Name;
            if (string.IsNullOrEmpty(barcode)) return;

            var allProducts = dbo.FastSales().ToList();
            var prod = allProducts.Find(p => p.BARCODE == barcode);
            string origName = prod != null ? prod.NAME : barcode;

            DeleteQuickSalesImage(barcode);
            btn.BackgroundImage = null;
            btn.Image = null;
            btn.Text = origName;
            btn.TextAlign = ContentAlignment.MiddleCenter;
            // BlueColor is the colour of a filled slot, as ButtonMouseLeave also uses.
            btn.BackColor = BlueColor;

            UpdateButtonContextMenu(btn);
            FocusSalesBarcodeInput();
        }
        /// <summary>
        /// Deletes the stored image for a barcode under each of the four listed extensions. Delete
        /// errors are swallowed, so a locked file is left in place without any message.
        /// </summary>
        private void DeleteQuickSalesImage(string barcode)
        {
            string[] extensions = { ".png", ".jpg", ".jpeg", ".bmp" };
            string dir = GetQuickSalesImagesDir();
            foreach (string ext in extensions)
            {
                string path = System.IO.Path.Combine(dir, barcode + ext);
                if (System.IO.File.Exists(path))
                {
                    try { System.IO.File.Delete(path); } catch { }
                }
            }
        }
        /// <summary>
        /// Replaces the button's context menu and disposes the old one. "Resim Ekle" is always
        /// present; the remove item is added only when GetQuickSalesImagePath finds a file for the
        /// barcode.
        /// </summary>
        private void UpdateButtonContextMenu(Button btn)
        {
            if (btn.ContextMenuStrip != null)
            {
                btn.ContextMenuStrip.Dispose();
            }
            ContextMenuStrip cm = new ContextMenuStrip();
            ToolStripMenuItem addItem = new ToolStripMenuItem("Resim Ekle");
            addItem.Tag = btn;
            addItem.Click += QuickSalesAddImage_Click;
            cm.Items.Add(addItem);
            if (GetQuickSalesImagePath(btn.Name) != null)
            {
                ToolStripMenuItem removeItem = new ToolStripMenuItem("Y❌ Resim Kaldır");
                removeItem.Tag = btn;
                removeItem.Click += QuickSalesRemoveImage_Click;
                cm.Items.Add(removeItem);
            }
            btn.ContextMenuStrip = cm;
        }

        /// <summary>
        /// Adds an empty slot in edit mode. Controls.Count - 1 leaves out the header panel fmp,
        /// which is the panel's first child.
        /// </summary>
        private void ProductAddCount(object sender, EventArgs e) {
            Button b = CreateQuickSalesButton(null, "+");
            if (flowLayoutPanel2.Controls.Count - 1 < dbo.GetQuickSalesMaxCount()) {
                flowLayoutPanel2.Controls.Add(b);
            }
            else if (quicksalesstatustab < 10) {
                flowLayoutPanel2.Controls.Clear();
                flatlistHeader();
                QuickSalesTabsFunction(sender, e, quicksalesstatustab + 1);
                quickSalesTabs.SelectedIndex = quicksalesstatustab;
            }
            else {
                GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Daha fazla ürün ekleyemezsiniz. Maksimum 200 ürün eklenebilir.")), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            FocusSalesBarcodeInput();
        }

        /// <summary>
        /// Leaves edit mode. createBox rebuilds the header without the edit tiles and redraws the
        /// buttons.
        /// </summary>
        private void CloseEditQuickSales(object sender, EventArgs e)
        {
            quicksalesstatuseditactive = false;
            createBox();
        }

        /// <summary>
        /// Switches to tab number type, which is 1-based because the filters use (type - 1). The
        /// grid is rebuilt only when the stored quick-sales status is on; otherwise only the right
        /// panel is rescaled.
        /// </summary>
        private void QuickSalesTabsFunction(object sender, EventArgs e, int type)
        {
            quicksalesstatuschange = dbo.QuickSalesStatus();
            quicksalesstatustab = type;
            flatlistHeader();
            if (quicksalesstatuschange)
            {
                createBox();
                return;
            }
            ScaleRightPanel();
        }

        /// <summary>
        /// Enters edit mode and shows the current tab's products so empty slots can be filled. The
        /// flag is set before the role check and cleared again for a user whose STATUS is
        /// "Kasiyer", who gets a warning and nothing more.
        /// </summary>
        private void AddProductQuickSalesFunction(object sender, EventArgs e)
        {
            CreateQuickSalesButton(null, "+");
            quicksalesstatuseditactive = true;
            if (MainPage.user[0].STATUS == "Kasiyer")
            {
                quicksalesstatuseditactive = false;
                GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("orün güncelleme yetkiniz yok! Lütfen market sahibi ile iletişime geçin.")), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            flatlistHeader();
            maxItemCount = dbo.GetQuickSalesMaxCount();

            var allData = dbo.FastSales().ToList().ToArray();
            if (flowLayoutPanel2.Controls.Count - 1 < maxItemCount)
            {
                // With no quick-sales products at all, one "+" slot is added so there is something
                // to click.
                if (allData.Length == 0)
                {
                    flowLayoutPanel2.Controls.Add(CreateQuickSalesButton(null, "+"));
                }
                for (int i = 0; i < allData.Length; i++)
                {
                    // A product shows on a tab when its QUICKSALES position lies in (max*(tab-1),
                    // max*tab]. With max 20 and tab 2, positions 21 to 40 are shown.
                    if (allData[i].QUICKSALES > maxItemCount * (quicksalesstatustab - 1) && allData[i].QUICKSALES <= maxItemCount * quicksalesstatustab)
                    {
                        flowLayoutPanel2.Controls.Add(CreateQuickSalesButton(allData[i].BARCODE.ToString(), allData[i].NAME.ToString()));
                    }
                }
            }
            else
            {
                GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Daha fazla ürün ekleyemezsiniz.")), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Fills the slot at index with a product. Any other slot already holding the same barcode
        /// is emptied first, so a product appears once per grid. The loop only changes properties
        /// and removes no controls, so it does not break the enumeration.
        /// </summary>
        public void createQuickSalesButton(int index, string barcode, string productName) {
            foreach (Control c in flowLayoutPanel2.Controls) {
                // The double negative means the control's Name equals the barcode.
                if (!string.IsNullOrEmpty(c.Name) && !(barcode != c.Name)) {
                    int i2 = c.TabIndex;
                    if (i2 != index && i2 >= 0 && i2 < flowLayoutPanel2.Controls.Count) {
                        deleteQuickSalesButton(i2);
                    }
                }
            }
            // An index outside the panel's controls is ignored after duplicates have been cleared.
            if (index < 0 || index >= flowLayoutPanel2.Controls.Count) {
                return;
            }
            flowLayoutPanel2.Controls[index].Name = barcode;
            flowLayoutPanel2.Controls[index].TabIndex = index;
            flowLayoutPanel2.Controls[index].Text = productName;
            flowLayoutPanel2.Controls[index].BackColor = BlueColor;
        }

        public void refreshQuickSales()
        {
            createBox();
        }

        /// <summary>
        /// Turns a slot back into an empty green "+" slot while keeping its TabIndex, so butonClick
        /// can still work out its position. Only the on-screen image is cleared; the image file on
        /// disk stays.
        /// </summary>
        public void deleteQuickSalesButton(int index) {
            if (index < 0 || index >= flowLayoutPanel2.Controls.Count) {
                return;
            }
            Control c = flowLayoutPanel2.Controls[index];
            c.Name = null;
            c.TabIndex = index;
            c.Text = "+";
            c.BackColor = GreenColor;
            Button btn = c as Button;
            if (btn == null) {
                return;
            }
            btn.BackgroundImage = null;
            btn.Image = null;
        }

        /// <summary>
        /// Buttons with a background image get the hover colour through
        /// FlatAppearance.MouseOverBackColor, so the picture is not covered by a new BackColor.
        /// </summary>
        private void ButtonMouseEnter(object sender, EventArgs e) {
            Button button = (Button)sender;
            if (button.BackgroundImage != null) {
                button.FlatAppearance.MouseOverBackColor = GrayColor;
            }
            else {
                button.BackColor = GrayColor;
            }
        }

        /// <summary>
        /// Restores the slot colour on leave: green for an empty Name and blue for a product.
        /// </summary>
        private void ButtonMouseLeave(object sender, EventArgs e) {
            Button button = (Button)sender;
            if (button.BackgroundImage != null) {
                button.FlatAppearance.MouseOverBackColor = (!(button.Name == "")) ? BlueColor : GreenColor;
            }
            else if (button.Name == "") {
                button.BackColor = GreenColor;
            }
            else {
                button.BackColor = BlueColor;
            }
        }

        /// <summary>
        /// Rebuilds the header row inside fmp. The "Düzenle" tile is always added, and the add-slot
        /// and close tiles are added only in edit mode. The tab strip then takes the width that is
        /// left.
        /// </summary>
        private void flatlistHeader()
        {
            flowLayoutPanel2.Controls.Clear();
            fmp.Controls.Clear();
            MetroFramework.Controls.MetroTile addProduct = new MetroFramework.Controls.MetroTile();
            addProduct.Name = "editBox";
            addProduct.Text = "Düzenle";
            addProduct.Size = new System.Drawing.Size(100, 39);
            addProduct.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            addProduct.UseCustomForeColor = true;
            addProduct.ForeColor = Color.Black;
            addProduct.TileTextFontSize = MetroFramework.MetroTileTextSize.Medium;
            addProduct.Click += AddProductQuickSalesFunction;
            addProduct.Font = QuickSalesFont;
            addProduct.UseCustomBackColor = true;
            addProduct.BackColor = Color.White;
            addProduct.UseTileImage = true;
            addProduct.TileImageAlign = ContentAlignment.MiddleLeft;
            addProduct.TextAlign = ContentAlignment.MiddleRight;
            addProduct.TileImage = Properties.Resources.repairing;
            fmp.Controls.Add(addProduct);
            fmp.Size = new System.Drawing.Size(flowLayoutPanel3.ClientSize.Width - 10, addProduct.Size.Height + 3);
            flowLayoutPanel2.Controls.Add(fmp);
            if (quicksalesstatuseditactive)
            {
                MetroFramework.Controls.MetroTile count = new MetroFramework.Controls.MetroTile();
                count.Name = "barcodeSearch";
                count.Text = "Kutucuk Ekle";
                count.Size = new System.Drawing.Size(120, 39);
                count.UseCustomForeColor = true;
                count.Click += ProductAddCount;
                count.Font = QuickSalesFont;
                count.UseCustomBackColor = true;
                count.BackColor = Color.White;
                count.UseTileImage = true;
                count.Padding = new Padding(0);
                count.TileImageAlign = ContentAlignment.MiddleLeft;
                count.TextAlign = ContentAlignment.MiddleRight;
                count.TileImage = Properties.Resources.plus;
                fmp.Controls.Add(count);
                MetroFramework.Controls.MetroTile metroTile = new MetroFramework.Controls.MetroTile();
                metroTile.Name = "editboxclose";
                metroTile.Text = "Kapat";
                metroTile.Size = new System.Drawing.Size(85, 39);
                metroTile.UseCustomForeColor = true;
                metroTile.Click += CloseEditQuickSales;
                metroTile.Font = QuickSalesFont;
                metroTile.UseCustomBackColor = true;
                metroTile.BackColor = Color.White;
                metroTile.UseTileImage = true;
                metroTile.TileImageAlign = ContentAlignment.MiddleLeft;
                metroTile.TextAlign = ContentAlignment.MiddleRight;
                metroTile.TileImage = Properties.Resources.close;
                fmp.Controls.Add(metroTile);
            }
            // Sums the tile widths and horizontal margins. If the panel's client width is 800 and
            // the tiles take 323, the tabs get 800 - 10 - 323 - 10 = 457.
            int temp = 0;
            foreach (Control control in fmp.Controls)
            {
                temp += control.Width + control.Margin.Left + control.Margin.Right;
            }
            int remainderTemp = flowLayoutPanel3.ClientSize.Width - 10;
            int tabTemp = remainderTemp - temp - 10;
            // The tab strip is resized only when more than 200 pixels are left; otherwise it keeps
            // its earlier width.
            if (tabTemp > 200)
            {
                quickSalesTabs.Size = new System.Drawing.Size(tabTemp, 39);
            }
            fmp.Controls.Add(quickSalesTabs);
            fmp.Size = new System.Drawing.Size(remainderTemp, quickSalesTabs.Size.Height + 3);
            flowLayoutPanel2.Controls.Add(fmp);
            ResizeScreenForQuickSales();
            // Runs the translation helper over the new tile captions.
            TranslateHelper.Translate(fmp.Controls);
        }

        /// <summary>
        /// Docks the grid to the bottom and rescales the right panel around it.
        /// </summary>
        private void ResizeScreenForQuickSales()
        {
            flowLayoutPanel2.Dock = DockStyle.Bottom;
            ScaleRightPanel();
        }

        /// <summary>
        /// Rebuilds the whole grid for the current tab from the database. quikSalesCount holds the
        /// count across all tabs, not just the tab shown.
        /// </summary>
        private void createBox()
        {
            flowLayoutPanel2.Controls.Clear();
            fmp.Controls.Clear();
            var allData = dbo.FastSales().ToList();
            quikSalesCount = allData.Count();
            MelsaFen.Data.utils.BARCODEDIMENSION[] allDataArray = allData.ToArray();
            flatlistHeader();
            maxItemCount = dbo.GetQuickSalesMaxCount();
            if (allDataArray.Length != 0)
            {
                for (int j = 0; j < allDataArray.Length; j++)
                {
                    int tabIndex0 = quicksalesstatustab - 1;
                    if (allDataArray[j].QUICKSALES > maxItemCount * tabIndex0 && allDataArray[j].QUICKSALES <= maxItemCount * (tabIndex0 + 1))
                    {
                        flowLayoutPanel2.Controls.Add(CreateQuickSalesButton(allDataArray[j].BARCODE.ToString(), allDataArray[j].NAME.ToString()));
                    }
                }
            }
            flowLayoutPanel2.Visible = true;
            ResizeScreenForQuickSales();
            flowLayoutPanel2.AutoScroll = true;
        }
        /// <summary>
        /// Toggles the stored quick-sales setting, then reads it back. When it is on the grid is
        /// built; when it is off the grid and its splitter are hidden.
        /// </summary>
        private void QuicksalesOpenCloseMetroTile_Click(object sender, EventArgs e) {
            quicksalesstatuschange = dbo.QuickSalesStatusChange();
            if (dbo.QuickSalesStatus()) {
                createBox();
                return;
            }
            flowLayoutPanel2.Visible = false;
            quickSalesSplitter.Visible = false;
        }

        /// <summary>
        /// A click does one of three things. In edit mode an empty slot opens the add-product
        /// window. When the edit tiles are shown, fmp holds more than the edit tile and tabs, and
        /// the click offers to remove the product. Otherwise the barcode is rung up as if it had
        /// been typed in.
        /// </summary>
        private void butonClick(object sender, EventArgs e) {
            Button button = (Button)sender;
            if (quicksalesstatuseditactive && button.Name == "")
            {
                // Converts the slot to an absolute position. With max 20, tab 3 and TabIndex 5,
                // the offset is 40 and the slot is 45.
                int tabOffset = dbo.GetQuickSalesMaxCount() * (quicksalesstatustab - 1);
                int slotIndex = button.TabIndex + tabOffset;
                Component.SalesPages.WpfAddProductQuickSalesWindow.ShowDialogFromWinForms(this, this, slotIndex, tabOffset);
            }
            else if (fmp.Controls.Count > 2)
            {
                if (GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("orün Hızlı Satıştan çıkarılacaktır. Bu ürünü çıkarmak istedişinize emin misiniz?")), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                {
                    // The database entry is deleted first, then the slot is emptied in place
                    // without a full rebuild.
                    dbo.DeleteQuickSalesProduct(button.Name);
                    deleteQuickSalesButton(button.TabIndex);
                }
            }
            else
            {
                barcodeTextBox.Text = button.Name.ToString();
                AddBarcode(barcodeTextBox.Text.Trim());
            }
            FocusSalesBarcodeInput();
        }

        /// <summary>
        /// These handlers return focus to the barcode input so scanner input keeps landing there.
        /// </summary>
        private void SalesGrid_Click(object sender, EventArgs e)
        {
            FocusSalesBarcodeInput();
        }

        private void SalesGrid_Scroll(object sender, ScrollEventArgs e)
        {
            FocusSalesBarcodeInput();
        }

        private void SalesPage_Click(object sender, EventArgs e)
        {
            FocusSalesBarcodeInput();
        }

        /// <summary>
        /// When the form is minimised, checkOneWeekControlAndClose runs and layout scaling is
        /// skipped. Otherwise both panels and the grid are rescaled.
        /// </summary>
        private void SalesPage_Resize(object sender, EventArgs e)
        {
            if (base.WindowState == FormWindowState.Minimized)
            {
                checkOneWeekControlAndClose();
                return;
            }
            ScaleLeftPanel();
            ScaleRightPanel();
            ResizeScreenForQuickSales();
            FocusSalesBarcodeInput();
        }

        private void MetroCheckBox1_CheckedChanged(object sender, EventArgs e)
        {
            updateListView();
            FocusSalesBarcodeInput();
        }

        /// <summary>
        /// Adds or updates a discount line. Barcode "-İ" is a fixed amount and "%İ" is a
        /// percentage. The line stores the amount in QUANTITY with SALESPRICE -1, so it lowers the
        /// total. Errors are only logged.
        /// </summary>
        private void makeDiscount(string barcode, double discount)
        {
            try
            {
                double discountAmount = 0;
                if (barcode == "-İ")
                {
                    discountAmount = discount;
                }
                else if (barcode == "%İ")
                {
                    // The percentage is applied to the sum of product lines at the active price
                    // level. otherPrice 1 to 4 selects SALESPRICE2 to 5 and falls back to
                    // SALESPRICE when that value is null. A subtotal of 250 at 10 gives 25.
                    double subtotal = 0;
                    foreach (BARCODEDIMENSION item in cart[selectedPage].cartList)
                    {
                        if (item.BARCODE != "%İ" && item.BARCODE != "-İ")
                        {
                            double price = item.SALESPRICE;
                            if (otherPrice == 1 && item.SALESPRICE2.HasValue) price = item.SALESPRICE2.Value;
                            else if (otherPrice == 2 && item.SALESPRICE3.HasValue) price = item.SALESPRICE3.Value;
                            else if (otherPrice == 3 && item.SALESPRICE4.HasValue) price = item.SALESPRICE4.Value;
                            else if (otherPrice == 4 && item.SALESPRICE5.HasValue) price = item.SALESPRICE5.Value;
                            subtotal += item.QUANTITY * price;
                        }
                    }
                    discountAmount = subtotal * discount / 100;
                }
                // A zero or negative result returns at once and leaves any existing discount line
                // unchanged.
                if (discountAmount <= 0) return;

                double productTotal = 0;
                double otherDiscounts = 0;
                foreach (BARCODEDIMENSION item in cart[selectedPage].cartList)
                {
                    if (item.BARCODE == "%İ" || item.BARCODE == "-İ")
                    {
                        if (item.BARCODE != barcode)
                        {
                            otherDiscounts += item.QUANTITY;
                        }
                    }
                    else
                    {
                        double price = item.SALESPRICE;
                        if (otherPrice == 1 && item.SALESPRICE2.HasValue) price = item.SALESPRICE2.Value;
                        else if (otherPrice == 2 && item.SALESPRICE3.HasValue) price = item.SALESPRICE3.Value;
                        else if (otherPrice == 3 && item.SALESPRICE4.HasValue) price = item.SALESPRICE4.Value;
                        else if (otherPrice == 4 && item.SALESPRICE5.HasValue) price = item.SALESPRICE5.Value;
                        productTotal += item.QUANTITY * price;
                    }
                }
                // The discount is capped so that all discounts together cannot exceed the product
                // total. With products at 100 and a "-İ" line of 30, a requested "%İ" of 80
                // becomes 70.
                double maxDiscount = productTotal - otherDiscounts;
                if (maxDiscount < 0) maxDiscount = 0;
                if (discountAmount > maxDiscount) discountAmount = maxDiscount;
                if (discountAmount <= 0) return;

                var existing = cart[selectedPage].cartList.Where(x => x.BARCODE == barcode).SingleOrDefault();
                if (existing != null)
                {
                    // The existing line's old contribution is taken out and the new one put in.
                    // Because SALESPRICE is -1, an old 20 replaced by 25 lowers totalPrice by a
                    // further 5.
                    cart[selectedPage].totalPrice -= existing.QUANTITY * existing.SALESPRICE;
                    existing.QUANTITY = discountAmount;
                    cart[selectedPage].totalPrice += discountAmount * existing.SALESPRICE;
                }
                else
                {
                    cart[selectedPage].cartList.Add(new BARCODEDIMENSION
                    {
                        BARCODE = barcode,
                        NAME = TranslateHelper.checkAndTranslate("İSKONTO") + barcode[0].ToString(),
                        SALESPRICE = -1,
                        BUYINGPRICE = 0,
                        KDV = 0,
                        QUANTITY = discountAmount
                    });
                    cart[selectedPage].totalPrice += discountAmount * -1;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("makeDiscount", ex.Message);
            }
        }

        /// <summary>
        /// Adds a money amount as a cart line at unit price 1, so QUANTITY carries the amount.
        /// Amounts of 0.0001 or less are ignored.
        /// </summary>
        private void addCash(string barcode, double cashAmount)
        {
            if (cashAmount <= 0.0001) return;
            try
            {
                Cart currentCart = cart[selectedPage];
                var existing = currentCart.cartList.FirstOrDefault(x => x.BARCODE == barcode);
                if (existing != null)
                {
                    // A matching line with a non-positive price is turned into a price-1 line. Its
                    // old contribution is removed, and the new quantity is added to the total as
                    // it stands. A line of 30 at -1 plus cash of 10 leaves a line of 40 and raises
                    // the total by 70.
                    if (existing.SALESPRICE <= 0.0001)
                    {
                        currentCart.totalPrice -= existing.QUANTITY * existing.SALESPRICE;
                        existing.SALESPRICE = 1;
                        existing.QUANTITY += cashAmount;
                        currentCart.totalPrice += existing.QUANTITY;
                    }
                    else
                    {
                        currentCart.totalPrice += cashAmount * existing.SALESPRICE;
                        existing.QUANTITY += cashAmount;
                    }
                }
                else
                {
                    // The product lookup is optional. If it fails or finds nothing, the line uses
                    // the "MUHTELİF" name and default IDs of 1.
                    BARCODEDIMENSION product = null;
                    try
                    {
                        product = dbo.GetProduct(barcode);
                    }
                    catch { }
                    currentCart.cartList.Add(new BARCODEDIMENSION
                    {
                        BARCODE = barcode,
                        NAME = product != null && !string.IsNullOrWhiteSpace(product.NAME) ? product.NAME : TranslateHelper.checkAndTranslate("MUHTELİF"),
                        SALESPRICE = 1,
                        BUYINGPRICE = 0,
                        KDV = product != null ? product.KDV : 0,
                        QUANTITY = cashAmount,
                        UNITID = 1,
                        CATID = product != null ? product.CATID : 1,
                        SUBCATID = product != null ? product.SUBCATID : 1,
                        BRANDID = product != null ? product.BRANDID : 1,
                        PRODUCTCODE = product != null && !string.IsNullOrWhiteSpace(product.PRODUCTCODE) ? product.PRODUCTCODE : "0"
                    });
                    currentCart.totalPrice += cashAmount;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("addCash", ex.Message);
            }
            // The list is refreshed and the input cleared even after a logged error.
            updateListView();
            barcodeTextBox.Text = string.Empty;
            FocusSalesBarcodeInput();
        }

        /// <summary>
        /// Applies a discount only when exactly one of the window's two fields is filled. If both
        /// or neither are filled, no discount is made, but the list is still refreshed.
        /// </summary>
        private void discountTile_Click(object sender, EventArgs e)
        {
            Component.SalesPages.WpfDiscountWindow discountWindow = new Component.SalesPages.WpfDiscountWindow();
            discountWindow.ShowDialog();
            if (discountWindow.DiscountAmountText != "" && discountWindow.PercentDiscountText == "")
            {
                makeDiscount("-İ", f.formatCurrency(discountWindow.DiscountAmountText));
            }
            else if (discountWindow.PercentDiscountText != "" && discountWindow.DiscountAmountText == "")
            {
                makeDiscount("%İ", f.formatCurrency(discountWindow.PercentDiscountText));
            }
            updateListView();
            barcodeTextBox.Text = string.Empty;
            FocusSalesBarcodeInput();
        }

        /// <summary>
        /// Changes the active price level. Inhibit blocks re-entry when the code itself resets the
        /// combo box after the user declines.
        /// </summary>
        private void salesPriceComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Inhibit) return;
            if (salesPriceComboBox.SelectedIndex > -1)
            {
                // When other sale tabs are open or the grid has rows, the change needs
                // confirmation. Confirming clears the carts of the first TabCount - 1 tabs,
                // because their lines were priced at the old level.
                if (metroTabControl1.TabCount > 2 || salesGrid.RowCount > 0)
                {
                    if (GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Satış fiyatı değişikliği sırasında satışı tamamlanmamış ürünler satış listenizden silinecektir. Devam etmek istiyor musunuz?")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                    {
                        // otherPrice takes the value returned by the database call; makeDiscount
                        // uses it to pick the price level.
                        otherPrice = dbo.ChangeSalesPriceType(salesPriceComboBox.SelectedIndex);
                        for (int i = 0; i < metroTabControl1.TabCount - 1; i++)
                        {
                            cart[i].ClearCart();
                        }
                        updateListView();
                        remainderTextBox.Text = "";
                        remainderLabel.Text = "";
                        FocusSalesBarcodeInput();
                    }
                    else
                    {
                        Inhibit = true;
                        salesPriceComboBox.SelectedIndex = dbo.GetSalesPriceType();
                        Inhibit = false;
                    }
                }
                else
                {
                    // With nothing in progress, the level is changed without asking.
                    otherPrice = dbo.ChangeSalesPriceType(salesPriceComboBox.SelectedIndex);
                }
            }
            FocusSalesBarcodeInput();
        }

        /// <summary>
        /// Adds cash only when the window returns true, is saved and holds a positive total. The
        /// line uses barcode "%M".
        /// </summary>
        private void addCashButton_Click(object sender, EventArgs e)
        {
            Component.SalesPages.WpfAddCashWindow addCashWindow;
            if (Component.SalesPages.WpfAddCashWindow.ShowDialogFromWinForms(this, out addCashWindow) != true || addCashWindow == null || !addCashWindow.IsSaved || addCashWindow.TotalAmount <= 0)
            {
                return;
            }
            addCash("%M", addCashWindow.TotalAmount);
        }

        /// <summary>
        /// Opens the on-screen keyboard. It tries Windows\Sysnative first, which lets a 32-bit
        /// process reach the 64-bit System32. It then tries the System folder, and finally a bare
        /// "osk.exe" resolved by the shell.
        /// </summary>
        private void keyboardButton_Click(object sender, EventArgs e)
        {
            try
            {
                string oskPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative", "osk.exe");
                if (System.IO.File.Exists(oskPath))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = oskPath, UseShellExecute = true });
                }
                else
                {
                    string systemOskPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "osk.exe");
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = System.IO.File.Exists(systemOskPath) ? systemOskPath : "osk.exe", UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                // Any start failure is logged, and the user is told to enable the on-screen
                // keyboard in Windows settings.
                Logger.Error("keyboardButton", ex.Message);
                GardatixMessageBox.Show(this, "\n\nEkran klavyesi açılamadı.\nWindows Ayarlar > Erişilebilirlik > Ekran Klavyesi'ni etkinleştirin.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            FocusSalesBarcodeInput();
        }
    }
}
