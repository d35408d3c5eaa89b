namespace MelsaFen.Component.ProductUpdate
{
    partial class BasketProductUpdate
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BasketProductUpdate));
            this.panel3 = new System.Windows.Forms.Panel();
            this.basketGridView = new MetroFramework.Controls.MetroGrid();
            this.BARCODE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NAME = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CURRENTBUYINGPRICE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.BUYINGINCREASEVALUE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NEWBUYINGPRICE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CURRENTSALESPRICE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SALESINCREASEVALUE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NEWSALESPRICE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DIFFERENCE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.bgWorkerProgressBar = new System.ComponentModel.BackgroundWorker();
            this.helpButton = new MetroFramework.Controls.MetroTile();
            this.updateButton = new MetroFramework.Controls.MetroTile();
            this.barcodeTextBox = new MetroFramework.Controls.MetroTextBox();
            this.addProductButton = new MetroFramework.Controls.MetroButton();
            this.priceRound = new MetroFramework.Controls.MetroComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.buyingPercentmetroRadioButton = new MetroFramework.Controls.MetroRadioButton();
            this.buyingUnitMetroRadioButton = new MetroFramework.Controls.MetroRadioButton();
            this.buyingPriceOrPercentTextBox = new MetroFramework.Controls.MetroTextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.salesPercentmetroRadioButton = new MetroFramework.Controls.MetroRadioButton();
            this.salesUnitMetroRadioButton = new MetroFramework.Controls.MetroRadioButton();
            this.salesPriceOrPercentTextBox = new MetroFramework.Controls.MetroTextBox();
            this.panel4 = new System.Windows.Forms.Panel();
            this.brandComboBox = new MetroFramework.Controls.MetroComboBox();
            this.subcatComboBox = new MetroFramework.Controls.MetroComboBox();
            this.catComboBox = new MetroFramework.Controls.MetroComboBox();
            this.deleteProductButton = new MetroFramework.Controls.MetroTile();
            this.editProductButton = new MetroFramework.Controls.MetroTile();
            this.notificationPcitureBox = new System.Windows.Forms.PictureBox();
            this.metroButton1 = new MetroFramework.Controls.MetroButton();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.basketGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.notificationPcitureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel3.Controls.Add(this.basketGridView);
            this.panel3.Location = new System.Drawing.Point(9, 210);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(1006, 475);
            this.panel3.TabIndex = 24;
            // 
            // basketGridView
            // 
            this.basketGridView.AllowUserToAddRows = false;
            this.basketGridView.AllowUserToDeleteRows = false;
            this.basketGridView.AllowUserToOrderColumns = true;
            this.basketGridView.AllowUserToResizeRows = false;
            this.basketGridView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.basketGridView.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.basketGridView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.basketGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.basketGridView.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
            this.basketGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Sunken;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(174)))), ((int)(((byte)(219)))));
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(198)))), ((int)(((byte)(247)))));
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(17)))), ((int)(((byte)(17)))), ((int)(((byte)(17)))));
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.basketGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.basketGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.basketGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.BARCODE,
            this.NAME,
            this.CURRENTBUYINGPRICE,
            this.BUYINGINCREASEVALUE,
            this.NEWBUYINGPRICE,
            this.CURRENTSALESPRICE,
            this.SALESINCREASEVALUE,
            this.NEWSALESPRICE,
            this.DIFFERENCE});
            this.basketGridView.Cursor = System.Windows.Forms.Cursors.Default;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            dataGridViewCellStyle2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(136)))), ((int)(((byte)(136)))), ((int)(((byte)(136)))));
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(198)))), ((int)(((byte)(247)))));
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(17)))), ((int)(((byte)(17)))), ((int)(((byte)(17)))));
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.basketGridView.DefaultCellStyle = dataGridViewCellStyle2;
            this.basketGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.basketGridView.EnableHeadersVisualStyles = false;
            this.basketGridView.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.basketGridView.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.basketGridView.Location = new System.Drawing.Point(0, 0);
            this.basketGridView.MultiSelect = false;
            this.basketGridView.Name = "basketGridView";
            this.basketGridView.ReadOnly = true;
            this.basketGridView.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(174)))), ((int)(((byte)(219)))));
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            dataGridViewCellStyle3.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(198)))), ((int)(((byte)(247)))));
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(17)))), ((int)(((byte)(17)))), ((int)(((byte)(17)))));
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.basketGridView.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.basketGridView.RowHeadersVisible = false;
            this.basketGridView.RowHeadersWidth = 51;
            this.basketGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            dataGridViewCellStyle4.ForeColor = System.Drawing.Color.Black;
            this.basketGridView.RowsDefaultCellStyle = dataGridViewCellStyle4;
            this.basketGridView.RowTemplate.DividerHeight = 1;
            this.basketGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.basketGridView.Size = new System.Drawing.Size(1006, 475);
            this.basketGridView.TabIndex = 20;
            this.basketGridView.UseCustomBackColor = true;
            this.basketGridView.UseCustomForeColor = true;
            this.basketGridView.UseStyleColors = true;
            // 
            // BARCODE
            // 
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
            // CURRENTBUYINGPRICE
            // 
            this.CURRENTBUYINGPRICE.DataPropertyName = "CURRENTBUYINGPRICE";
            this.CURRENTBUYINGPRICE.HeaderText = "MEVCUT ALIŞ FİYATI";
            this.CURRENTBUYINGPRICE.MinimumWidth = 100;
            this.CURRENTBUYINGPRICE.Name = "CURRENTBUYINGPRICE";
            this.CURRENTBUYINGPRICE.ReadOnly = true;
            this.CURRENTBUYINGPRICE.Width = 125;
            // 
            // BUYINGINCREASEVALUE
            // 
            this.BUYINGINCREASEVALUE.HeaderText = "ALIŞ FİYATI ARTIŞ ORANI";
            this.BUYINGINCREASEVALUE.MinimumWidth = 100;
            this.BUYINGINCREASEVALUE.Name = "BUYINGINCREASEVALUE";
            this.BUYINGINCREASEVALUE.ReadOnly = true;
            this.BUYINGINCREASEVALUE.Width = 125;
            // 
            // NEWBUYINGPRICE
            // 
            this.NEWBUYINGPRICE.HeaderText = "YENİ ALIŞ FİYATI";
            this.NEWBUYINGPRICE.MinimumWidth = 100;
            this.NEWBUYINGPRICE.Name = "NEWBUYINGPRICE";
            this.NEWBUYINGPRICE.ReadOnly = true;
            this.NEWBUYINGPRICE.Width = 125;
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
            // SALESINCREASEVALUE
            // 
            this.SALESINCREASEVALUE.HeaderText = "SATIŞ FİYATI ARTIŞ ORANI";
            this.SALESINCREASEVALUE.MinimumWidth = 100;
            this.SALESINCREASEVALUE.Name = "SALESINCREASEVALUE";
            this.SALESINCREASEVALUE.ReadOnly = true;
            this.SALESINCREASEVALUE.Width = 125;
            // 
            // NEWSALESPRICE
            // 
            this.NEWSALESPRICE.HeaderText = "YENİ SATIŞ FİYATI";
            this.NEWSALESPRICE.MinimumWidth = 100;
            this.NEWSALESPRICE.Name = "NEWSALESPRICE";
            this.NEWSALESPRICE.ReadOnly = true;
            this.NEWSALESPRICE.Width = 125;
            // 
            // DIFFERENCE
            // 
            this.DIFFERENCE.HeaderText = "SATIŞ/ALIŞ FARKI";
            this.DIFFERENCE.MinimumWidth = 6;
            this.DIFFERENCE.Name = "DIFFERENCE";
            this.DIFFERENCE.ReadOnly = true;
            this.DIFFERENCE.Width = 125;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox2.Location = new System.Drawing.Point(416, 9);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(114, 23);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 23;
            this.pictureBox2.TabStop = false;
            // 
            // bgWorkerProgressBar
            // 
            this.bgWorkerProgressBar.WorkerReportsProgress = true;
            this.bgWorkerProgressBar.WorkerSupportsCancellation = true;
            this.bgWorkerProgressBar.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorkerProgressBar_DoWork);
            // 
            // helpButton
            // 
            this.helpButton.ActiveControl = null;
            this.helpButton.Location = new System.Drawing.Point(2, 7);
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new System.Drawing.Size(29, 29);
            this.helpButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.helpButton.TabIndex = 69;
            this.helpButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.helpButton.TileImage = global::MelsaFen.Properties.Resources.question;
            this.helpButton.TileImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.helpButton.UseCustomBackColor = true;
            this.helpButton.UseCustomForeColor = true;
            this.helpButton.UseSelectable = true;
            this.helpButton.UseTileImage = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // updateButton
            // 
            this.updateButton.ActiveControl = null;
            this.updateButton.Location = new System.Drawing.Point(894, 13);
            this.updateButton.Name = "updateButton";
            this.updateButton.Size = new System.Drawing.Size(110, 93);
            this.updateButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.updateButton.TabIndex = 11;
            this.updateButton.Text = "Tamamla [F1]";
            this.updateButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.updateButton.TileImage = global::MelsaFen.Properties.Resources.done;
            this.updateButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.updateButton.UseCustomBackColor = true;
            this.updateButton.UseCustomForeColor = true;
            this.updateButton.UseSelectable = true;
            this.updateButton.UseTileImage = true;
            this.updateButton.Click += new System.EventHandler(this.updateButton_Click);
            // 
            // barcodeTextBox
            // 
            this.barcodeTextBox.CustomButton.Image = null;
            this.barcodeTextBox.CustomButton.Location = new System.Drawing.Point(207, 1);
            this.barcodeTextBox.CustomButton.Name = "";
            this.barcodeTextBox.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.barcodeTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.barcodeTextBox.CustomButton.TabIndex = 1;
            this.barcodeTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.barcodeTextBox.CustomButton.UseSelectable = true;
            this.barcodeTextBox.CustomButton.Visible = false;
            this.barcodeTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.barcodeTextBox.Lines = new string[0];
            this.barcodeTextBox.Location = new System.Drawing.Point(314, 70);
            this.barcodeTextBox.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.barcodeTextBox.MaxLength = 18;
            this.barcodeTextBox.Name = "barcodeTextBox";
            this.barcodeTextBox.PasswordChar = '\0';
            this.barcodeTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.barcodeTextBox.SelectedText = "";
            this.barcodeTextBox.SelectionLength = 0;
            this.barcodeTextBox.SelectionStart = 0;
            this.barcodeTextBox.Size = new System.Drawing.Size(235, 29);
            this.barcodeTextBox.TabIndex = 1;
            this.barcodeTextBox.UseSelectable = true;
            this.barcodeTextBox.WaterMark = "Barkod";
            this.barcodeTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.barcodeTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.barcodeTextBox.TextChanged += new System.EventHandler(this.barcodeTextBox_TextChanged);
            this.barcodeTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.barcodeTextBox_KeyPress);
            // 
            // addProductButton
            // 
            this.addProductButton.Location = new System.Drawing.Point(551, 70);
            this.addProductButton.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.addProductButton.Name = "addProductButton";
            this.addProductButton.Size = new System.Drawing.Size(65, 31);
            this.addProductButton.TabIndex = 2;
            this.addProductButton.Text = "Ekle";
            this.addProductButton.UseSelectable = true;
            this.addProductButton.Click += new System.EventHandler(this.addProductButton_Click);
            // 
            // priceRound
            // 
            this.priceRound.Cursor = System.Windows.Forms.Cursors.Default;
            this.priceRound.FormattingEnabled = true;
            this.priceRound.ItemHeight = 23;
            this.priceRound.Items.AddRange(new object[] {
            "Tam sayıya yuvarla",
            "0.25\'in katına yuvarla"});
            this.priceRound.Location = new System.Drawing.Point(8, 70);
            this.priceRound.Name = "priceRound";
            this.priceRound.PromptText = "Ondalıklı Sayı Durumu *";
            this.priceRound.Size = new System.Drawing.Size(295, 29);
            this.priceRound.TabIndex = 9;
            this.priceRound.UseSelectable = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.buyingPercentmetroRadioButton);
            this.groupBox1.Controls.Add(this.buyingUnitMetroRadioButton);
            this.groupBox1.Controls.Add(this.buyingPriceOrPercentTextBox);
            this.groupBox1.Font = new System.Drawing.Font("Segoe UI", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))));
            this.groupBox1.Location = new System.Drawing.Point(314, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(302, 64);
            this.groupBox1.TabIndex = 66;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Alış Fiyatı Artışı";
            // 
            // buyingPercentmetroRadioButton
            // 
            this.buyingPercentmetroRadioButton.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.buyingPercentmetroRadioButton.FontWeight = MetroFramework.MetroCheckBoxWeight.Light;
            this.buyingPercentmetroRadioButton.Location = new System.Drawing.Point(182, 38);
            this.buyingPercentmetroRadioButton.Name = "buyingPercentmetroRadioButton";
            this.buyingPercentmetroRadioButton.Size = new System.Drawing.Size(107, 19);
            this.buyingPercentmetroRadioButton.TabIndex = 8;
            this.buyingPercentmetroRadioButton.Text = "Yüzdelik";
            this.buyingPercentmetroRadioButton.UseSelectable = true;
            // 
            // buyingUnitMetroRadioButton
            // 
            this.buyingUnitMetroRadioButton.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.buyingUnitMetroRadioButton.FontWeight = MetroFramework.MetroCheckBoxWeight.Light;
            this.buyingUnitMetroRadioButton.Location = new System.Drawing.Point(182, 12);
            this.buyingUnitMetroRadioButton.Name = "buyingUnitMetroRadioButton";
            this.buyingUnitMetroRadioButton.Size = new System.Drawing.Size(107, 19);
            this.buyingUnitMetroRadioButton.TabIndex = 7;
            this.buyingUnitMetroRadioButton.Text = "TL";
            this.buyingUnitMetroRadioButton.UseSelectable = true;
            // 
            // buyingPriceOrPercentTextBox
            // 
            this.buyingPriceOrPercentTextBox.CustomButton.Image = null;
            this.buyingPriceOrPercentTextBox.CustomButton.Location = new System.Drawing.Point(140, 1);
            this.buyingPriceOrPercentTextBox.CustomButton.Name = "";
            this.buyingPriceOrPercentTextBox.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.buyingPriceOrPercentTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.buyingPriceOrPercentTextBox.CustomButton.TabIndex = 1;
            this.buyingPriceOrPercentTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.buyingPriceOrPercentTextBox.CustomButton.UseSelectable = true;
            this.buyingPriceOrPercentTextBox.CustomButton.Visible = false;
            this.buyingPriceOrPercentTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.buyingPriceOrPercentTextBox.Lines = new string[0];
            this.buyingPriceOrPercentTextBox.Location = new System.Drawing.Point(4, 24);
            this.buyingPriceOrPercentTextBox.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.buyingPriceOrPercentTextBox.MaxLength = 7;
            this.buyingPriceOrPercentTextBox.Name = "buyingPriceOrPercentTextBox";
            this.buyingPriceOrPercentTextBox.PasswordChar = '\0';
            this.buyingPriceOrPercentTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.buyingPriceOrPercentTextBox.SelectedText = "";
            this.buyingPriceOrPercentTextBox.SelectionLength = 0;
            this.buyingPriceOrPercentTextBox.SelectionStart = 0;
            this.buyingPriceOrPercentTextBox.Size = new System.Drawing.Size(168, 29);
            this.buyingPriceOrPercentTextBox.TabIndex = 6;
            this.buyingPriceOrPercentTextBox.UseSelectable = true;
            this.buyingPriceOrPercentTextBox.WaterMark = "Tutar ya da Oran giriniz";
            this.buyingPriceOrPercentTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.buyingPriceOrPercentTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.buyingPriceOrPercentTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.buyingPriceOrPercentTextBox_KeyPress);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.salesPercentmetroRadioButton);
            this.groupBox2.Controls.Add(this.salesUnitMetroRadioButton);
            this.groupBox2.Controls.Add(this.salesPriceOrPercentTextBox);
            this.groupBox2.Font = new System.Drawing.Font("Segoe UI", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))));
            this.groupBox2.Location = new System.Drawing.Point(8, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(295, 64);
            this.groupBox2.TabIndex = 67;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Satış Fiyatı Artışı";
            // 
            // salesPercentmetroRadioButton
            // 
            this.salesPercentmetroRadioButton.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.salesPercentmetroRadioButton.FontWeight = MetroFramework.MetroCheckBoxWeight.Light;
            this.salesPercentmetroRadioButton.Location = new System.Drawing.Point(179, 40);
            this.salesPercentmetroRadioButton.Name = "salesPercentmetroRadioButton";
            this.salesPercentmetroRadioButton.Size = new System.Drawing.Size(110, 19);
            this.salesPercentmetroRadioButton.TabIndex = 5;
            this.salesPercentmetroRadioButton.Text = "Yüzdelik";
            this.salesPercentmetroRadioButton.UseSelectable = true;
            // 
            // salesUnitMetroRadioButton
            // 
            this.salesUnitMetroRadioButton.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.salesUnitMetroRadioButton.FontWeight = MetroFramework.MetroCheckBoxWeight.Light;
            this.salesUnitMetroRadioButton.Location = new System.Drawing.Point(179, 14);
            this.salesUnitMetroRadioButton.Name = "salesUnitMetroRadioButton";
            this.salesUnitMetroRadioButton.Size = new System.Drawing.Size(110, 19);
            this.salesUnitMetroRadioButton.TabIndex = 4;
            this.salesUnitMetroRadioButton.Text = "TL";
            this.salesUnitMetroRadioButton.UseSelectable = true;
            // 
            // salesPriceOrPercentTextBox
            // 
            this.salesPriceOrPercentTextBox.CustomButton.Image = null;
            this.salesPriceOrPercentTextBox.CustomButton.Location = new System.Drawing.Point(140, 1);
            this.salesPriceOrPercentTextBox.CustomButton.Name = "";
            this.salesPriceOrPercentTextBox.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.salesPriceOrPercentTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.salesPriceOrPercentTextBox.CustomButton.TabIndex = 1;
            this.salesPriceOrPercentTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.salesPriceOrPercentTextBox.CustomButton.UseSelectable = true;
            this.salesPriceOrPercentTextBox.CustomButton.Visible = false;
            this.salesPriceOrPercentTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.salesPriceOrPercentTextBox.Lines = new string[0];
            this.salesPriceOrPercentTextBox.Location = new System.Drawing.Point(4, 24);
            this.salesPriceOrPercentTextBox.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.salesPriceOrPercentTextBox.MaxLength = 7;
            this.salesPriceOrPercentTextBox.Name = "salesPriceOrPercentTextBox";
            this.salesPriceOrPercentTextBox.PasswordChar = '\0';
            this.salesPriceOrPercentTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.salesPriceOrPercentTextBox.SelectedText = "";
            this.salesPriceOrPercentTextBox.SelectionLength = 0;
            this.salesPriceOrPercentTextBox.SelectionStart = 0;
            this.salesPriceOrPercentTextBox.Size = new System.Drawing.Size(168, 29);
            this.salesPriceOrPercentTextBox.TabIndex = 3;
            this.salesPriceOrPercentTextBox.UseSelectable = true;
            this.salesPriceOrPercentTextBox.WaterMark = "Tutar ya da Oran giriniz";
            this.salesPriceOrPercentTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.salesPriceOrPercentTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.salesPriceOrPercentTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.salesPriceOrPercentTextBox_KeyPress);
            // 
            // panel4
            // 
            this.panel4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel4.BackColor = System.Drawing.Color.White;
            this.panel4.Controls.Add(this.metroButton1);
            this.panel4.Controls.Add(this.brandComboBox);
            this.panel4.Controls.Add(this.subcatComboBox);
            this.panel4.Controls.Add(this.catComboBox);
            this.panel4.Controls.Add(this.deleteProductButton);
            this.panel4.Controls.Add(this.editProductButton);
            this.panel4.Controls.Add(this.groupBox2);
            this.panel4.Controls.Add(this.groupBox1);
            this.panel4.Controls.Add(this.priceRound);
            this.panel4.Controls.Add(this.addProductButton);
            this.panel4.Controls.Add(this.barcodeTextBox);
            this.panel4.Controls.Add(this.updateButton);
            this.panel4.Location = new System.Drawing.Point(8, 38);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(1007, 166);
            this.panel4.TabIndex = 22;
            // 
            // brandComboBox
            // 
            this.brandComboBox.Cursor = System.Windows.Forms.Cursors.Default;
            this.brandComboBox.FormattingEnabled = true;
            this.brandComboBox.ItemHeight = 23;
            this.brandComboBox.Items.AddRange(new object[] {
            "Marka bazlı artış için marka seçiniz."});
            this.brandComboBox.Location = new System.Drawing.Point(314, 103);
            this.brandComboBox.Name = "brandComboBox";
            this.brandComboBox.PromptText = "Marka bazlı artış için marka seçiniz.";
            this.brandComboBox.Size = new System.Drawing.Size(302, 29);
            this.brandComboBox.TabIndex = 72;
            this.brandComboBox.UseSelectable = true;
            this.brandComboBox.SelectedIndexChanged += new System.EventHandler(this.brandComboBox_SelectedIndexChanged);
            this.brandComboBox.Click += new System.EventHandler(this.brandComboBox_Click);
            // 
            // subcatComboBox
            // 
            this.subcatComboBox.Cursor = System.Windows.Forms.Cursors.Default;
            this.subcatComboBox.FormattingEnabled = true;
            this.subcatComboBox.ItemHeight = 23;
            this.subcatComboBox.Items.AddRange(new object[] {
            "Alt kategori bazlı artış için alt kategori seçiniz."});
            this.subcatComboBox.Location = new System.Drawing.Point(8, 134);
            this.subcatComboBox.Name = "subcatComboBox";
            this.subcatComboBox.PromptText = "Alt kategori bazlı artış için alt kategori seçiniz.";
            this.subcatComboBox.Size = new System.Drawing.Size(295, 29);
            this.subcatComboBox.TabIndex = 71;
            this.subcatComboBox.UseSelectable = true;
            this.subcatComboBox.SelectedIndexChanged += new System.EventHandler(this.subcatComboBox_SelectedIndexChanged);
            this.subcatComboBox.Click += new System.EventHandler(this.subcatComboBox_Click);
            // 
            // catComboBox
            // 
            this.catComboBox.Cursor = System.Windows.Forms.Cursors.Default;
            this.catComboBox.FormattingEnabled = true;
            this.catComboBox.ItemHeight = 23;
            this.catComboBox.Items.AddRange(new object[] {
            "Kategori bazlı artış için kategori seçiniz."});
            this.catComboBox.Location = new System.Drawing.Point(8, 103);
            this.catComboBox.Name = "catComboBox";
            this.catComboBox.PromptText = "Kategori bazlı artış için kategori seçiniz.";
            this.catComboBox.Size = new System.Drawing.Size(295, 29);
            this.catComboBox.TabIndex = 70;
            this.catComboBox.UseSelectable = true;
            this.catComboBox.SelectedIndexChanged += new System.EventHandler(this.catComboBox_SelectedIndexChanged);
            this.catComboBox.Click += new System.EventHandler(this.catComboBox_Click);
            // 
            // deleteProductButton
            // 
            this.deleteProductButton.ActiveControl = null;
            this.deleteProductButton.Location = new System.Drawing.Point(620, 11);
            this.deleteProductButton.Name = "deleteProductButton";
            this.deleteProductButton.Size = new System.Drawing.Size(122, 93);
            this.deleteProductButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.deleteProductButton.TabIndex = 69;
            this.deleteProductButton.Text = "Ürünü Çıkar [F3]";
            this.deleteProductButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.deleteProductButton.TileImage = global::MelsaFen.Properties.Resources.ProductDelete2;
            this.deleteProductButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.deleteProductButton.UseCustomBackColor = true;
            this.deleteProductButton.UseCustomForeColor = true;
            this.deleteProductButton.UseSelectable = true;
            this.deleteProductButton.UseTileImage = true;
            this.deleteProductButton.Click += new System.EventHandler(this.deleteProductButton_Click_1);
            // 
            // editProductButton
            // 
            this.editProductButton.ActiveControl = null;
            this.editProductButton.Location = new System.Drawing.Point(754, 13);
            this.editProductButton.Name = "editProductButton";
            this.editProductButton.Size = new System.Drawing.Size(133, 93);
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
            // notificationPcitureBox
            // 
            this.notificationPcitureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.notificationPcitureBox.Image = global::MelsaFen.Properties.Resources.alarmnotification;
            this.notificationPcitureBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.notificationPcitureBox.Location = new System.Drawing.Point(927, 6);
            this.notificationPcitureBox.Name = "notificationPcitureBox";
            this.notificationPcitureBox.Size = new System.Drawing.Size(32, 23);
            this.notificationPcitureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.notificationPcitureBox.TabIndex = 70;
            this.notificationPcitureBox.TabStop = false;
            this.notificationPcitureBox.Visible = false;
            this.notificationPcitureBox.Click += new System.EventHandler(this.notificationPcitureBox_Click);
            // 
            // metroButton1
            // 
            this.metroButton1.Location = new System.Drawing.Point(314, 134);
            this.metroButton1.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.metroButton1.Name = "metroButton1";
            this.metroButton1.Size = new System.Drawing.Size(302, 31);
            this.metroButton1.TabIndex = 73;
            this.metroButton1.Text = "Filtreye Göre Getir";
            this.metroButton1.UseSelectable = true;
            this.metroButton1.Click += new System.EventHandler(this.metroButton1_Click);
            // 
            // BasketProductUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1024, 692);
            this.Controls.Add(this.notificationPcitureBox);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.panel4);
            this.DisplayHeader = false;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Movable = false;
            this.Name = "BasketProductUpdate";
            this.Padding = new System.Windows.Forms.Padding(20, 30, 20, 20);
            this.Resizable = false;
            this.Text = "Toplu Güncelleme";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BasketProductUpdate_FormClosing);
            this.Load += new System.EventHandler(this.BasketProductUpdate_Load);
            this.Shown += new System.EventHandler(this.BasketProductUpdate_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.BasketProductUpdate_KeyDown);
            this.panel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.basketGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.notificationPcitureBox)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.ComponentModel.BackgroundWorker bgWorkerProgressBar;
        private MetroFramework.Controls.MetroTile helpButton;
        private MetroFramework.Controls.MetroTile updateButton;
        private MetroFramework.Controls.MetroTextBox barcodeTextBox;
        private MetroFramework.Controls.MetroButton addProductButton;
        private MetroFramework.Controls.MetroComboBox priceRound;
        private System.Windows.Forms.GroupBox groupBox1;
        private MetroFramework.Controls.MetroRadioButton buyingPercentmetroRadioButton;
        private MetroFramework.Controls.MetroRadioButton buyingUnitMetroRadioButton;
        private MetroFramework.Controls.MetroTextBox buyingPriceOrPercentTextBox;
        private System.Windows.Forms.GroupBox groupBox2;
        private MetroFramework.Controls.MetroRadioButton salesPercentmetroRadioButton;
        private MetroFramework.Controls.MetroRadioButton salesUnitMetroRadioButton;
        private MetroFramework.Controls.MetroTextBox salesPriceOrPercentTextBox;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.PictureBox notificationPcitureBox;
        private MetroFramework.Controls.MetroTile editProductButton;
        private MetroFramework.Controls.MetroTile deleteProductButton;
        private MetroFramework.Controls.MetroComboBox subcatComboBox;
        private MetroFramework.Controls.MetroComboBox catComboBox;
        private MetroFramework.Controls.MetroComboBox brandComboBox;
        private MetroFramework.Controls.MetroGrid basketGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn BARCODE;
        private System.Windows.Forms.DataGridViewTextBoxColumn NAME;
        private System.Windows.Forms.DataGridViewTextBoxColumn CURRENTBUYINGPRICE;
        private System.Windows.Forms.DataGridViewTextBoxColumn BUYINGINCREASEVALUE;
        private System.Windows.Forms.DataGridViewTextBoxColumn NEWBUYINGPRICE;
        private System.Windows.Forms.DataGridViewTextBoxColumn CURRENTSALESPRICE;
        private System.Windows.Forms.DataGridViewTextBoxColumn SALESINCREASEVALUE;
        private System.Windows.Forms.DataGridViewTextBoxColumn NEWSALESPRICE;
        private System.Windows.Forms.DataGridViewTextBoxColumn DIFFERENCE;
        private MetroFramework.Controls.MetroButton metroButton1;
    }
}
