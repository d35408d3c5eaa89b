using MetroFramework.Controls;
using MetroFramework.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.Business;
using MelsaFen.Component.GeneralPages;
using MelsaFen.Data.utils;
using MelsaFen.Model.Api.Response;
using MelsaFen.Props;
using MelsaFen.Properties;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen.Component
{
    public class OnlineProductUpdate : MetroForm
    {

        private int totalUpdatingProduct;
        private List<OnlineMarketProductUpdateResponse> temporaryList;
        private System.ComponentModel.IContainer components;
        private DBOperations dbo = new DBOperations();
        private Panel panel4;
        private int screenHeight = Screen.PrimaryScreen.Bounds.Height;
        private int screenWidth = Screen.PrimaryScreen.Bounds.Width;
        private MetroTile updateButton;
        private Panel panel3;
        private MetroTile editProductButton;
        private MetroCheckBox metroCheckBox1;
        private MetroTile refreshListButton;
        private MetroTile helpButton;
        private MetroGrid productsGridView;
        private DataGridViewCheckBoxColumn SELECTROW;
        private DataGridViewTextBoxColumn BARCODE;
        private DataGridViewTextBoxColumn NAME;
        private DataGridViewTextBoxColumn LASTUPDATEDATE;
        private DataGridViewTextBoxColumn CURRENTSALESPRICE;
        private DataGridViewTextBoxColumn MINSALESPRICE;
        private DataGridViewTextBoxColumn NEWSALESPRICE;
        private DataGridViewTextBoxColumn DIFFERENCE;
        private DataGridViewTextBoxColumn UPDATEMARKETCOUNT;
        private PictureBox notificationPcitureBox;
        private PictureBox pictureBox2;

        public OnlineProductUpdate(bool embedInWpfHost = false)
        {
            InitializeComponent();

            PageConfigurationHelper.SetDefaultConfigs(this);

            // The help button is hidden when the language is Arabic, so the automatic help dialog
            // on Shown then opens from code only.
            if (TranslateHelper.choosenLanguage == "AR")
            {
                helpButton.Visible = false;
            }

            // A standalone window fills the primary screen's working area; when embedded in a WPF
            // host, the host sizes it.
            if (!embedInWpfHost)
            {
                this.Bounds = Screen.PrimaryScreen.WorkingArea;
            }

            var width = Screen.PrimaryScreen.Bounds.Width;
            // The logo is centred on the full primary screen width, not on the form width.
            pictureBox2.Location = new Point((width / 2) - (pictureBox2.Size.Width / 2), pictureBox2.Location.Y);

            // KeyPreview lets the form-level F1, F2, F3 and Escape handlers run while the grid has
            // focus.
            this.KeyPreview = true;

            if (embedInWpfHost)
            {
                ApplyEmbeddedHostTheme();
            }
        }

        /// <summary>
        /// These are fixed dark colours for the embedded host. EnableHeadersVisualStyles is turned
        /// off so the header colours take effect.
        /// </summary>
        private void ApplyEmbeddedHostTheme()
        {
            var backgroundColor = Color.FromArgb(17, 17, 27);
            var panelColor = Color.FromArgb(30, 30, 46);
            var gridColor = Color.FromArgb(24, 24, 37);
            var foreColor = Color.FromArgb(205, 214, 244);
            var selectionColor = Color.FromArgb(69, 71, 90);

            BackColor = backgroundColor;
            Padding = new Padding(8, 8, 8, 8);

            panel3.BackColor = panelColor;
            panel4.BackColor = panelColor;

            productsGridView.BackgroundColor = gridColor;
            productsGridView.GridColor = Color.FromArgb(49, 50, 68);
            productsGridView.DefaultCellStyle.BackColor = gridColor;
            productsGridView.DefaultCellStyle.ForeColor = foreColor;
            productsGridView.DefaultCellStyle.SelectionBackColor = selectionColor;
            productsGridView.DefaultCellStyle.SelectionForeColor = foreColor;
            productsGridView.ColumnHeadersDefaultCellStyle.BackColor = selectionColor;
            productsGridView.ColumnHeadersDefaultCellStyle.ForeColor = foreColor;
            productsGridView.ColumnHeadersDefaultCellStyle.SelectionBackColor = selectionColor;
            productsGridView.ColumnHeadersDefaultCellStyle.SelectionForeColor = foreColor;
            productsGridView.EnableHeadersVisualStyles = false;
            productsGridView.RowsDefaultCellStyle.BackColor = gridColor;
            productsGridView.RowsDefaultCellStyle.ForeColor = foreColor;
        }


        /// <summary>
        /// This is called back by the edit dialog, which receives this form. It writes the edited
        /// price into the selected row and recomputes the difference against the current price.
        /// Parse failures are logged and leave the row partly updated.
        /// </summary>
        public void UpdateSelectedStockListItem(double newSalesPrice)
        {
            try
            {
                if (productsGridView.SelectedRows.Count != 0)
                {
                    var selectedRows = productsGridView.SelectedRows;
                    selectedRows[0].Cells["NEWSALESPRICE"].Value = newSalesPrice;
                    var difference = double.Parse(selectedRows[0].Cells["NEWSALESPRICE"].Value.ToString()) - double.Parse(selectedRows[0].Cells["CURRENTSALESPRICE"].Value.ToString());
                    selectedRows[0].Cells["DIFFERENCE"].Value = difference;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Edit select item error", ex.Message);
            }

        }

        /// <summary>
        /// This is static and takes its own DBOperations, so the Shown handler can call it from a
        /// BackgroundWorker thread. It still writes the shared UpdateDatabaseHelper.updateProducts
        /// state.
        /// </summary>
        static internal List<OnlineMarketProductUpdateResponse> FetchOnlineProductsList(DBOperations db)
        {
            // Only the first company record is used. With none, an empty list is returned, and the
            // grid is emptied and an "all suggestions seen" message follows.
            var company = db.GetAllCompany().FirstOrDefault();
            if (company == null)
            {
                Logger.Error("FetchOnlineProductsList", "Firma kaydı bulunamadı.");
                return new List<OnlineMarketProductUpdateResponse>();
            }

            // This fills UpdateDatabaseHelper.updateProducts, which the next line filters through
            // GetUsedProductList and replaces in place.
            UpdateDatabaseHelper.GetOnlineUpdateProducts(company);
            UpdateDatabaseHelper.updateProducts.PRODUCTLIST = db.GetUsedProductList(UpdateDatabaseHelper.updateProducts.PRODUCTLIST);

            var products = UpdateDatabaseHelper.updateProducts.PRODUCTLIST?.ToList() ?? new List<OnlineMarketProductUpdateResponse>();

            // No more than the first 50 suggestions are ever returned to the screen.
            if (products.Count > 50)
            {
                return products.GetRange(0, 50);
            }

            // A null PRODUCTLIST has already become an empty list on the line above, so callers
            // never receive null.
            return products.Count == 0 ? new List<OnlineMarketProductUpdateResponse>() : products;
        }

        private void refreshList()
        {
            try
            {
                temporaryList = FetchOnlineProductsList(dbo);
                // This logs the size of the full PRODUCTLIST, not the 50-row list that is
                // displayed, so the logged count can be larger than the number of rows shown.
                Logger.Info("OnlineProductUpdate:Recommended items count", (UpdateDatabaseHelper.updateProducts.PRODUCTLIST?.ToList().Count ?? 0).ToString());
                downloadProductList();
            }
            catch (Exception ex)
            {
                Logger.Error(":OnlineProductUpdate", ex.Message);
                // isLoading is also cleared in the finally block; it is reset here before the
                // message box so the progress modal is not left up behind it.
                GardatixProgressModal.isLoading = false;
                GardatixMessageBox.Show(this, "Ex: " + ex.ToString(), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), null), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            finally
            {
                GardatixProgressModal.isLoading = false;
            }
        }

        private void downloadProductList()
        {
            try
            {
                productsGridView.Rows.Clear();
                // A throwaway row with one value per column is added so it can be cloned as a
                // template with the full cell set; it is cleared again at once, so the grid never
                // shows it.
                productsGridView.Rows.Add(1, 2, 3, 4, 5, 6, 7, 8, 9);

                DataGridViewRow cloneRow = (DataGridViewRow)productsGridView.Rows[0].Clone();
                productsGridView.Rows.Clear();

                var rowList = new List<DataGridViewRow>();

                // A null PRODUCTLIST leaves the grid empty and skips the empty-list message below.
                if (UpdateDatabaseHelper.updateProducts.PRODUCTLIST == null)
                {
                    return;
                }

                foreach (var item in temporaryList)
                {
                    DataGridViewRow newRow = (DataGridViewRow)cloneRow.Clone();
                    newRow.Cells[productsGridView.Columns["BARCODE"].Index].Value = item.BARCODE;
                    newRow.Cells[productsGridView.Columns["NAME"].Index].Value = item.NAME;
                    newRow.Cells[productsGridView.Columns["LASTUPDATEDATE"].Index].Value = item.UPDATEDDATE.ToString("dd.MM.yyyy HH:mm:ss");
                    newRow.Cells[productsGridView.Columns["CURRENTSALESPRICE"].Index].Value = item.CURRENTSALESPRICE;
                    newRow.Cells[productsGridView.Columns["MINSALESPRICE"].Index].Value = item.MINSALESPRICE;
                    // Rounds the suggestion to the nearest quarter, with ties going to the even
                    // quarter. For example, 12.37 * 4 = 49.48 rounds to 49, and 49 / 4 = 12.25. A
                    // value of 12.125 * 4 = 48.5 rounds to 48, giving 12.00.
                    newRow.Cells[productsGridView.Columns["NEWSALESPRICE"].Index].Value = Math.Round(item.NEWVALUE * 4, MidpointRounding.ToEven) / 4;
                    newRow.Cells[productsGridView.Columns["DIFFERENCE"].Index].Value = Math.Round(item.NEWVALUE - item.CURRENTSALESPRICE, 2);
                    newRow.Cells[productsGridView.Columns["UPDATEMARKETCOUNT"].Index].Value = "%" + Math.Ceiling(item.BARCODERATE).ToString();

                    rowList.Add(newRow);
                }

                // Rows are added in reverse order, so the last product in temporaryList appears at
                // the top of the grid.
                productsGridView.Rows.AddRange(rowList.Reverse<DataGridViewRow>().ToArray());
                productsGridView.ClearSelection();

                if (temporaryList.Count == 0)
                {
                    GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Tüm fiyat önerilerini gördünüz. Lütfen bir süre bekleyip daha sonra tekrar deneyiniz."), null), string.Format(TranslateHelper.checkAndTranslate("Bilgi!"), null), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("OnlineProductUpdate:downloadProductList", ex.Message);
            }
            finally
            {
                GardatixProgressModal.isLoading = false;
            }
        }

        private bool CheckSelectProduct()
        {
            List<object[]> dataArray = productsGridView.Rows.OfType<DataGridViewRow>().Select(r => r.Cells.OfType<DataGridViewCell>().Select(c => c.Value).ToArray()).ToList();
            int i = -1;
            foreach (Object[] dataRow in dataArray)
            {
                i++;
                // FormattedValue is cast to bool, so this assumes every row's first cell is a
                // checkbox cell. Rows whose first raw value is null are skipped before the cast.
                if (dataRow[0] != null && (bool)productsGridView.Rows[i].Cells[0].FormattedValue)
                {
                    return true;
                }
            }

            GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("Listenin solunda bulunan kutucuklardan ürün seçmeniz gerekmektedir!"), null), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), null), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return false;
        }

        private void updateButton_Click(object sender, EventArgs e)
        {
            // With an empty grid, nothing is confirmed or saved; only focus moves to the grid.
            if (productsGridView.Rows.Count == 0)
            {
                productsGridView.Focus();
                return;
            }

            if (!CheckSelectProduct())
            {
                return;
            }

            // The count in the question comes from totalUpdatingProduct, which is kept by the
            // click and select-all handlers, not recounted from the grid.
            if (GardatixMessageBox.Show(this, "\n\n" + string.Format(TranslateHelper.checkAndTranslate("{0} adet seçilen ürünün fiyatını güncellemek istiyor musunuz?"), totalUpdatingProduct), string.Format(TranslateHelper.checkAndTranslate("Güncelleme!")), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, false) == DialogResult.Yes)
            {
                GardatixProgressModal.isLoading = true;
                GardatixProgressModal loading = new GardatixProgressModal();
                loading.Show(this);
                try
                {
                    var productList = productsGridView.Rows.OfType<DataGridViewRow>().Select(r => r.Cells.OfType<DataGridViewCell>().Select(c => c.Value).ToArray()).ToList();

                    Logger.Info("BasketProductUpdate", "UpdateButton ");
                    int number = -1;
                    foreach (Object[] dataRow in productList)
                    {
                        // number is the grid index of dataRow, so the row that is saved is the
                        // row that is coloured and reset below.
                        ++number;
                        // Only ticked rows whose suggested price text differs from the current
                        // price text are saved. The comparison uses the ToString forms of cell 6
                        // and cell 4, so 12 and 12.0 stored as different types would count as a
                        // change.
                        if (Convert.ToBoolean(dataRow[0]) && dataRow[6].ToString() != dataRow[4].ToString())
                        {
                            // Cells are read by position: 0 is the tick, 1 the barcode, 4 the
                            // current price and 6 the new price. Reordering the grid columns in
                            // the designer would shift these indexes.
                            dbo.EditProducts(dataRow[1].ToString(), Double.Parse(dataRow[6].ToString()), 0, 0);
                            // The server report carries the new price as the update and the
                            // current price from cell 4 as the previous value. Both are parsed
                            // with the current culture.
                            dbo.UpdateProductsServer(new GetUpdateProductListResponse() { BARCODE = dataRow[1].ToString(), SALESPRICE = Double.Parse(dataRow[6].ToString()) }, new BARCODEDIMENSION() { BARCODE = dataRow[1].ToString(), SALESPRICE = double.Parse(dataRow[4].ToString()) }, 22);
                        }
                        if ((bool)productsGridView.Rows[number].Cells[0].FormattedValue == true)
                        {
                            productsGridView.Rows[number].Cells[0].Value = false;
                            productsGridView.Rows[number].DefaultCellStyle.BackColor = Color.LightGreen;
                            productsGridView.Rows[number].Cells[4].Value = productsGridView.Rows[number].Cells[6].Value;
                            productsGridView.Rows[number].Cells[7].Value = (double)productsGridView.Rows[number].Cells[6].Value - (double)productsGridView.Rows[number].Cells[6].Value;
                            productsGridView.Rows[number].Cells[3].Value = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
                            productsGridView.ClearSelection();
                            // Once a row has been applied, the running selection count is reset.
                            totalUpdatingProduct = 0;
                        }
                    }
                    Logger.Info("OnlineProductUpdate:updateButton_Click", "Online product update Count:" + productList.Count.ToString());
                    productsGridView.Focus();
                }
                catch (Exception ex)
                {
                    Logger.Error("Online product update during:updateButton_Click ", ex.Message);
                    // Released before the message box, as in refreshList, so the modal is not left up.
                    GardatixProgressModal.isLoading = false;
                    GardatixMessageBox.Show(this, "Ex: " + ex.ToString(), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), null), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                finally
                {
                    GardatixProgressModal.isLoading = false;
                    productsGridView.Focus();
                }
            }
        }

        private void OnlineProductUpdate_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The main page is shown again whenever this form closes, including on Escape.
            MainPageNavigator.ShowMainPageAfterChildClose(this);
        }

        private void productsGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex == 0)
            {
                DataGridViewRow currentRow = productsGridView.Rows[e.RowIndex];
                // EditedFormattedValue holds the checkbox state before this click is applied. If
                // it is already ticked, the click unticks it and the counter goes down; otherwise
                // the counter goes up. The column is ReadOnly, so the toggle is written by hand on
                // the next line.
                if (Convert.ToBoolean(currentRow.Cells["SELECTROW"].EditedFormattedValue))
                {
                    totalUpdatingProduct--;
                }
                else
                {
                    totalUpdatingProduct = totalUpdatingProduct + 1;
                }
                currentRow.Cells["SELECTROW"].Value = !Convert.ToBoolean(currentRow.Cells["SELECTROW"].EditedFormattedValue);

                Convert.ToBoolean(currentRow.Cells["SELECTROW"].Value);
            }
        }

        private void productsGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
        }

        private void editProductButton_Click(object sender, EventArgs e)
        {
            Logger.Info("OnlineProductUpdate", "editProductButton_Click used");
            productsGridView_DoubleClick(null, null);
            productsGridView.Focus();
        }

        private void productsGridView_DoubleClick(object sender, EventArgs e)
        {
            if (productsGridView.SelectedRows.Count > 0)
            {
                Logger.Info("BasketProductUpdate", "basketGridView_DoubleClick used");
                // The edit dialog is opened with the selected row's name, barcode and suggested
                // price as trimmed strings. It is modal, so the selection cannot change until it
                // closes.
                ProductUpdate.OnlineProductUpdateEditItem onlineProductUpdateEditItemForm = new ProductUpdate.OnlineProductUpdateEditItem(productsGridView.SelectedRows[0].Cells["NAME"].Value.ToString().Trim(), productsGridView.SelectedRows[0].Cells["BARCODE"].Value.ToString().Trim(), productsGridView.SelectedRows[0].Cells["NEWSALESPRICE"].Value.ToString().Trim(), this);
                onlineProductUpdateEditItemForm.ShowDialog();
                productsGridView.Focus();

            }
        }

        private void metroCheckBox1_CheckedChanged(object sender, EventArgs e)
        {
            totalUpdatingProduct = 0;
            foreach (DataGridViewRow row in productsGridView.Rows)
            {
                // While checked, the counter ends at Rows.Count; while unchecked, it stays 0.
                totalUpdatingProduct = metroCheckBox1.Checked ? totalUpdatingProduct + 1 : 0;
                DataGridViewCheckBoxCell chkValue = (DataGridViewCheckBoxCell)row.Cells[0];
                chkValue.Value = metroCheckBox1.Checked;
                chkValue.Style.ForeColor = Color.Green;
                // The first row is reselected on each pass so the edit action has a target after
                // select-all.
                if (productsGridView.Rows.Count > 0)
                {
                    productsGridView.Rows[0].Selected = true;
                }
            }
        }

        private void OnlineProductUpdate_KeyDown(object sender, KeyEventArgs e)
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
                refreshList();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        private void refreshListButton_Click(object sender, EventArgs e)
        {
            refreshList();
            // The counter is reset after the reload. Unchecking the select-all box triggers its
            // handler, which clears every row's tick.
            totalUpdatingProduct = 0;
            if (metroCheckBox1.Checked)
            {
                metroCheckBox1.Checked = false;
            }
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            Logger.Info("OnlineProductPage", "helpButton_Click used");
            WpfPageInfoWindow.ShowDialogFromWinForms(this, TranslateHelper.checkAndTranslate("Yardım"), PagesHelper.OnlineProductUpdateComment);
        }

        private void OnlineProductUpdate_Shown(object sender, EventArgs e)
        {
            // The static isLoading flag is set before the modal opens and is cleared in the
            // completion handler's finally block, even when loading fails.
            GardatixProgressModal.isLoading = true;
            GardatixProgressModal loading = new GardatixProgressModal();
            loading.Show(this);

            var loadWorker = new BackgroundWorker();
            loadWorker.DoWork += (s, args) =>
            {
                // A separate DBOperations is created because this code runs on a worker thread
                // rather than using the form's dbo.
                var db = new DBOperations();
                args.Result = FetchOnlineProductsList(db);
            };
            loadWorker.RunWorkerCompleted += (s, args) =>
            {
                try
                {
                    if (args.Error != null)
                    {
                        Logger.Error(":OnlineProductUpdate:InitialLoad", args.Error.Message);
                        GardatixMessageBox.Show(this, "Ex: " + args.Error?.ToString(), string.Format(TranslateHelper.checkAndTranslate("Uyarı!"), null), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    }

                    // A null or unexpected Result is treated as an empty list, so
                    // downloadProductList still runs and shows the empty-list message.
                    temporaryList = args.Result as List<OnlineMarketProductUpdateResponse> ?? new List<OnlineMarketProductUpdateResponse>();
                    Logger.Info("OnlineProductUpdate:Recommended items count", (UpdateDatabaseHelper.updateProducts.PRODUCTLIST?.ToList().Count ?? 0).ToString());
                    downloadProductList();
                }
                finally
                {
                    GardatixProgressModal.isLoading = false;
                }

                // The help dialog is opened only after the grid is filled. A stored count of 1 to
                // 9 shows it again and increments the count, so it appears on about the first ten
                // visits. Any value of 10 or more, or text that does not parse, stops it.
                try
                {
                    var helpLiteral = dbo.GetSetting("ONLINEPRODUCTUPDATE");
                    // An empty setting is treated as the first visit: the count starts at 1 and
                    // help is shown.
                    if (helpLiteral == "")
                    {
                        dbo.UpdateSetting("ONLINEPRODUCTUPDATE", "1");
                        helpButton_Click(sender, e);
                    }
                    else
                    {
                        if (Int32.TryParse(helpLiteral, out int helpCount) && helpCount < 10)
                        {
                            dbo.UpdateSetting("ONLINEPRODUCTUPDATE", (helpCount + 1).ToString());
                            helpButton_Click(sender, e);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("OnlineProductUpdate:HelpDialog", ex.Message);
                }

                // The worker is disposed inside its own completion handler, after all UI work on
                // the loaded data is done.
                loadWorker.Dispose();
            };

            loadWorker.RunWorkerAsync();
        }

        private void OnlineProductUpdate_Load(object sender, EventArgs e)
        {
            notificationPcitureBox.Visible = false;

            //Dil uygulamasını yap.
            TranslateHelper.Translate(Controls);
            // Controls inside the panels are translated separately; the top-level call covers only
            // the form's direct children.
            TranslateHelper.Translate(panel3.Controls);
            TranslateHelper.Translate(panel4.Controls);
        }

        private void notificationPcitureBox_Click(object sender, EventArgs e)
        {

        }

        #region Kod
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OnlineProductUpdate));
            this.panel4 = new System.Windows.Forms.Panel();
            this.refreshListButton = new MetroFramework.Controls.MetroTile();
            this.metroCheckBox1 = new MetroFramework.Controls.MetroCheckBox();
            this.editProductButton = new MetroFramework.Controls.MetroTile();
            this.updateButton = new MetroFramework.Controls.MetroTile();
            this.panel3 = new System.Windows.Forms.Panel();
            this.productsGridView = new MetroFramework.Controls.MetroGrid();
            this.SELECTROW = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.BARCODE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NAME = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LASTUPDATEDATE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CURRENTSALESPRICE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.MINSALESPRICE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NEWSALESPRICE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DIFFERENCE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.UPDATEMARKETCOUNT = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.helpButton = new MetroFramework.Controls.MetroTile();
            this.notificationPcitureBox = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.panel4.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.productsGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.notificationPcitureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // panel4
            // 
            this.panel4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel4.BackColor = System.Drawing.Color.White;
            this.panel4.Controls.Add(this.refreshListButton);
            this.panel4.Controls.Add(this.metroCheckBox1);
            this.panel4.Controls.Add(this.editProductButton);
            this.panel4.Controls.Add(this.updateButton);
            this.panel4.Location = new System.Drawing.Point(11, 47);
            this.panel4.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(1343, 149);
            this.panel4.TabIndex = 25;
            // 
            // refreshListButton
            // 
            this.refreshListButton.ActiveControl = null;
            this.refreshListButton.Location = new System.Drawing.Point(205, 9);
            this.refreshListButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.refreshListButton.Name = "refreshListButton";
            this.refreshListButton.Size = new System.Drawing.Size(176, 114);
            this.refreshListButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.refreshListButton.TabIndex = 69;
            this.refreshListButton.Text = "Listeyi Yenile [F3]";
            this.refreshListButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.refreshListButton.TileImage = global::MelsaFen.Properties.Resources.real_timex64;
            this.refreshListButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.refreshListButton.UseCustomBackColor = true;
            this.refreshListButton.UseCustomForeColor = true;
            this.refreshListButton.UseSelectable = true;
            this.refreshListButton.UseTileImage = true;
            this.refreshListButton.Click += new System.EventHandler(this.refreshListButton_Click);
            // 
            // metroCheckBox1
            // 
            this.metroCheckBox1.AutoSize = true;
            this.metroCheckBox1.Location = new System.Drawing.Point(9, 129);
            this.metroCheckBox1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.metroCheckBox1.Name = "metroCheckBox1";
            this.metroCheckBox1.Size = new System.Drawing.Size(57, 17);
            this.metroCheckBox1.TabIndex = 0;
            this.metroCheckBox1.Text = "Hepsi";
            this.metroCheckBox1.UseSelectable = true;
            this.metroCheckBox1.CheckedChanged += new System.EventHandler(this.metroCheckBox1_CheckedChanged);
            // 
            // editProductButton
            // 
            this.editProductButton.ActiveControl = null;
            this.editProductButton.Location = new System.Drawing.Point(20, 9);
            this.editProductButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.editProductButton.Name = "editProductButton";
            this.editProductButton.Size = new System.Drawing.Size(177, 114);
            this.editProductButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.editProductButton.TabIndex = 68;
            this.editProductButton.Text = "Ürün Düzenle [F2]";
            this.editProductButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.editProductButton.TileImage = global::MelsaFen.Properties.Resources.productEdit;
            this.editProductButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.editProductButton.UseCustomBackColor = true;
            this.editProductButton.UseCustomForeColor = true;
            this.editProductButton.UseSelectable = true;
            this.editProductButton.UseTileImage = true;
            this.editProductButton.Click += new System.EventHandler(this.editProductButton_Click);
            // 
            // updateButton
            // 
            this.updateButton.ActiveControl = null;
            this.updateButton.Location = new System.Drawing.Point(389, 9);
            this.updateButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.updateButton.Name = "updateButton";
            this.updateButton.Size = new System.Drawing.Size(187, 114);
            this.updateButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.updateButton.TabIndex = 11;
            this.updateButton.Text = "Güncelle [F1]";
            this.updateButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.updateButton.TileImage = global::MelsaFen.Properties.Resources.tick;
            this.updateButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.updateButton.UseCustomBackColor = true;
            this.updateButton.UseCustomForeColor = true;
            this.updateButton.UseSelectable = true;
            this.updateButton.UseTileImage = true;
            this.updateButton.Click += new System.EventHandler(this.updateButton_Click);
            // 
            // panel3
            // 
            this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel3.Controls.Add(this.productsGridView);
            this.panel3.Location = new System.Drawing.Point(11, 203);
            this.panel3.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(1341, 620);
            this.panel3.TabIndex = 26;
            // 
            // productsGridView
            // 
            this.productsGridView.AllowUserToAddRows = false;
            this.productsGridView.AllowUserToDeleteRows = false;
            this.productsGridView.AllowUserToOrderColumns = true;
            this.productsGridView.AllowUserToResizeRows = false;
            this.productsGridView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.productsGridView.BackgroundColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.productsGridView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.productsGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.productsGridView.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
            this.productsGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Sunken;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(0, 174, 219);
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.FromArgb(17, 17, 17);
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.productsGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.productsGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.productsGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.SELECTROW,
            this.BARCODE,
            this.NAME,
            this.LASTUPDATEDATE,
            this.CURRENTSALESPRICE,
            this.MINSALESPRICE,
            this.NEWSALESPRICE,
            this.DIFFERENCE,
            this.UPDATEMARKETCOUNT});
            this.productsGridView.Cursor = System.Windows.Forms.Cursors.Default;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            dataGridViewCellStyle2.ForeColor = System.Drawing.Color.FromArgb(136, 136, 136);
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.Color.FromArgb(17, 17, 17);
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.productsGridView.DefaultCellStyle = dataGridViewCellStyle2;
            this.productsGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.productsGridView.EnableHeadersVisualStyles = false;
            this.productsGridView.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.productsGridView.GridColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.productsGridView.Location = new System.Drawing.Point(0, 0);
            this.productsGridView.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.productsGridView.MultiSelect = false;
            this.productsGridView.Name = "productsGridView";
            this.productsGridView.ReadOnly = true;
            this.productsGridView.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.FromArgb(0, 174, 219);
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            dataGridViewCellStyle3.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.Color.FromArgb(17, 17, 17);
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.productsGridView.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.productsGridView.RowHeadersVisible = false;
            this.productsGridView.RowHeadersWidth = 51;
            this.productsGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            dataGridViewCellStyle4.ForeColor = System.Drawing.Color.Black;
            this.productsGridView.RowsDefaultCellStyle = dataGridViewCellStyle4;
            this.productsGridView.RowTemplate.DividerHeight = 1;
            this.productsGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.productsGridView.Size = new System.Drawing.Size(1341, 620);
            this.productsGridView.TabIndex = 18;
            this.productsGridView.UseCustomBackColor = true;
            this.productsGridView.UseCustomForeColor = true;
            this.productsGridView.UseStyleColors = true;
            this.productsGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.productsGridView_CellContentClick);
            this.productsGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.productsGridView_CellValueChanged);
            this.productsGridView.DoubleClick += new System.EventHandler(this.productsGridView_DoubleClick);
            // 
            // SELECTROW
            // 
            this.SELECTROW.DataPropertyName = "SELECTROW";
            this.SELECTROW.HeaderText = "ÜRÜN SEÇ";
            this.SELECTROW.MinimumWidth = 6;
            this.SELECTROW.Name = "SELECTROW";
            this.SELECTROW.ReadOnly = true;
            this.SELECTROW.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.SELECTROW.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.SELECTROW.Width = 125;
            // 
            // BARCODE
            // 
            this.BARCODE.DataPropertyName = "BARCODE";
            this.BARCODE.HeaderText = "BARKODU";
            this.BARCODE.MinimumWidth = 120;
            this.BARCODE.Name = "BARCODE";
            this.BARCODE.ReadOnly = true;
            this.BARCODE.Width = 130;
            // 
            // NAME
            // 
            this.NAME.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.NAME.DataPropertyName = "NAME";
            this.NAME.HeaderText = "ÜRÜN ADI";
            this.NAME.MinimumWidth = 160;
            this.NAME.Name = "NAME";
            this.NAME.ReadOnly = true;
            // 
            // LASTUPDATEDATE
            // 
            this.LASTUPDATEDATE.DataPropertyName = "LASTUPDATEDATE";
            this.LASTUPDATEDATE.HeaderText = "MEVCUT SON GÜNCELLEME TARİHİ";
            this.LASTUPDATEDATE.MinimumWidth = 120;
            this.LASTUPDATEDATE.Name = "LASTUPDATEDATE";
            this.LASTUPDATEDATE.ReadOnly = true;
            this.LASTUPDATEDATE.Width = 200;
            // 
            // CURRENTSALESPRICE
            // 
            this.CURRENTSALESPRICE.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.CURRENTSALESPRICE.DataPropertyName = "CURRENTSALESPRICE";
            this.CURRENTSALESPRICE.HeaderText = "MEVCUT SATIŞ FİYATI";
            this.CURRENTSALESPRICE.MinimumWidth = 100;
            this.CURRENTSALESPRICE.Name = "CURRENTSALESPRICE";
            this.CURRENTSALESPRICE.ReadOnly = true;
            this.CURRENTSALESPRICE.Width = 125;
            // 
            // MINSALESPRICE
            // 
            this.MINSALESPRICE.HeaderText = "MİNİMUM SATIŞ FİYATI";
            this.MINSALESPRICE.MinimumWidth = 6;
            this.MINSALESPRICE.Name = "MINSALESPRICE";
            this.MINSALESPRICE.ReadOnly = true;
            this.MINSALESPRICE.Width = 125;
            // 
            // NEWSALESPRICE
            // 
            this.NEWSALESPRICE.DataPropertyName = "NEWSALESPRICE";
            this.NEWSALESPRICE.HeaderText = "FİYAT ÖNERİSİ";
            this.NEWSALESPRICE.MinimumWidth = 100;
            this.NEWSALESPRICE.Name = "NEWSALESPRICE";
            this.NEWSALESPRICE.ReadOnly = true;
            this.NEWSALESPRICE.Width = 125;
            // 
            // DIFFERENCE
            // 
            this.DIFFERENCE.DataPropertyName = "DIFFERENCE";
            this.DIFFERENCE.HeaderText = "FİYAT FARKI";
            this.DIFFERENCE.MinimumWidth = 100;
            this.DIFFERENCE.Name = "DIFFERENCE";
            this.DIFFERENCE.ReadOnly = true;
            this.DIFFERENCE.Width = 125;
            // 
            // UPDATEMARKETCOUNT
            // 
            this.UPDATEMARKETCOUNT.HeaderText = "GÜNCELLEYEN MARKET ORANI";
            this.UPDATEMARKETCOUNT.MinimumWidth = 6;
            this.UPDATEMARKETCOUNT.Name = "UPDATEMARKETCOUNT";
            this.UPDATEMARKETCOUNT.ReadOnly = true;
            this.UPDATEMARKETCOUNT.Width = 125;
            // 
            // helpButton
            // 
            this.helpButton.ActiveControl = null;
            this.helpButton.Location = new System.Drawing.Point(4, 6);
            this.helpButton.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new System.Drawing.Size(39, 36);
            this.helpButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.helpButton.TabIndex = 70;
            this.helpButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.helpButton.TileImage = global::MelsaFen.Properties.Resources.question;
            this.helpButton.TileImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.helpButton.UseCustomBackColor = true;
            this.helpButton.UseCustomForeColor = true;
            this.helpButton.UseSelectable = true;
            this.helpButton.UseTileImage = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // notificationPcitureBox
            // 
            this.notificationPcitureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.notificationPcitureBox.Image = global::MelsaFen.Properties.Resources.alarmnotification;
            this.notificationPcitureBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.notificationPcitureBox.Location = new System.Drawing.Point(1236, 7);
            this.notificationPcitureBox.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.notificationPcitureBox.Name = "notificationPcitureBox";
            this.notificationPcitureBox.Size = new System.Drawing.Size(43, 28);
            this.notificationPcitureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.notificationPcitureBox.TabIndex = 71;
            this.notificationPcitureBox.TabStop = false;
            this.notificationPcitureBox.Visible = false;
            this.notificationPcitureBox.Click += new System.EventHandler(this.notificationPcitureBox_Click);
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox2.Location = new System.Drawing.Point(623, 7);
            this.pictureBox2.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(152, 28);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox2.TabIndex = 72;
            this.pictureBox2.TabStop = false;
            // 
            // OnlineProductUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1365, 837);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.notificationPcitureBox);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel4);
            this.DisplayHeader = false;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Movable = false;
            this.Name = "OnlineProductUpdate";
            this.Padding = new System.Windows.Forms.Padding(27, 37, 27, 25);
            this.Resizable = false;
            this.Text = "Online Ürün Güncelleme";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnlineProductUpdate_FormClosing);
            this.Load += new System.EventHandler(this.OnlineProductUpdate_Load);
            this.Shown += new System.EventHandler(this.OnlineProductUpdate_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnlineProductUpdate_KeyDown);
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.productsGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.notificationPcitureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
