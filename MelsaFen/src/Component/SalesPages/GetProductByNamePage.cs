/*
 * Lets the user search products by name, pick one from a grid, and hand back its barcode through
 * the static selectedBarcode field. A search can start from the button, F1 or Enter. It needs at
 * least three trimmed characters and passes the upper-cased term to DBOperations.GetProductByName.
 * Picking a row with the add button or a double-click stores its barcode, logs the search term,
 * barcode and name, then closes the form. Escape closes the form without picking anything.
 */
using MetroFramework.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.Properties;

namespace MelsaFen.Component.SalesPages
{
    public class GetProductByNamePage : MetroFramework.Forms.MetroForm
    {
        private System.ComponentModel.IContainer components;
        private GroupBox groupFilter;
        private MetroTextBox searchTextBox;
        private MetroTile searchButton;
        private MetroGrid productGrid;
        private MetroLabel warningLabel;
        private MetroTile addToCartButton;
        private DataGridViewTextBoxColumn BARCODE;
        private DataGridViewTextBoxColumn NAME;
        private DataGridViewTextBoxColumn QUANTITY;
        private DataGridViewTextBoxColumn BUYINGPRICE;
        private DataGridViewTextBoxColumn SALESPRICE;
        private DataGridViewTextBoxColumn UPDATEDDATE;
        private MetroLabel metroLabel1;
        private MetroLabel metroLabel2;

        /// <summary>
        /// Static, so it can still be read after this form instance closes; holds the trimmed
        /// barcode of the row picked in addToCartButton_Click.
        /// </summary>
        public static string selectedBarcode = "";
        private DBOperations dbo = new DBOperations();
        /// <summary>
        /// Trimmed search term in its original case from the last accepted search; it is used in
        /// the log entry when a product is picked.
        /// </summary>
        private string lastSearchedValue = "";

        public GetProductByNamePage()
        {
            InitializeComponent();
            Icon = new System.Drawing.Icon("MelsaFen.ico");
            // With KeyPreview on, the form's KeyDown sees keys before the focused text box does,
            // so Enter typed in the search box runs a search.
            KeyPreview = true;
        }

        private void GetProductByNamePage_Load(object sender, EventArgs e)
        {
            utils.TranslateHelper.Translate(Controls, this);
            utils.TranslateHelper.Translate(groupFilter.Controls, null);
            searchTextBox.Focus();
        }

        private void GetProductByNamePage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
            else if (e.KeyCode == Keys.F1)
            {
                searchButton_Click(sender, e);
            }
            else if (e.KeyCode == Keys.Enter)
            {
                searchButton_Click(sender, e);
            }
        }

        private void searchButton_Click(object sender, EventArgs e)
        {
            if (searchTextBox.Text.Trim() == "" || searchTextBox.Text.Trim() == null) return;
            // Example: "ek" shows the warning and stops, while "ekm" goes on to the query.
            if (searchTextBox.Text.Trim().Length < 3)
            {
                utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + string.Format(utils.TranslateHelper.checkAndTranslate("Ürün adı ile aramayı kullanabilmek için minimum 3 harf yazmalısınız.")), utils.TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                return;
            }
            lastSearchedValue = searchTextBox.Text.Trim();
            Business.Logger.Info("GetProductByNamePage:SearchedValue", searchTextBox.Text.Trim());
            // The query gets the upper-cased term, while lastSearchedValue keeps the case the user
            // typed.
            updateListView(searchTextBox.Text.Trim().ToUpper());
        }

        private void updateListView(string name)
        {
            // Adds a dummy row only to clone it as a template with one cell per column, then
            // clears it so it never shows.
            productGrid.Rows.Clear();
            productGrid.Rows.Add(1, 2, 3, 4, 5, 6);
            DataGridViewRow rowTemplate = (DataGridViewRow)productGrid.Rows[0].Clone();
            productGrid.Rows.Clear();
            List<DataGridViewRow> addList = new List<DataGridViewRow>();
            var results = dbo.GetProductByName(name).ToArray();
            // On no matches the grid has already been cleared, so it stays empty after the
            // warning.
            if (results == null || results.Length == 0)
            {
                utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + string.Format(utils.TranslateHelper.checkAndTranslate("Aranan özelliklerle eşleşen ürün bulunamadı!")), utils.TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                searchTextBox.Focus();
                return;
            }
            foreach (var result in results)
            {
                // Cell indices follow the column order set in InitializeComponent: barcode, name,
                // stock, buying price, sales price, updated date.
                DataGridViewRow row = (DataGridViewRow)rowTemplate.Clone();
                row.Cells[0].Value = result.BARCODE;
                row.Cells[1].Value = result.NAME;
                row.Cells[2].Value = result.QUANTITY;
                row.Cells[3].Value = result.BUYINGPRICE;
                row.Cells[4].Value = result.SALESPRICE;
                row.Cells[5].Value = result.UPDATEDDATE;
                addList.Add(row);
            }
            productGrid.Rows.AddRange(addList.ToArray());
            // Adding rows can select the first one, so it is deselected here; the add handler then
            // needs a row picked by the user.
            if (productGrid.Rows.Count > 0) productGrid.Rows[0].Selected = false;
        }

        private void addToCartButton_Click(object sender, EventArgs e)
        {
            // An empty grid means there is nothing to pick, so it returns without a message.
            if (productGrid.Rows.Count == 0) return;
            if (productGrid.SelectedRows.Count == 0)
            {
                utils.GardatixMessageBox.GardatixMessageBox.Show(this, "\n\n" + string.Format(utils.TranslateHelper.checkAndTranslate("Sepete eklenecek ürün seçilmemiş. Lütfen aşağıdaki tablodan seçtikten sonra tekrar deneyiniz.")), utils.TranslateHelper.checkAndTranslate("Uyarı!"), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
                return;
            }
            // MultiSelect is off and SelectionMode is full row, so SelectedRows[0] is the single
            // picked row and cell 0 is its barcode.
            selectedBarcode = productGrid.SelectedRows[0].Cells[0].Value.ToString().Trim();
            string productName = productGrid.SelectedRows[0].Cells[1].Value.ToString().Trim();
            // Example: a 300-character name is cut to its first 250 characters before logging.
            productName = productName.Length > 250 ? productName.Substring(0, 250) : productName;
            Business.Logger.Info("GetProductByNamePage:AddedValue", lastSearchedValue + "-" + selectedBarcode + "-" + productName);
            Close();
        }

        private void productGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Runs the same checks and close path as the add button.
            addToCartButton_Click(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The search box has a MaxLength of 20, so accepted terms are 3 to 20 characters long.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle columnHeadersStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle rowHeadersStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle rowsDefaultStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle nameColumnStyle = new DataGridViewCellStyle();
            groupFilter = new GroupBox();
            searchTextBox = new MetroTextBox();
            searchButton = new MetroTile();
            productGrid = new MetroGrid();
            BARCODE = new DataGridViewTextBoxColumn();
            NAME = new DataGridViewTextBoxColumn();
            QUANTITY = new DataGridViewTextBoxColumn();
            BUYINGPRICE = new DataGridViewTextBoxColumn();
            SALESPRICE = new DataGridViewTextBoxColumn();
            UPDATEDDATE = new DataGridViewTextBoxColumn();
            warningLabel = new MetroLabel();
            addToCartButton = new MetroTile();
            metroLabel1 = new MetroLabel();
            metroLabel2 = new MetroLabel();
            groupFilter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)productGrid).BeginInit();
            SuspendLayout();
            // 
            // groupFilter
            // 
            groupFilter.BackColor = System.Drawing.Color.White;
            groupFilter.Controls.Add(searchTextBox);
            groupFilter.Controls.Add(searchButton);
            groupFilter.Font = new System.Drawing.Font("Segoe UI", 9.75f, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
            groupFilter.ForeColor = System.Drawing.SystemColors.MenuText;
            groupFilter.Location = new System.Drawing.Point(666, 24);
            groupFilter.Margin = new Padding(2);
            groupFilter.Name = "groupFilter";
            groupFilter.Padding = new Padding(2);
            groupFilter.Size = new System.Drawing.Size(353, 104);
            groupFilter.TabIndex = 0;
            groupFilter.TabStop = false;
            groupFilter.Text = "Filtreleme";
            // 
            // searchTextBox
            // 
            searchTextBox.CustomButton.Image = null;
            searchTextBox.CustomButton.Location = new System.Drawing.Point(183, 1);
            searchTextBox.CustomButton.Name = "";
            searchTextBox.CustomButton.Size = new System.Drawing.Size(27, 27);
            searchTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            searchTextBox.CustomButton.TabIndex = 1;
            searchTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            searchTextBox.CustomButton.UseSelectable = true;
            searchTextBox.CustomButton.Visible = false;
            searchTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            searchTextBox.ForeColor = System.Drawing.SystemColors.WindowText;
            searchTextBox.Lines = new string[0];
            searchTextBox.Location = new System.Drawing.Point(5, 31);
            searchTextBox.MaxLength = 20;
            searchTextBox.Name = "searchTextBox";
            searchTextBox.PasswordChar = '\0';
            searchTextBox.ScrollBars = ScrollBars.None;
            searchTextBox.SelectedText = "";
            searchTextBox.SelectionLength = 0;
            searchTextBox.SelectionStart = 0;
            searchTextBox.Size = new System.Drawing.Size(211, 29);
            searchTextBox.TabIndex = 1;
            searchTextBox.UseSelectable = true;
            searchTextBox.WaterMark = "Ürün adı giriniz. (Örnek: Ekmek)";
            searchTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            searchTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12f, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // searchButton
            // 
            searchButton.ActiveControl = null;
            searchButton.BackColor = System.Drawing.Color.FromArgb(39, 174, 96);
            searchButton.ForeColor = System.Drawing.SystemColors.WindowText;
            searchButton.Location = new System.Drawing.Point(240, 14);
            searchButton.Name = "searchButton";
            searchButton.Size = new System.Drawing.Size(108, 85);
            searchButton.Style = MetroFramework.MetroColorStyle.White;
            searchButton.TabIndex = 2;
            searchButton.Text = "Bul [F1]";
            searchButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            searchButton.TileImage = Resources.productFilter;
            searchButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            searchButton.UseCustomForeColor = true;
            searchButton.UseSelectable = true;
            searchButton.UseTileImage = true;
            searchButton.Click += new EventHandler(searchButton_Click);
            // 
            // productGrid
            // 
            productGrid.AllowUserToAddRows = false;
            productGrid.AllowUserToDeleteRows = false;
            productGrid.AllowUserToOrderColumns = true;
            productGrid.AllowUserToResizeRows = false;
            productGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            productGrid.BackgroundColor = System.Drawing.Color.FromArgb(255, 255, 255);
            productGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            productGrid.CellBorderStyle = DataGridViewCellBorderStyle.None;
            productGrid.ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
            productGrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Sunken;
            columnHeadersStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            columnHeadersStyle.BackColor = System.Drawing.Color.FromArgb(0, 174, 219);
            columnHeadersStyle.Font = new System.Drawing.Font("Segoe UI", 14f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            columnHeadersStyle.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            columnHeadersStyle.SelectionBackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            columnHeadersStyle.SelectionForeColor = System.Drawing.Color.FromArgb(17, 17, 17);
            columnHeadersStyle.WrapMode = DataGridViewTriState.True;
            productGrid.ColumnHeadersDefaultCellStyle = columnHeadersStyle;
            productGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            productGrid.Columns.AddRange(new DataGridViewColumn[] { BARCODE, NAME, QUANTITY, BUYINGPRICE, SALESPRICE, UPDATEDDATE });
            productGrid.Cursor = Cursors.Default;
            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            defaultCellStyle.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            defaultCellStyle.Font = new System.Drawing.Font("Segoe UI", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            defaultCellStyle.ForeColor = System.Drawing.Color.FromArgb(136, 136, 136);
            defaultCellStyle.SelectionBackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            defaultCellStyle.SelectionForeColor = System.Drawing.Color.FromArgb(17, 17, 17);
            defaultCellStyle.WrapMode = DataGridViewTriState.False;
            productGrid.DefaultCellStyle = defaultCellStyle;
            productGrid.EnableHeadersVisualStyles = false;
            productGrid.Font = new System.Drawing.Font("Segoe UI", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            productGrid.GridColor = System.Drawing.Color.FromArgb(255, 255, 255);
            productGrid.Location = new System.Drawing.Point(3, 133);
            productGrid.MultiSelect = false;
            productGrid.Name = "productGrid";
            productGrid.ReadOnly = true;
            productGrid.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            rowHeadersStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            rowHeadersStyle.BackColor = System.Drawing.Color.FromArgb(0, 174, 219);
            rowHeadersStyle.Font = new System.Drawing.Font("Segoe UI", 11f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            rowHeadersStyle.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            rowHeadersStyle.SelectionBackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            rowHeadersStyle.SelectionForeColor = System.Drawing.Color.FromArgb(17, 17, 17);
            rowHeadersStyle.WrapMode = DataGridViewTriState.True;
            productGrid.RowHeadersDefaultCellStyle = rowHeadersStyle;
            productGrid.RowHeadersVisible = false;
            productGrid.RowHeadersWidth = 51;
            productGrid.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            rowsDefaultStyle.Font = new System.Drawing.Font("Segoe UI", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 162);
            rowsDefaultStyle.ForeColor = System.Drawing.Color.Black;
            productGrid.RowsDefaultCellStyle = rowsDefaultStyle;
            productGrid.RowTemplate.DividerHeight = 1;
            productGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            productGrid.Size = new System.Drawing.Size(1016, 407);
            productGrid.TabIndex = 18;
            productGrid.UseCustomBackColor = true;
            productGrid.UseCustomForeColor = true;
            productGrid.UseStyleColors = true;
            productGrid.CellDoubleClick += new DataGridViewCellEventHandler(productGrid_CellDoubleClick);
            // 
            // BARCODE
            // 
            BARCODE.DataPropertyName = "BARCODE";
            BARCODE.HeaderText = "BARKODU";
            BARCODE.MinimumWidth = 130;
            BARCODE.Name = "BARCODE";
            BARCODE.ReadOnly = true;
            BARCODE.Width = 130;
            // 
            // NAME
            // 
            NAME.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            NAME.DataPropertyName = "NAME";
            nameColumnStyle.BackColor = System.Drawing.Color.White;
            nameColumnStyle.ForeColor = System.Drawing.Color.Black;
            NAME.DefaultCellStyle = nameColumnStyle;
            NAME.HeaderText = "ÜRÜN ADI";
            NAME.MinimumWidth = 155;
            NAME.Name = "NAME";
            NAME.ReadOnly = true;
            // 
            // QUANTITY
            // 
            QUANTITY.DataPropertyName = "QUANTITY";
            QUANTITY.HeaderText = "STOK";
            QUANTITY.Name = "QUANTITY";
            QUANTITY.ReadOnly = true;
            // 
            // BUYINGPRICE
            // 
            BUYINGPRICE.HeaderText = "ALIŞ FİYATI";
            BUYINGPRICE.MinimumWidth = 120;
            BUYINGPRICE.Name = "BUYINGPRICE";
            BUYINGPRICE.ReadOnly = true;
            BUYINGPRICE.Width = 120;
            // 
            // SALESPRICE
            // 
            SALESPRICE.HeaderText = "SATIŞ FİYATI";
            SALESPRICE.MinimumWidth = 120;
            SALESPRICE.Name = "SALESPRICE";
            SALESPRICE.ReadOnly = true;
            SALESPRICE.Width = 120;
            // 
            // UPDATEDDATE
            // 
            UPDATEDDATE.HeaderText = "SON GÜNCELLEME TARİHİ";
            UPDATEDDATE.MinimumWidth = 200;
            UPDATEDDATE.Name = "UPDATEDDATE";
            UPDATEDDATE.ReadOnly = true;
            UPDATEDDATE.Width = 200;
            // 
            // warningLabel
            // 
            warningLabel.AutoSize = true;
            warningLabel.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
            warningLabel.Location = new System.Drawing.Point(23, 65);
            warningLabel.Name = "warningLabel";
            warningLabel.Size = new System.Drawing.Size(378, 19);
            warningLabel.TabIndex = 19;
            warningLabel.Text = "* Girilen ürün adı ile eşleşen maximum 20 ürün görüntülenebilir.";
            warningLabel.UseCustomForeColor = true;
            // 
            // addToCartButton
            // 
            addToCartButton.ActiveControl = null;
            addToCartButton.Location = new System.Drawing.Point(509, 34);
            addToCartButton.Name = "addToCartButton";
            addToCartButton.Size = new System.Drawing.Size(133, 93);
            addToCartButton.Style = MetroFramework.MetroColorStyle.Blue;
            addToCartButton.TabIndex = 3;
            addToCartButton.Text = "Sepete Ekle";
            addToCartButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            addToCartButton.TileImage = Resources.plus2;
            addToCartButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            addToCartButton.UseCustomBackColor = true;
            addToCartButton.UseCustomForeColor = true;
            addToCartButton.UseSelectable = true;
            addToCartButton.UseTileImage = true;
            addToCartButton.Click += new EventHandler(addToCartButton_Click);
            // 
            // metroLabel1
            // 
            metroLabel1.AutoSize = true;
            metroLabel1.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
            metroLabel1.Location = new System.Drawing.Point(33, 84);
            metroLabel1.Name = "metroLabel1";
            metroLabel1.Size = new System.Drawing.Size(358, 19);
            metroLabel1.TabIndex = 20;
            metroLabel1.Text = "Aradığınız ürün tablodaki 20 ürün içerisinde bulunmuyor ise,";
            metroLabel1.UseCustomForeColor = true;
            // 
            // metroLabel2
            // 
            metroLabel2.AutoSize = true;
            metroLabel2.ForeColor = System.Drawing.Color.FromArgb(192, 0, 0);
            metroLabel2.Location = new System.Drawing.Point(33, 103);
            metroLabel2.Name = "metroLabel2";
            metroLabel2.Size = new System.Drawing.Size(347, 19);
            metroLabel2.TabIndex = 21;
            metroLabel2.Text = "stok sayfasında bulunan Ürün Bul özelliğini kullanabilirsiniz.";
            metroLabel2.UseCustomForeColor = true;
            // 
            // GetProductByNamePage
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1024, 550);
            Controls.Add(metroLabel2);
            Controls.Add(metroLabel1);
            Controls.Add(addToCartButton);
            Controls.Add(warningLabel);
            Controls.Add(productGrid);
            Controls.Add(groupFilter);
            MaximizeBox = false;
            MinimizeBox = false;
            Movable = false;
            Name = "GetProductByNamePage";
            Resizable = false;
            Text = "Ürün Adı ile Ürün Bul";
            Load += new EventHandler(GetProductByNamePage_Load);
            KeyDown += new KeyEventHandler(GetProductByNamePage_KeyDown);
            groupFilter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)productGrid).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
