/*
 * Builds a basket of products with proposed new buying and sales prices, then writes all of them
 * to the database and the server in one step. Products come in one at a time by barcode, or in
 * bulk by category, subcategory, brand, or subcategory plus brand. For each one, addFunction
 * applies a fixed amount or percentage increase taken from the two rule boxes, rounds the result
 * with PriceRounded, and adds a grid row. The grid rows are the only basket state, and
 * updateButton_Click, the edit dialogs and the delete button all read them by column name or
 * position. The combo boxes use a SelectedValue of -1 to mean "no filter", and their change
 * handlers keep the filters from conflicting. Longer operations set the static
 * GardatixProgressModal.isLoading flag and start bgWorkerProgressBar to show a progress modal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.Business;
using MelsaFen.Component.StockPages;
using MelsaFen.Data.utils;
using MelsaFen.Model.Api.Response;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen.Component.ProductUpdate
{
    public partial class BasketProductUpdate : MetroFramework.Forms.MetroForm
    {
        /// <summary>
        /// Every database read and write on this form goes through this instance: lookups,
        /// settings, product queries and the final price updates.
        /// </summary>
        DBOperations dbo = new DBOperations();
        Formatter formatter = new Formatter();

        /// <summary>
        /// Only the width is used, to centre pictureBox2 horizontally on the primary screen in the
        /// constructor.
        /// </summary>
        int screenWidth = Screen.PrimaryScreen.Bounds.Width;
        /// <summary>
        /// Set to false when the language is "AR". The help button is then hidden and
        /// BasketProductUpdate_Shown never opens help automatically.
        /// </summary>
        bool notInArabicMode = true;
        int screenHeight = Screen.PrimaryScreen.Bounds.Height;

        public BasketProductUpdate()
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this, true, true);

            if (TranslateHelper.choosenLanguage == "AR")
            {
                helpButton.Visible = false;
                notInArabicMode = false;
            }

            // Places the picture so its centre sits at half the screen width, keeping its designer
            // Y position.
            pictureBox2.Location = new Point(screenWidth / 2 - pictureBox2.Size.Width / 2, pictureBox2.Location.Y);
            // Lets the form see F1, F2, F3 and Escape in BasketProductUpdate_KeyDown even while a
            // child control such as the barcode box has focus.
            this.KeyPreview = true;
        }

        private void BasketProductUpdate_Load(object sender, EventArgs e)
        {
            // DisplayMember and ValueMember are set before DataSource, and the anonymous objects
            // expose exactly those two properties. The text passed to each getter matches the
            // combo's prompt, and the rest of the form reads SelectedValue "-1" as "no filter".
            catComboBox.DisplayMember = "NAME";
            catComboBox.ValueMember = "CATID";
            catComboBox.DataSource = dbo.GetAllCategories("Kategori bazlı artış için kategori seçiniz.", true).Select(x => new { CATID = x.CATID, NAME = x.NAME }).ToList();

            subcatComboBox.DisplayMember = "NAME";
            subcatComboBox.ValueMember = "SUBCATID";
            subcatComboBox.DataSource = dbo.GetAllSubCat("Alt kategori bazlı artış için alt kategori seçiniz.").Select(x => new { SUBCATID = x.SUBCATID, NAME = x.NAME }).ToList();

            brandComboBox.DisplayMember = "NAME";
            brandComboBox.ValueMember = "BRANDID";
            brandComboBox.DataSource = dbo.GetAllBrands("Marka bazlı artış için marka seçiniz.", true).Select(x => new { BRANDID = x.BRANDID, NAME = x.NAME }).ToList();

            notificationPcitureBox.Visible = false;
            // Translation runs after the combos are bound, so it covers the final controls of each
            // container.
            TranslateHelper.Translate(groupBox1.Controls);
            TranslateHelper.Translate(groupBox2.Controls);
            TranslateHelper.Translate(panel3.Controls);
            TranslateHelper.Translate(panel4.Controls);
        }

        private void BasketProductUpdate_Shown(object sender, EventArgs e)
        {
            // The setting is a counter of how often the page has opened. Empty means never: it
            // becomes "1" and help is shown. Stored values 1 to 9 are raised by one and help is
            // shown again. From 10 on, help no longer opens, so it appears on the first ten
            // openings unless in Arabic mode.
            string basketPriceShow = dbo.GetSetting("BASKETPRODUCTUPDATE");

            if (basketPriceShow == "")
            {
                dbo.UpdateSetting("BASKETPRODUCTUPDATE", "1");
                if (notInArabicMode)
                {
                    helpButton_Click(sender, e);
                }
            }
            else if (int.Parse(basketPriceShow) < 10)
            {
                dbo.UpdateSetting("BASKETPRODUCTUPDATE", (int.Parse(basketPriceShow) + 1).ToString());
                if (notInArabicMode)
                {
                    helpButton_Click(sender, e);
                }
            }
            barcodeTextBox.Focus();
        }

        /// <summary>
        /// Copies a complete price rule into the form's controls. addFunction checks these same
        /// controls again after its rule dialog closes, so values written here decide whether the
        /// add goes on. The barcode box gets focus back for the next scan.
        /// </summary>
        public void UpdateBasketPriceRule(string salesPrice, bool salesPricePercent, bool salesPriceUnit, string buyingPrice, bool buyingPricePercent, bool buyimgPriceUnit, int selectRoundIndex)
        {
            salesPriceOrPercentTextBox.Text = salesPrice;
            salesPercentmetroRadioButton.Checked = salesPricePercent;
            salesUnitMetroRadioButton.Checked = salesPriceUnit;
            buyingPriceOrPercentTextBox.Text = buyingPrice;
            buyingPercentmetroRadioButton.Checked = buyingPricePercent;
            buyingUnitMetroRadioButton.Checked = buyimgPriceUnit;
            priceRound.SelectedIndex = selectRoundIndex;
            barcodeTextBox.Focus();
        }

        /// <summary>
        /// Rounds by the chosen option. Index 0 uses Math.Round to whole units with .NET's default
        /// to-even rule, so 49.5 gives 50 and 48.5 gives 48. Index 1 rounds up to the next multiple
        /// of 0.25: 10.30 × 4 = 41.2, ceiling 42, / 4 = 10.5. Any other index returns 0.
        /// </summary>
        private double PriceRounded(double price)
        {
            switch (priceRound.SelectedIndex)
            {
                case 0:
                    return Math.Round(price, 0);
                case 1:
                    return Math.Ceiling(price * 4) / 4;
                default:
                    return 0;

            }
        }

        /// <summary>
        /// Rewrites the selected row after its new prices were edited. Each row keeps its own
        /// increase mode, which is read back from the "%" or "+" prefix of the increase cells.
        /// Example: current buying 20, new 23. Percent mode gives (23 − 20) × 100 / 20 = 15, shown
        /// as "%15". Amount mode shows "+3". New prices are rounded to 2 decimals only, not passed
        /// through PriceRounded, and DIFFERENCE is new sales minus new buying.
        /// </summary>
        public void UpdateSelectedStockListItem(double newBuyingPrice, double newSalesPrice)
        {
            try
            {
                // With no selected row there is nothing to update; every later line reads row 0 of
                // the selection.
                if (basketGridView.SelectedRows.Count == 0)
                {
                    return;
                }
                var selectedRows = basketGridView.SelectedRows;
                bool isBuyingPricePercent = selectedRows[0].Cells["BUYINGINCREASEVALUE"].Value.ToString().Contains("%");
                bool isSalesPricePercent = selectedRows[0].Cells["SALESINCREASEVALUE"].Value.ToString().Contains("%");
                double currentBuyingPrice = Math.Round(newBuyingPrice, 2);
                double currentSalesPrice = Math.Round(newSalesPrice, 2);
                double selectedBuyingPrice;
                double selectedSalesPrice;
                if (isBuyingPricePercent)
                {
                    selectedBuyingPrice = (newBuyingPrice - formatter.formatCurrency(selectedRows[0].Cells["CURRENTBUYINGPRICE"].Value.ToString())) * 100 / formatter.formatCurrency(selectedRows[0].Cells["CURRENTBUYINGPRICE"].Value.ToString());
                }
                else
                {
                    selectedBuyingPrice = newBuyingPrice - formatter.formatCurrency(selectedRows[0].Cells["CURRENTBUYINGPRICE"].Value.ToString());
                }
                if (isSalesPricePercent)
                {
                    selectedSalesPrice = (newSalesPrice - formatter.formatCurrency(selectedRows[0].Cells["CURRENTSALESPRICE"].Value.ToString())) * 100 / formatter.formatCurrency(selectedRows[0].Cells["CURRENTSALESPRICE"].Value.ToString());
                }
                else
                {
                    selectedSalesPrice = newSalesPrice - formatter.formatCurrency(selectedRows[0].Cells["CURRENTSALESPRICE"].Value.ToString());
                }
                selectedRows[0].Cells["BUYINGINCREASEVALUE"].Value = (isBuyingPricePercent ? "%" + Math.Round(selectedBuyingPrice, 2).ToString() : "+" + Math.Round(selectedBuyingPrice, 2).ToString());
                selectedRows[0].Cells["SALESINCREASEVALUE"].Value = (isSalesPricePercent ? "%" + Math.Round(selectedSalesPrice, 2).ToString() : "+" + Math.Round(selectedSalesPrice, 2).ToString());
                selectedRows[0].Cells["NEWBUYINGPRICE"].Value = currentBuyingPrice;
                selectedRows[0].Cells["NEWSALESPRICE"].Value = currentSalesPrice;
                selectedRows[0].Cells["DIFFERENCE"].Value = currentSalesPrice - currentBuyingPrice;
                barcodeTextBox.Focus();
            }
            catch (Exception ex)
            {
                // Any failure, such as an unparsable cell, is only logged, and the row is left as
                // it was at that point.
                Logger.Error("BasketProductUpdate:UpdateSelectedStockListItem", ex.Message);
            }
        }
        
        /// <summary>
        /// Shortcuts shown on the tiles: F1 completes, F2 edits the selected row, F3 removes it,
        /// and Escape closes the form through the FormClosing confirmation.
        /// </summary>
        private void BasketProductUpdate_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                updateButton_Click(sender, e);
            }
            else if (e.KeyCode == Keys.F2)
            {
                editProductButton_Click(sender, e);
            }
            else if (e.KeyCode == Keys.F3)
            {
                deleteProductButton_Click_1(sender, e);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }

        private void addProductButton_Click(object sender, EventArgs e)
        {
            addFunction();
        }

        /// <summary>
        /// Shared by the Add button, Enter in the barcode box and the filter button. It validates
        /// the price rule, collects products, computes their new prices and puts them into the
        /// grid.
        /// </summary>
        private void addFunction()
        {
            try
            {
                // 0 = barcode, 1 = category, 2 = subcategory, 3 = subcategory plus brand, 4 =
                // brand. The mode decides whether a duplicate stops the whole add and whether the
                // new-product dialog can appear.
                int mode = 0;
                // With no barcode and no filter there is nothing to look up.
                if (barcodeTextBox.Text == "" && catComboBox.SelectedValue.ToString() == "-1" && subcatComboBox.SelectedValue.ToString() == "-1" && brandComboBox.SelectedValue.ToString() == "-1")
                {
                    barcodeTextBox.Focus();
                    return;
                }

                // && binds tighter than ||. The rule dialog opens when both the sales side and the
                // buying side are incomplete, or when no rounding option is chosen. A side counts
                // as incomplete when its text is empty or neither of its radio buttons is checked,
                // so one complete side is enough.
                if ((salesPriceOrPercentTextBox.Text.Equals("") || (!salesPercentmetroRadioButton.Checked && !salesUnitMetroRadioButton.Checked))
                    &&(buyingPriceOrPercentTextBox.Text.Equals("") || (!buyingPercentmetroRadioButton.Checked && !buyingUnitMetroRadioButton.Checked))
                    ||priceRound.Text.Equals("")
                    )
                {
                    var basketProductEdit = new BasketProductEditRule(salesPriceOrPercentTextBox.Text, salesPercentmetroRadioButton.Checked, salesUnitMetroRadioButton.Checked,
                                                            buyingPriceOrPercentTextBox.Text, buyingPercentmetroRadioButton.Checked, buyingUnitMetroRadioButton.Checked,priceRound.SelectedIndex, this);
                    basketProductEdit.ShowDialog();
                    barcodeTextBox.Focus();
                }

                // The same test runs again after the dialog. If the user left the rule incomplete,
                // the add stops and the barcode is cleared for a new scan.
                if ((salesPriceOrPercentTextBox.Text.Equals("") || (!salesPercentmetroRadioButton.Checked && !salesUnitMetroRadioButton.Checked))
                    && (buyingPriceOrPercentTextBox.Text.Equals("") || (!buyingPercentmetroRadioButton.Checked && !buyingUnitMetroRadioButton.Checked))
                    || priceRound.Text.Equals("")
                    )
                {
                    barcodeTextBox.Text = "";
                    barcodeTextBox.Focus();
                    return;
                }

                List<BARCODEDIMENSION> productList = null;

                // Filters are tried in this order: category, subcategory plus brand, subcategory
                // alone, brand alone, then barcode. The combo handlers already clear subcategory
                // and brand when a category is picked.
                if (catComboBox.SelectedValue.ToString() != "-1")
                {
                    productList = dbo.GetProductByCatId(Convert.ToInt32(catComboBox.SelectedValue.ToString()));
                    mode = 1;
                }
                else if (subcatComboBox.SelectedValue.ToString() != "-1" && brandComboBox.SelectedValue.ToString() != "-1")
                {
                    productList = dbo.GetProductBySubcatIdAndBrandId(Convert.ToInt32(subcatComboBox.SelectedValue.ToString()), Convert.ToInt32(brandComboBox.SelectedValue.ToString()));
                    mode = 3;
                }
                else if (subcatComboBox.SelectedValue.ToString() != "-1")
                {
                    productList = dbo.GetProductBySubCatId(Convert.ToInt32(subcatComboBox.SelectedValue.ToString()));
                    mode = 2;
                }
                else if (brandComboBox.SelectedValue.ToString() != "-1")
                {
                    productList = dbo.GetProductByBrandId(Convert.ToInt32(brandComboBox.SelectedValue.ToString()));
                    mode = 4;
                }
                else if(barcodeTextBox.Text!="")
                {
                    // A barcode lookup is wrapped in a one-item list so the filter paths and the
                    // barcode path share the loop below.
                    productList = new List<BARCODEDIMENSION>()
                    {
                     dbo.GetProduct(barcodeTextBox.Text.Trim())
                    };
                    mode = 0;
                }


                if (productList!=null)
                {
                    // An empty filter result resets all three filters so the next attempt starts
                    // clean.
                    if (productList.Count() == 0)
                    {
                        GardatixMessageBox.Show(this, string.Format(TranslateHelper.checkAndTranslate("Seçili filtreye ait herhangi bir ürün bulunmamaktadır.")), string.Format(TranslateHelper.checkAndTranslate("Mesaj")), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        catComboBox.SelectedValue = -1;
                        subcatComboBox.SelectedValue = -1;
                        brandComboBox.SelectedValue = -1;
                        barcodeTextBox.Focus();
                        return;
                    }

                    // Lists of 10 or more products show the progress modal on the worker. The
                    // finally block clears GardatixProgressModal.isLoading so the modal can end.
                    if (productList.Count() >= 10)
                    {
                        if (!bgWorkerProgressBar.IsBusy)
                        {
                            GardatixProgressModal.isLoading = true;
                            bgWorkerProgressBar.RunWorkerAsync();
                        }
                    }

                    foreach (var product in productList)
                    {
                        // Duplicates are found by comparing the BARCODE cell text of every
                        // existing row with the product's barcode.
                        var item = basketGridView.Rows.Cast<DataGridViewRow>().Where(r => r.Cells["BARCODE"].Value.ToString().Equals(product.BARCODE)).FirstOrDefault();

                        if ((item == null ? -1 : item.Index) != -1)
                        {
                            // A filter adds the rest of its products and skips the ones already listed.
                            if (mode != 0) continue;
                            GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Ürün zaten fiyat güncelleme listesine ekli.")), TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            barcodeTextBox.Text = "";
                            barcodeTextBox.Focus();
                            return;
                        }
                        // An empty rule box counts as 0, so a side without a rule keeps its
                        // current price, which is still rounded below.
                        string buyingPrice = (buyingPriceOrPercentTextBox.Text.Equals("") ? "0" : buyingPriceOrPercentTextBox.Text.Trim());
                        string salesPrice = (salesPriceOrPercentTextBox.Text.Equals("") ? "0" : salesPriceOrPercentTextBox.Text.Trim());

                        // Only the percent radio is read. Anything else is treated as a fixed
                        // amount. Example: sales 45 with "10" in percent mode gives 45 + 4.5 =
                        // 49.5. Option 0 turns that into 50; option 1 keeps 49.5.
                        double newSalesPrice = (salesPercentmetroRadioButton.Checked) ? product.SALESPRICE + (product.SALESPRICE * formatter.formatCurrency(salesPrice) / 100) : product.SALESPRICE + formatter.formatCurrency(salesPrice);
                        double newBuyingPrice = (buyingPercentmetroRadioButton.Checked) ? product.BUYINGPRICE + (product.BUYINGPRICE * formatter.formatCurrency(buyingPrice) / 100) : product.BUYINGPRICE + formatter.formatCurrency(buyingPrice);
                        string newBuyingPriceStr = PriceRounded(Math.Round(newBuyingPrice, 2)).ToString(); //Yeni Alış Fiyatı
                        string newSalesPriceStr = PriceRounded(Math.Round(newSalesPrice, 2)).ToString();  //Yeni Satış Fiyatı
                        // Values must follow the column order BARCODE through DIFFERENCE.
                        // updateButton_Click later reads cells by position 0, 2, 4, 5 and 7.
                        basketGridView.Rows.Add(
                            product.BARCODE,                            //Barkodu
                            product.NAME,                               //Ürün Adı
                            Math.Round(product.BUYINGPRICE, 2).ToString(),   //Mevcut Alış Fiyatı
                            (buyingPercentmetroRadioButton.Checked) ? "%" + buyingPrice : "+" + buyingPrice, //Alış Fiyatı Artış Oranı
                            newBuyingPriceStr,                                                     //Yeni Alış Fiyatı
                            Math.Round(product.SALESPRICE, 2).ToString(),                          //Mevcut Satış Fiyatı
                            (salesPercentmetroRadioButton.Checked) ? "%" + salesPrice : "+" + salesPrice,          //Satış Fiyatı Artış Oranı
                            newSalesPriceStr,                                                      //Yeni Satış Fiyatı
                            (formatter.formatCurrency(newSalesPriceStr)) - (formatter.formatCurrency(newBuyingPriceStr))  //Satış/Alış Farkı
                                                                                                                         );

                        // The whole grid is reversed after each added row, so the newest row moves
                        // to the top and the older rows flip order. Example: [B, A] plus C gives
                        // [B, A, C], which becomes [C, A, B].
                        List<DataGridViewRow> items = new List<DataGridViewRow>();

                        items.AddRange(basketGridView.Rows.Cast<DataGridViewRow>());
                        items.Reverse();
                        basketGridView.Rows.Clear();
                        basketGridView.Rows.AddRange(items.ToArray());

                        // Filters and barcode are reset inside the loop. This does not affect the
                        // list already being iterated.
                        basketGridView.ClearSelection();
                        barcodeTextBox.Text = "";
                        catComboBox.SelectedValue = -1;
                        subcatComboBox.SelectedValue = -1;
                        brandComboBox.SelectedValue = -1;
                        barcodeTextBox.Focus();
                    }
                }
                else
                {
                    // The new-product dialog only applies to a barcode entry; filter modes never
                    // reach it.
                    if (mode==0)
                    {
                        AddProductDialogHelper.ShowNewProductDialog(this, barcodeTextBox.Text.Trim());
                        barcodeTextBox.Text = "";
                        barcodeTextBox.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("BasketProductUpdate:addProductButton_Click", "When adding product to basket error = " + ex);
            }
            finally
            {
                // Runs on every exit path, including the early returns, so a progress modal
                // started above always gets its end signal.
                GardatixProgressModal.isLoading = false;
                barcodeTextBox.Focus();

            }
        }

        /// <summary>
        /// Allows digits, control keys, '.', ',' and '-'. The text may hold only one of those three
        /// signs in total, so after "-5" a '.' or ',' is rejected, and a '-' is blocked once a
        /// separator is present. The designer limits the box to 7 characters.
        /// </summary>
        private void salesPriceOrPercentTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar) &&
                (e.KeyChar != '.') && (e.KeyChar != ',') && (e.KeyChar != '-'))
            {
                e.Handled = true;
            }

            if ((e.KeyChar == '.') || (e.KeyChar == ',') || (e.KeyChar == '-'))
            {
                if (((sender as MetroFramework.Controls.MetroTextBox).Text.IndexOf('.') > -1) ||
                    ((sender as MetroFramework.Controls.MetroTextBox).Text.IndexOf(',') > -1) ||
                    ((sender as MetroFramework.Controls.MetroTextBox).Text.IndexOf('-') > -1))
                {
                    e.Handled = true;
                }
            }
        }

        private void deleteProductButton_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Same filter as the sales box but without '-', so a buying increase cannot be typed as
        /// negative. Only one '.' or ',' is allowed.
        /// </summary>
        private void buyingPriceOrPercentTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar) &&
                (e.KeyChar != '.') && (e.KeyChar != ','))
            {
                e.Handled = true;
            }

            if ((e.KeyChar == '.') || (e.KeyChar == ',') )
            {
                if (((sender as MetroFramework.Controls.MetroTextBox).Text.IndexOf('.') > -1) ||
                    ((sender as MetroFramework.Controls.MetroTextBox).Text.IndexOf(',') > -1) )
                {
                    e.Handled = true;
                }
            }
        }

        private void barcodeTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter acts as the Add button, and marking it handled keeps the key out of the text.
            // Escape closes the form through the FormClosing confirmation.
            if (e.KeyChar == (char)Keys.Enter)
            {
                e.Handled = true;
                addProductButton_Click(sender, e);
            }
            else if (e.KeyChar == (char)Keys.Escape)
            {
                e.Handled = true;
                this.Close();
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Needs at least one row and a Yes answer before anything is written.
        /// </summary>
        private void updateButton_Click(object sender, EventArgs e)
        {
            if (basketGridView.Rows.Count == 0)
            {
                barcodeTextBox.Focus();
                return;
            }

            var result = GardatixMessageBox.Show(
                this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Ürünlerin fiyatlarını güncellemek istiyor musunuz?")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")),
                MessageBoxButtons.YesNo, MessageBoxIcon.Information);

            if (result == DialogResult.Yes)
            {
                try
                {
                    if (!bgWorkerProgressBar.IsBusy)
                    {
                        GardatixProgressModal.isLoading = true;
                        bgWorkerProgressBar.RunWorkerAsync();
                    }
                   // Takes a snapshot of every row's cell values in column order, so the loop
                   // reads plain arrays rather than live grid cells.
                   List<object[]> reportItems = basketGridView.Rows.OfType<DataGridViewRow>()
                         .Select(r => r.Cells.OfType<DataGridViewCell>()
                                       .Select(c => c.Value).ToArray()).ToList();

                    Logger.Info("BasketProductUpdate", "UpdateButton ");
                    foreach (object[] items in reportItems)
                    {
                        // Index 0 is the barcode, 2 the current buying price, 4 the new buying
                        // price, 5 the current sales price and 7 the new sales price. The local
                        // edit receives the new sales, new buying and current buying prices. The
                        // server call receives the new prices and, separately, the current ones.
                        dbo.EditProducts(items[0].ToString(), formatter.formatCurrency(items[7].ToString()), formatter.formatCurrency(items[4].ToString()), formatter.formatCurrency(items[2].ToString()));
                        dbo.UpdateProductsServer(new GetUpdateProductListResponse()
                        {
                            BARCODE = items[0].ToString(),
                            SALESPRICE = formatter.formatCurrency(items[7].ToString()),
                            BUYINGPRICE = formatter.formatCurrency(items[4].ToString())
                        }, new BARCODEDIMENSION()
                        {
                            BARCODE = items[0].ToString(),
                            BUYINGPRICE = formatter.formatCurrency(items[2].ToString()),
                            SALESPRICE = formatter.formatCurrency(items[5].ToString())
                        }, 21);
                    }
                    Logger.Info("BasketProductUpdate:updateButton_Click", "Products updated Count:" + reportItems.Count().ToString());

                    // The grid is cleared on success and again in finally. After an exception the
                    // basket is also emptied, while rows processed before the failure have already
                    // been written.
                    basketGridView.Rows.Clear();
                    barcodeTextBox.Focus();


                }
                catch (Exception ex)
                {
                    Logger.Error("Product update during:updateButton_Click ", ex.Message);
                }
                finally
                {
                    basketGridView.Rows.Clear();
                    GardatixProgressModal.isLoading = false;
                    barcodeTextBox.Focus();
                }

            }
        }

        private void basketGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            barcodeTextBox.Focus();
        }

        /// <summary>
        /// ShowDialog blocks this worker thread until the modal closes. Until then IsBusy stays
        /// true, so the IsBusy checks before RunWorkerAsync skip a second start. On failure the
        /// flag is reset and the error is shown to the user.
        /// </summary>
        private void bgWorkerProgressBar_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            GardatixProgressModal ticketSuccessModal = new GardatixProgressModal();
            try
            {
                ticketSuccessModal.ShowDialog();
            }
            catch (Exception ex)
            {

                Logger.Error("Error gardatix progress modal on BasketProductUpdatePage", ex.Message.ToString());
                GardatixProgressModal.isLoading = false;
                GardatixMessageBox.Show(this, ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }


        }

        private void basketGridView_Click(object sender, EventArgs e)
        {
            barcodeTextBox.Focus();
        }

        private void basketGridView_Scroll(object sender, ScrollEventArgs e)
        {
            barcodeTextBox.Focus();
        }

        /// <summary>
        /// Closing with rows still in the basket asks for confirmation. No cancels the close; Yes,
        /// or an empty basket, hands control back to the main page.
        /// </summary>
        private void BasketProductUpdate_FormClosing(object sender, FormClosingEventArgs e)
        {
            if(basketGridView.RowCount>0)
            {
                var result = GardatixMessageBox.Show(
                this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Sepet içerisinde ekli ürün bulunmaktadır. Çıkmak istediğinize emin misiniz?")), TranslateHelper.checkAndTranslate("Uyarı!"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (result == DialogResult.Yes)
                {
                    MainPageNavigator.ShowMainPageAfterChildClose(this);
                }
                else
                {
                    e.Cancel = true;
                    this.barcodeTextBox.Focus();
                }
            }
            else
            {
                MainPageNavigator.ShowMainPageAfterChildClose(this);
            }
            barcodeTextBox.Focus();
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            Logger.Info("BasketProductUpdate", "helpButton_Click used");
            Component.GeneralPages.WpfPageInfoWindow.ShowDialogFromWinForms(
                this,
                TranslateHelper.checkAndTranslate("Yardım"),
                Props.PagesHelper.BasketProductUpdateComment);


            barcodeTextBox.Focus();
        }

        /// <summary>
        /// Opens the item edit dialog with the selected row's barcode and its current new prices,
        /// passing this form along. Without a selection it does nothing.
        /// </summary>
        private void basketGridView_DoubleClick(object sender, EventArgs e)
        {
            if (basketGridView.SelectedRows.Count <= 0)
            {
                return;
            }

            Logger.Info("BasketProductUpdate", "basketGridView_DoubleClick used");
            var basketProductEdit = new BasketProductEditItem(basketGridView.SelectedRows[0].Cells["BARCODE"].Value.ToString().Trim(), basketGridView.SelectedRows[0].Cells["NEWBUYINGPRICE"].Value.ToString().Trim(), basketGridView.SelectedRows[0].Cells["NEWSALESPRICE"].Value.ToString().Trim(), this);
            basketProductEdit.ShowDialog();

            barcodeTextBox.Focus();
        }

        private void notificationPcitureBox_Click(object sender, EventArgs e)
        { 
            
        }

        private void deleteProductButton_Click_1(object sender, EventArgs e)
        {
            Logger.Info("BasketProductUpdate", "deleteProductButton_Click used");
            // Removes the selected row only when its first (barcode) cell is not blank; otherwise
            // it asks the user to pick a row.
            if (basketGridView.SelectedRows.Count > 0 && !basketGridView.SelectedRows[0].Cells[0].Value.ToString().Trim().Equals(""))
            {
                basketGridView.Rows.Remove(basketGridView.SelectedRows[0]);
            }
            else
            {
                GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Lütfen listeden bir ürün seçiniz.")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            barcodeTextBox.Focus();
        }

        private void editProductButton_Click(object sender, EventArgs e)
        {
            Logger.Info("BasketProductUpdate", "editProductButton_Click used");
            // F2 and the edit tile share the double-click path, including its no-selection check.
            basketGridView_DoubleClick(sender, e);
            barcodeTextBox.Focus();
        }

        /// <summary>
        /// Choosing a category clears subcategory and brand, because category takes priority in
        /// addFunction.
        /// </summary>
        private void catComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (catComboBox.SelectedValue.ToString()!="-1")
            {
                subcatComboBox.SelectedValue = -1;
                brandComboBox.SelectedValue = -1;
            }
        }

        private void subcatComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Choosing a subcategory clears only the category, so subcategory and brand can be
            // combined for mode 3.
            if (subcatComboBox.SelectedValue.ToString()!="-1")
            {
                catComboBox.SelectedValue = -1;
            }
        }

        /// <summary>
        /// Typing a barcode clears every filter, so a scanned barcode is never combined with a
        /// filter.
        /// </summary>
        private void barcodeTextBox_TextChanged(object sender, EventArgs e)
        {
            subcatComboBox.SelectedValue = -1;
            catComboBox.SelectedValue = -1;
            brandComboBox.SelectedValue = -1;
        }

        /// <summary>
        /// Opening a filter clears the barcode, so the filter alone decides which products
        /// addFunction loads.
        /// </summary>
        private void subcatComboBox_Click(object sender, EventArgs e)
        {
            barcodeTextBox.Text = "";
        }

        private void catComboBox_Click(object sender, EventArgs e)
        {
            barcodeTextBox.Text = "";
        }

        private void brandComboBox_Click(object sender, EventArgs e)
        {
            barcodeTextBox.Text = "";
        }

        private void brandComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Choosing a brand clears the category but keeps a subcategory, so the two can be
            // combined for mode 3.
            if (catComboBox.SelectedValue.ToString() != "-1")
            {
                catComboBox.SelectedValue = -1;
            }
        }

        private void metroButton1_Click(object sender, EventArgs e)
        {
            // The "Filtreye Göre Getir" button runs the same add path as Enter and the Add button;
            // which filters are set decides what it loads.
            addFunction();
        }
    }
}
