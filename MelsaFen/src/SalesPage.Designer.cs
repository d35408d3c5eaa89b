using MetroFramework.Forms;

namespace MelsaFen
{
    public partial class SalesPage : MetroForm
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SalesPage));
            this.amountTextBox = new MetroFramework.Controls.MetroTextBox();
            this.barcodeTextBox = new MetroFramework.Controls.MetroTextBox();
            this.totalAmountlabel1 = new System.Windows.Forms.Label();
            this.remainderPageButton = new System.Windows.Forms.Button();
            this.helpButton = new MetroFramework.Controls.MetroTile();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.filterProductByNameButton = new MetroFramework.Controls.MetroButton();
            this.salesPriceComboBox = new MetroFramework.Controls.MetroComboBox();
            this.changeAmountButton = new MetroFramework.Controls.MetroButton();
            this.clearCartButton = new MetroFramework.Controls.MetroTile();
            this.removeProductButton = new MetroFramework.Controls.MetroTile();
            this.paymentGroup = new System.Windows.Forms.GroupBox();
            this.partialRadio = new MetroFramework.Controls.MetroRadioButton();
            this.onCreditRadio = new MetroFramework.Controls.MetroRadioButton();
            this.foodCardRadio = new MetroFramework.Controls.MetroRadioButton();
            this.creditCardRadio = new MetroFramework.Controls.MetroRadioButton();
            this.cashRadio = new MetroFramework.Controls.MetroRadioButton();
            this.submitButton = new MetroFramework.Controls.MetroTile();
            this.paketServisButton = new MetroFramework.Controls.MetroTile();
            this.printButton = new MetroFramework.Controls.MetroTile();
            this.productReturnButton = new MetroFramework.Controls.MetroTile();
            this.discountTile = new MetroFramework.Controls.MetroTile();
            this.seePriceButton = new MetroFramework.Controls.MetroTile();
            this.addCashButton = new MetroFramework.Controls.MetroTile();
            this.metroPanel3 = new MetroFramework.Controls.MetroPanel();
            this.remainderLabel = new MetroFramework.Controls.MetroLabel();
            this.remainderTextBox = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.cmbTeraziPortu = new MetroFramework.Controls.MetroComboBox();
            this.txtAgirlik = new MetroFramework.Controls.MetroTextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.flowLayoutPanel3 = new System.Windows.Forms.Panel();
            this.quickSalesSplitter = new System.Windows.Forms.Splitter();
            this.metroPanel2 = new MetroFramework.Controls.MetroPanel();
            this.metroPanel4 = new MetroFramework.Controls.MetroPanel();
            this.salesGrid = new MetroFramework.Controls.MetroGrid();
            this.INDEX = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NAME = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.QUANTITY = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SALESPRICE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.KDV = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.STOCKQUANTITY = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TOTALPRICE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.BARCODE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.metroPanel1 = new MetroFramework.Controls.MetroPanel();
            this.quicksalesOpenCloseMetroTile = new MetroFramework.Controls.MetroTile();
            this.metroTabControl1 = new MetroFramework.Controls.MetroTabControl();
            this.metroTabPage1 = new MetroFramework.Controls.MetroTabPage();
            this.metroTabPage3 = new MetroFramework.Controls.MetroTabPage();
            this.metroTile1 = new MetroFramework.Controls.MetroTile();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.keyboardButton = new MetroFramework.Controls.MetroTile();
            this.notificationPcitureBox = new System.Windows.Forms.PictureBox();
            this.flowLayoutPanel1.SuspendLayout();
            this.paymentGroup.SuspendLayout();
            this.metroPanel3.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.flowLayoutPanel3.SuspendLayout();
            this.metroPanel2.SuspendLayout();
            this.metroPanel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.salesGrid)).BeginInit();
            this.metroPanel1.SuspendLayout();
            this.metroTabControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.notificationPcitureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // amountTextBox
            // 
            this.amountTextBox.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            // 
            // 
            // 
            this.amountTextBox.CustomButton.Image = null;
            this.amountTextBox.CustomButton.Location = new System.Drawing.Point(33, 1);
            this.amountTextBox.CustomButton.Name = "";
            this.amountTextBox.CustomButton.Size = new System.Drawing.Size(33, 33);
            this.amountTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.amountTextBox.CustomButton.TabIndex = 1;
            this.amountTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.amountTextBox.CustomButton.UseSelectable = true;
            this.amountTextBox.CustomButton.Visible = false;
            this.amountTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.amountTextBox.Lines = new string[0];
            this.amountTextBox.Location = new System.Drawing.Point(1, 117);
            this.amountTextBox.Margin = new System.Windows.Forms.Padding(1, 5, 1, 3);
            this.amountTextBox.MaxLength = 32767;
            this.amountTextBox.Name = "amountTextBox";
            this.amountTextBox.PasswordChar = '\0';
            this.amountTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.amountTextBox.SelectedText = "";
            this.amountTextBox.SelectionLength = 0;
            this.amountTextBox.SelectionStart = 0;
            this.amountTextBox.Size = new System.Drawing.Size(202, 35);
            this.amountTextBox.TabIndex = 3;
            this.amountTextBox.UseSelectable = true;
            this.amountTextBox.WaterMark = "Miktar";
            this.amountTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.amountTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.amountTextBox.TextChanged += new System.EventHandler(this.AmountTextBox_TextChanged);
            this.amountTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AmountTextBox_KeyDown);
            this.amountTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.AmountTextBox_KeyPress);
            // 
            // barcodeTextBox
            // 
            // 
            // 
            // 
            this.barcodeTextBox.CustomButton.Image = null;
            this.barcodeTextBox.CustomButton.Location = new System.Drawing.Point(166, 2);
            this.barcodeTextBox.CustomButton.Name = "";
            this.barcodeTextBox.CustomButton.Size = new System.Drawing.Size(33, 33);
            this.barcodeTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.barcodeTextBox.CustomButton.TabIndex = 1;
            this.barcodeTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.barcodeTextBox.CustomButton.UseSelectable = true;
            this.barcodeTextBox.CustomButton.Visible = false;
            this.barcodeTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.barcodeTextBox.Lines = new string[0];
            this.barcodeTextBox.Location = new System.Drawing.Point(1, 73);
            this.barcodeTextBox.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.barcodeTextBox.MaxLength = 18;
            this.barcodeTextBox.Name = "barcodeTextBox";
            this.barcodeTextBox.PasswordChar = '\0';
            this.barcodeTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.barcodeTextBox.SelectedText = "";
            this.barcodeTextBox.SelectionLength = 0;
            this.barcodeTextBox.SelectionStart = 0;
            this.barcodeTextBox.Size = new System.Drawing.Size(202, 38);
            this.barcodeTextBox.TabIndex = 1;
            this.barcodeTextBox.UseSelectable = true;
            this.barcodeTextBox.WaterMark = "Barkod";
            this.barcodeTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.barcodeTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.barcodeTextBox.TextChanged += new System.EventHandler(this.BarcodeTextBox_TextChanged);
            this.barcodeTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BarcodeTextBox_KeyPress);
            // 
            // totalAmountlabel1
            // 
            this.totalAmountlabel1.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.totalAmountlabel1.BackColor = System.Drawing.Color.FromArgb(240, 245, 250);
            this.totalAmountlabel1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.totalAmountlabel1.Font = new System.Drawing.Font("Segoe UI", 30F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.totalAmountlabel1.ForeColor = System.Drawing.Color.FromArgb(0, 120, 215);
            this.totalAmountlabel1.Location = new System.Drawing.Point(3, 0);
            this.totalAmountlabel1.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.totalAmountlabel1.Name = "totalAmountlabel1";
            this.totalAmountlabel1.Size = new System.Drawing.Size(212, 65);
            this.totalAmountlabel1.TabIndex = 0;
            this.totalAmountlabel1.Text = "0.00";
            this.totalAmountlabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.totalAmountlabel1.TextChanged += new System.EventHandler(this.TotalAmountlabel1_TextChanged);
            // 
            // remainderPageButton
            // 
            this.remainderPageButton.BackColor = System.Drawing.Color.FromArgb(240, 245, 250);
            this.remainderPageButton.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(240, 245, 250);
            this.remainderPageButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.remainderPageButton.Font = new System.Drawing.Font("Segoe UI Semibold", 30F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.remainderPageButton.ForeColor = System.Drawing.Color.FromArgb(0, 120, 215);
            this.remainderPageButton.Location = new System.Drawing.Point(217, 0);
            this.remainderPageButton.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.remainderPageButton.Name = "remainderPageButton";
            this.remainderPageButton.Padding = new System.Windows.Forms.Padding(0);
            this.remainderPageButton.Size = new System.Drawing.Size(47, 65);
            this.remainderPageButton.TabIndex = 2;
            this.remainderPageButton.Text = "₺";
            this.remainderPageButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.remainderPageButton.UseVisualStyleBackColor = false;
            this.remainderPageButton.Click += new System.EventHandler(this.RemainderPageButton_Click);
            this.remainderPageButton.Enter += new System.EventHandler(this.RemainderPageButton_Enter);
            // 
            // helpButton
            // 
            this.helpButton.ActiveControl = null;
            this.helpButton.Location = new System.Drawing.Point(3, 5);
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new System.Drawing.Size(29, 29);
            this.helpButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.helpButton.TabIndex = 16;
            this.helpButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.helpButton.TileImage = global::MelsaFen.Properties.Resources.question;
            this.helpButton.TileImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.helpButton.UseCustomBackColor = true;
            this.helpButton.UseCustomForeColor = true;
            this.helpButton.UseSelectable = true;
            this.helpButton.UseTileImage = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.totalAmountlabel1);
            this.flowLayoutPanel1.Controls.Add(this.remainderPageButton);
            this.flowLayoutPanel1.Controls.Add(this.barcodeTextBox);
            this.flowLayoutPanel1.Controls.Add(this.filterProductByNameButton);
            this.flowLayoutPanel1.Controls.Add(this.amountTextBox);
            this.flowLayoutPanel1.Controls.Add(this.salesPriceComboBox);
            this.flowLayoutPanel1.Controls.Add(this.changeAmountButton);
            this.flowLayoutPanel1.Controls.Add(this.clearCartButton);
            this.flowLayoutPanel1.Controls.Add(this.removeProductButton);
            this.flowLayoutPanel1.Controls.Add(this.paymentGroup);
            this.flowLayoutPanel1.Controls.Add(this.submitButton);
            this.flowLayoutPanel1.Controls.Add(this.paketServisButton);
            this.flowLayoutPanel1.Controls.Add(this.printButton);
            this.flowLayoutPanel1.Controls.Add(this.productReturnButton);
            this.flowLayoutPanel1.Controls.Add(this.discountTile);
            this.flowLayoutPanel1.Controls.Add(this.seePriceButton);
            this.flowLayoutPanel1.Controls.Add(this.addCashButton);
            this.flowLayoutPanel1.Controls.Add(this.metroPanel3);
            this.flowLayoutPanel1.Controls.Add(this.cmbTeraziPortu);
            this.flowLayoutPanel1.Controls.Add(this.txtAgirlik);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(267, 644);
            this.flowLayoutPanel1.TabIndex = 34;
            this.flowLayoutPanel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.flowLayoutPanel1.BackColor = System.Drawing.Color.FromArgb(240, 245, 250);
            // 
            // filterProductByNameButton
            // 
            this.filterProductByNameButton.Location = new System.Drawing.Point(205, 73);
            this.filterProductByNameButton.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.filterProductByNameButton.Name = "filterProductByNameButton";
            this.filterProductByNameButton.Size = new System.Drawing.Size(56, 38);
            this.filterProductByNameButton.TabIndex = 2;
            this.filterProductByNameButton.Text = "Ara";
            this.filterProductByNameButton.UseSelectable = true;
            this.filterProductByNameButton.Click += new System.EventHandler(this.filterProductByNameButton_Click);
            // 
            // salesPriceComboBox
            // 
            this.salesPriceComboBox.FontSize = MetroFramework.MetroComboBoxSize.Tall;
            this.salesPriceComboBox.FormattingEnabled = true;
            this.salesPriceComboBox.IntegralHeight = false;
            this.salesPriceComboBox.ItemHeight = 29;
            this.salesPriceComboBox.Items.AddRange(new object[] {
            "1. Satış Fiyatı",
            "2. Satış Fiyatı",
            "3. Satış Fiyatı",
            "4. Satış Fiyatı",
            "5. Satış Fiyatı"});
            this.salesPriceComboBox.Location = new System.Drawing.Point(3, 117);
            this.salesPriceComboBox.Name = "salesPriceComboBox";
            this.salesPriceComboBox.PromptText = "Satış Fiyatı";
            this.salesPriceComboBox.Size = new System.Drawing.Size(202, 35);
            this.salesPriceComboBox.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.salesPriceComboBox.TabIndex = 22;
            this.salesPriceComboBox.UseSelectable = true;
            this.salesPriceComboBox.SelectedIndexChanged += new System.EventHandler(this.salesPriceComboBox_SelectedIndexChanged);
            // 
            // changeAmountButton
            // 
            this.changeAmountButton.Location = new System.Drawing.Point(205, 117);
            this.changeAmountButton.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.changeAmountButton.Name = "changeAmountButton";
            this.changeAmountButton.Size = new System.Drawing.Size(56, 35);
            this.changeAmountButton.TabIndex = 4;
            this.changeAmountButton.Text = "Değiştir";
            this.changeAmountButton.UseSelectable = true;
            this.changeAmountButton.Click += new System.EventHandler(this.changeAmountButton_Click);
            // 
            // clearCartButton
            // 
            this.clearCartButton.ActiveControl = null;
            this.clearCartButton.Location = new System.Drawing.Point(3, 158);
            this.clearCartButton.Margin = new System.Windows.Forms.Padding(3, 10, 3, 3);
            this.clearCartButton.Name = "clearCartButton";
            this.clearCartButton.Size = new System.Drawing.Size(125, 62);
            this.clearCartButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.clearCartButton.TabIndex = 5;
            this.clearCartButton.Text = "Temizle [F9]";
            this.clearCartButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.clearCartButton.TileImage = global::MelsaFen.Properties.Resources.ProductDelete21;
            this.clearCartButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.clearCartButton.UseCustomBackColor = true;
            this.clearCartButton.UseCustomForeColor = true;
            this.clearCartButton.UseSelectable = true;
            this.clearCartButton.UseTileImage = true;
            this.clearCartButton.Click += new System.EventHandler(this.ClearCartButton_Click);
            // 
            // removeProductButton
            // 
            this.removeProductButton.ActiveControl = null;
            this.removeProductButton.Location = new System.Drawing.Point(134, 158);
            this.removeProductButton.Margin = new System.Windows.Forms.Padding(3, 10, 3, 3);
            this.removeProductButton.Name = "removeProductButton";
            this.removeProductButton.Size = new System.Drawing.Size(125, 62);
            this.removeProductButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.removeProductButton.TabIndex = 6;
            this.removeProductButton.Text = "Ürün Sil [F10]";
            this.removeProductButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.removeProductButton.TileImage = global::MelsaFen.Properties.Resources.ProductDelete;
            this.removeProductButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.removeProductButton.UseCustomBackColor = true;
            this.removeProductButton.UseCustomForeColor = true;
            this.removeProductButton.UseSelectable = true;
            this.removeProductButton.UseTileImage = true;
            this.removeProductButton.Click += new System.EventHandler(this.RemoveProductButton_Click);
            // 
            // paymentGroup
            // 
            this.paymentGroup.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.paymentGroup.BackColor = System.Drawing.Color.White;
            this.paymentGroup.Controls.Add(this.partialRadio);
            this.paymentGroup.Controls.Add(this.onCreditRadio);
            this.paymentGroup.Controls.Add(this.foodCardRadio);
            this.paymentGroup.Controls.Add(this.creditCardRadio);
            this.paymentGroup.Controls.Add(this.cashRadio);
            this.paymentGroup.Font = new System.Drawing.Font("Segoe UI", 9.75F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.paymentGroup.ForeColor = System.Drawing.SystemColors.InfoText;
            this.paymentGroup.Location = new System.Drawing.Point(2, 225);
            this.paymentGroup.Margin = new System.Windows.Forms.Padding(2);
            this.paymentGroup.Name = "paymentGroup";
            this.paymentGroup.Padding = new System.Windows.Forms.Padding(2);
            this.paymentGroup.Size = new System.Drawing.Size(261, 60);
            this.paymentGroup.TabIndex = 7;
            this.paymentGroup.TabStop = false;
            this.paymentGroup.Text = "Ödeme Şekli";
            // 
            // partialRadio
            // 
            this.partialRadio.AutoSize = true;
            this.partialRadio.Cursor = System.Windows.Forms.Cursors.Hand;
            this.partialRadio.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.partialRadio.FontWeight = MetroFramework.MetroCheckBoxWeight.Light;
            this.partialRadio.ForeColor = System.Drawing.SystemColors.InfoText;
            this.partialRadio.Location = new System.Drawing.Point(8, 38);
            this.partialRadio.Name = "partialRadio";
            this.partialRadio.Size = new System.Drawing.Size(63, 19);
            this.partialRadio.TabIndex = 4;
            this.partialRadio.TabStop = true;
            this.partialRadio.Text = "Parçalı";
            this.partialRadio.UseCustomBackColor = true;
            this.partialRadio.UseCustomForeColor = true;
            this.partialRadio.UseSelectable = true;
            // 
            // onCreditRadio
            // 
            this.onCreditRadio.AutoSize = true;
            this.onCreditRadio.Cursor = System.Windows.Forms.Cursors.Hand;
            this.onCreditRadio.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.onCreditRadio.FontWeight = MetroFramework.MetroCheckBoxWeight.Light;
            this.onCreditRadio.ForeColor = System.Drawing.SystemColors.InfoText;
            this.onCreditRadio.Location = new System.Drawing.Point(200, 18);
            this.onCreditRadio.Name = "onCreditRadio";
            this.onCreditRadio.Size = new System.Drawing.Size(49, 19);
            this.onCreditRadio.TabIndex = 3;
            this.onCreditRadio.TabStop = true;
            this.onCreditRadio.Text = "Cari";
            this.onCreditRadio.UseCustomBackColor = true;
            this.onCreditRadio.UseCustomForeColor = true;
            this.onCreditRadio.UseSelectable = true;
            // 
            // foodCardRadio
            // 
            this.foodCardRadio.AutoSize = true;
            this.foodCardRadio.Cursor = System.Windows.Forms.Cursors.Hand;
            this.foodCardRadio.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.foodCardRadio.FontWeight = MetroFramework.MetroCheckBoxWeight.Light;
            this.foodCardRadio.ForeColor = System.Drawing.SystemColors.InfoText;
            this.foodCardRadio.Location = new System.Drawing.Point(133, 18);
            this.foodCardRadio.Name = "foodCardRadio";
            this.foodCardRadio.Size = new System.Drawing.Size(61, 19);
            this.foodCardRadio.TabIndex = 2;
            this.foodCardRadio.TabStop = true;
            this.foodCardRadio.Text = "Yemek";
            this.foodCardRadio.UseCustomBackColor = true;
            this.foodCardRadio.UseCustomForeColor = true;
            this.foodCardRadio.UseSelectable = true;
            // 
            // creditCardRadio
            // 
            this.creditCardRadio.AutoSize = true;
            this.creditCardRadio.Cursor = System.Windows.Forms.Cursors.Hand;
            this.creditCardRadio.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.creditCardRadio.FontWeight = MetroFramework.MetroCheckBoxWeight.Light;
            this.creditCardRadio.ForeColor = System.Drawing.SystemColors.InfoText;
            this.creditCardRadio.Location = new System.Drawing.Point(65, 18);
            this.creditCardRadio.Name = "creditCardRadio";
            this.creditCardRadio.Size = new System.Drawing.Size(62, 19);
            this.creditCardRadio.TabIndex = 1;
            this.creditCardRadio.TabStop = true;
            this.creditCardRadio.Text = "K.Kartı";
            this.creditCardRadio.UseCustomBackColor = true;
            this.creditCardRadio.UseCustomForeColor = true;
            this.creditCardRadio.UseSelectable = true;
            this.creditCardRadio.CheckedChanged += new System.EventHandler(this.CreditCardRadio_CheckedChanged);
            // 
            // cashRadio
            // 
            this.cashRadio.AutoSize = true;
            this.cashRadio.Cursor = System.Windows.Forms.Cursors.Hand;
            this.cashRadio.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.cashRadio.FontWeight = MetroFramework.MetroCheckBoxWeight.Light;
            this.cashRadio.ForeColor = System.Drawing.SystemColors.InfoText;
            this.cashRadio.Location = new System.Drawing.Point(8, 18);
            this.cashRadio.Name = "cashRadio";
            this.cashRadio.Size = new System.Drawing.Size(55, 19);
            this.cashRadio.Style = MetroFramework.MetroColorStyle.Blue;
            this.cashRadio.TabIndex = 0;
            this.cashRadio.TabStop = true;
            this.cashRadio.Text = "Nakit";
            this.cashRadio.UseCustomBackColor = true;
            this.cashRadio.UseCustomForeColor = true;
            this.cashRadio.UseSelectable = true;
            this.cashRadio.CheckedChanged += new System.EventHandler(this.CashRadio_CheckedChanged);
            // 
            // submitButton
            // 
            this.submitButton.ActiveControl = null;
            this.submitButton.BackColor = System.Drawing.Color.SeaGreen;
            this.submitButton.ForeColor = System.Drawing.SystemColors.Window;
            this.submitButton.Location = new System.Drawing.Point(3, 290);
            this.submitButton.Name = "submitButton";
            this.submitButton.Size = new System.Drawing.Size(125, 62);
            this.submitButton.Style = MetroFramework.MetroColorStyle.Green;
            this.submitButton.TabIndex = 8;
            this.submitButton.Text = "Satış Yap [F1]";
            this.submitButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.submitButton.TileImage = global::MelsaFen.Properties.Resources.submitbutton;
            this.submitButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.submitButton.UseCustomForeColor = true;
            this.submitButton.UseSelectable = true;
            this.submitButton.UseStyleColors = true;
            this.submitButton.UseTileImage = true;
            this.submitButton.Click += new System.EventHandler(this.SubmitButton_Click);
            // 
            // paketServisButton
            // 
            this.paketServisButton.ActiveControl = null;
            this.paketServisButton.BackColor = System.Drawing.Color.FromArgb(255, 128, 0);
            this.paketServisButton.ForeColor = System.Drawing.SystemColors.Window;
            this.paketServisButton.Location = new System.Drawing.Point(134, 290);
            this.paketServisButton.Name = "paketServisButton";
            this.paketServisButton.Size = new System.Drawing.Size(125, 62);
            this.paketServisButton.Style = MetroFramework.MetroColorStyle.Orange;
            this.paketServisButton.TabIndex = 25;
            this.paketServisButton.Text = "Paket Servis [F4]";
            this.paketServisButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.paketServisButton.TileImage = global::MelsaFen.Properties.Resources.submitbutton;
            this.paketServisButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.paketServisButton.UseCustomForeColor = true;
            this.paketServisButton.UseSelectable = true;
            this.paketServisButton.UseStyleColors = true;
            this.paketServisButton.UseTileImage = true;
            this.paketServisButton.Click += new System.EventHandler(this.PaketServisButton_Click);
            // 
            // printButton
            // 
            this.printButton.ActiveControl = null;
            this.printButton.BackColor = System.Drawing.Color.FromArgb(240, 245, 250);
            this.printButton.Cursor = System.Windows.Forms.Cursors.Default;
            this.printButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.printButton.Location = new System.Drawing.Point(134, 290);
            this.printButton.Name = "printButton";
            this.printButton.Size = new System.Drawing.Size(125, 75);
            this.printButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.printButton.TabIndex = 9;
            this.printButton.Text = "Yazdır [F2]";
            this.printButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.printButton.TileImage = global::MelsaFen.Properties.Resources.printer;
            this.printButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.printButton.UseCustomBackColor = true;
            this.printButton.UseCustomForeColor = true;
            this.printButton.UseSelectable = true;
            this.printButton.UseTileImage = true;
            this.printButton.Visible = false;
            this.printButton.Click += new System.EventHandler(this.PrintButton_Click);
            // 
            // productReturnButton
            // 
            this.productReturnButton.ActiveControl = null;
            this.productReturnButton.Location = new System.Drawing.Point(3, 371);
            this.productReturnButton.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.productReturnButton.Name = "productReturnButton";
            this.productReturnButton.Size = new System.Drawing.Size(125, 75);
            this.productReturnButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.productReturnButton.TabIndex = 10;
            this.productReturnButton.Text = "İade [F5]";
            this.productReturnButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.productReturnButton.TileImage = global::MelsaFen.Properties.Resources.produstReturn;
            this.productReturnButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.productReturnButton.UseCustomBackColor = true;
            this.productReturnButton.UseCustomForeColor = true;
            this.productReturnButton.UseSelectable = true;
            this.productReturnButton.UseTileImage = true;
            this.productReturnButton.Click += new System.EventHandler(this.ProductReturnButton_Click);
            // 
            // discountTile
            // 
            this.discountTile.ActiveControl = null;
            this.discountTile.Location = new System.Drawing.Point(134, 371);
            this.discountTile.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.discountTile.Name = "discountTile";
            this.discountTile.Size = new System.Drawing.Size(125, 75);
            this.discountTile.Style = MetroFramework.MetroColorStyle.Blue;
            this.discountTile.TabIndex = 18;
            this.discountTile.Text = "İndirim [F6]";
            this.discountTile.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.discountTile.TileImage = global::MelsaFen.Properties.Resources.discount11;
            this.discountTile.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.discountTile.UseCustomBackColor = true;
            this.discountTile.UseCustomForeColor = true;
            this.discountTile.UseSelectable = true;
            this.discountTile.UseTileImage = true;
            this.discountTile.Click += new System.EventHandler(this.discountTile_Click);
            // 
            // seePriceButton
            // 
            this.seePriceButton.ActiveControl = null;
            this.seePriceButton.Location = new System.Drawing.Point(3, 449);
            this.seePriceButton.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.seePriceButton.Name = "seePriceButton";
            this.seePriceButton.Size = new System.Drawing.Size(125, 75);
            this.seePriceButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.seePriceButton.TabIndex = 11;
            this.seePriceButton.Text = "Fiyat Gör [F11]";
            this.seePriceButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.seePriceButton.TileImage = global::MelsaFen.Properties.Resources.productFilter;
            this.seePriceButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.seePriceButton.UseCustomBackColor = true;
            this.seePriceButton.UseCustomForeColor = true;
            this.seePriceButton.UseSelectable = true;
            this.seePriceButton.UseTileImage = true;
            this.seePriceButton.Click += new System.EventHandler(this.SeePriceButton_Click);
            // 
            // addCashButton
            // 
            this.addCashButton.ActiveControl = null;
            this.addCashButton.BackColor = System.Drawing.Color.FromArgb(240, 245, 250);
            this.addCashButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.addCashButton.Location = new System.Drawing.Point(134, 449);
            this.addCashButton.Name = "addCashButton";
            this.addCashButton.Size = new System.Drawing.Size(125, 75);
            this.addCashButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.addCashButton.TabIndex = 19;
            this.addCashButton.Text = "Muhtelif [F12]";
            this.addCashButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.addCashButton.TileImage = global::MelsaFen.Properties.Resources.moneycash;
            this.addCashButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.addCashButton.UseCustomBackColor = true;
            this.addCashButton.UseCustomForeColor = true;
            this.addCashButton.UseSelectable = true;
            this.addCashButton.UseTileImage = true;
            this.addCashButton.Click += new System.EventHandler(this.addCashButton_Click);
            // 
            // metroPanel3
            // 
            this.metroPanel3.Controls.Add(this.remainderLabel);
            this.metroPanel3.Controls.Add(this.remainderTextBox);
            this.metroPanel3.Controls.Add(this.metroLabel1);
            this.metroPanel3.BackColor = System.Drawing.Color.FromArgb(240, 245, 250);
            this.metroPanel3.UseCustomBackColor = true;
            this.metroPanel3.HorizontalScrollbarBarColor = true;
            this.metroPanel3.HorizontalScrollbarHighlightOnWheel = false;
            this.metroPanel3.HorizontalScrollbarSize = 10;
            this.metroPanel3.Location = new System.Drawing.Point(3, 527);
            this.metroPanel3.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.metroPanel3.Name = "metroPanel3";
            this.metroPanel3.Size = new System.Drawing.Size(260, 71);
            this.metroPanel3.TabIndex = 12;
            this.metroPanel3.VerticalScrollbarBarColor = true;
            this.metroPanel3.VerticalScrollbarHighlightOnWheel = false;
            this.metroPanel3.VerticalScrollbarSize = 10;
            // 
            // remainderLabel
            // 
            this.remainderLabel.AutoSize = true;
            this.remainderLabel.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.remainderLabel.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.remainderLabel.Location = new System.Drawing.Point(8, 44);
            this.remainderLabel.Name = "remainderLabel";
            this.remainderLabel.Size = new System.Drawing.Size(186, 25);
            this.remainderLabel.TabIndex = 17;
            this.remainderLabel.Text = "Para üstü hesaplaması";
            this.remainderLabel.UseCustomForeColor = true;
            // 
            // remainderTextBox
            // 
            // 
            // 
            // 
            this.remainderTextBox.CustomButton.Image = null;
            this.remainderTextBox.CustomButton.Location = new System.Drawing.Point(118, 1);
            this.remainderTextBox.CustomButton.Name = "";
            this.remainderTextBox.CustomButton.Size = new System.Drawing.Size(33, 33);
            this.remainderTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.remainderTextBox.CustomButton.TabIndex = 1;
            this.remainderTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.remainderTextBox.CustomButton.UseSelectable = true;
            this.remainderTextBox.CustomButton.Visible = false;
            this.remainderTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.remainderTextBox.Lines = new string[0];
            this.remainderTextBox.Location = new System.Drawing.Point(95, 3);
            this.remainderTextBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.remainderTextBox.MaxLength = 7;
            this.remainderTextBox.Name = "remainderTextBox";
            this.remainderTextBox.PasswordChar = '\0';
            this.remainderTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.remainderTextBox.SelectedText = "";
            this.remainderTextBox.SelectionLength = 0;
            this.remainderTextBox.SelectionStart = 0;
            this.remainderTextBox.Size = new System.Drawing.Size(152, 35);
            this.remainderTextBox.TabIndex = 13;
            this.remainderTextBox.UseSelectable = true;
            this.remainderTextBox.WaterMark = "Fiyat";
            this.remainderTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.remainderTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.remainderTextBox.TextChanged += new System.EventHandler(this.RemainderTextBox_TextChanged);
            this.remainderTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.RemainderTextBox_KeyPress);
            // 
            // metroLabel1
            // 
            this.metroLabel1.AutoSize = true;
            this.metroLabel1.Location = new System.Drawing.Point(3, 12);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(78, 19);
            this.metroLabel1.TabIndex = 23;
            this.metroLabel1.Text = "Alınan Para:";
            // 
            // cmbTeraziPortu
            // 
            this.cmbTeraziPortu.FontSize = MetroFramework.MetroComboBoxSize.Tall;
            this.cmbTeraziPortu.FormattingEnabled = true;
            this.cmbTeraziPortu.IntegralHeight = false;
            this.cmbTeraziPortu.ItemHeight = 29;
            this.cmbTeraziPortu.Location = new System.Drawing.Point(3, 604);
            this.cmbTeraziPortu.Name = "cmbTeraziPortu";
            this.cmbTeraziPortu.PromptText = "Terazi Portu";
            this.cmbTeraziPortu.Size = new System.Drawing.Size(129, 35);
            this.cmbTeraziPortu.TabIndex = 23;
            this.cmbTeraziPortu.UseSelectable = true;
            this.cmbTeraziPortu.SelectedIndexChanged += new System.EventHandler(this.cmbTeraziPortu_SelectedIndexChanged);
            // 
            // txtAgirlik
            // 
            this.txtAgirlik.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            // 
            // 
            // 
            this.txtAgirlik.CustomButton.Image = null;
            this.txtAgirlik.CustomButton.Location = new System.Drawing.Point(80, 1);
            this.txtAgirlik.CustomButton.Name = "";
            this.txtAgirlik.CustomButton.Size = new System.Drawing.Size(33, 33);
            this.txtAgirlik.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtAgirlik.CustomButton.TabIndex = 1;
            this.txtAgirlik.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtAgirlik.CustomButton.UseSelectable = true;
            this.txtAgirlik.CustomButton.Visible = false;
            this.txtAgirlik.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.txtAgirlik.Lines = new string[] {
        "0.00"};
            this.txtAgirlik.Location = new System.Drawing.Point(136, 604);
            this.txtAgirlik.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.txtAgirlik.MaxLength = 32767;
            this.txtAgirlik.Name = "txtAgirlik";
            this.txtAgirlik.PasswordChar = '\0';
            this.txtAgirlik.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtAgirlik.SelectedText = "";
            this.txtAgirlik.SelectionLength = 0;
            this.txtAgirlik.SelectionStart = 0;
            this.txtAgirlik.Size = new System.Drawing.Size(114, 35);
            this.txtAgirlik.TabIndex = 24;
            this.txtAgirlik.Text = "0.00";
            this.txtAgirlik.UseSelectable = true;
            this.txtAgirlik.WaterMark = "Ağırlık";
            this.txtAgirlik.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtAgirlik.WaterMarkFont = new System.Drawing.Font("Segoe UI", 15F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Window;
            this.panel1.Controls.Add(this.pictureBox3);
            this.panel1.Controls.Add(this.flowLayoutPanel1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(20, 30);
            this.panel1.Margin = new System.Windows.Forms.Padding(2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(270, 650);
            this.panel1.TabIndex = 1;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox3.Image = global::MelsaFen.Properties.Resources.welsaviaOctopus;
            this.pictureBox3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox3.Location = new System.Drawing.Point(4, 649);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(261, 59);
            this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox3.TabIndex = 37;
            this.pictureBox3.TabStop = false;
            this.pictureBox3.Visible = false;
            this.pictureBox3.Click += new System.EventHandler(this.pictureBox3_Click);
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.Controls.Add(this.metroPanel2);
            this.flowLayoutPanel3.Controls.Add(this.quickSalesSplitter);
            this.flowLayoutPanel3.Controls.Add(this.flowLayoutPanel2);
            this.flowLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel3.Location = new System.Drawing.Point(290, 30);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.flowLayoutPanel3.Size = new System.Drawing.Size(734, 650);
            this.flowLayoutPanel3.TabIndex = 20;
            this.flowLayoutPanel3.Paint += new System.Windows.Forms.PaintEventHandler(this.FlowLayoutPanel3_Paint);
            // 
            // quickSalesSplitter
            // 
            this.quickSalesSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.quickSalesSplitter.BackColor = System.Drawing.Color.FromArgb(200, 200, 200);
            this.quickSalesSplitter.Size = new System.Drawing.Size(734, 5);
            this.quickSalesSplitter.MinSize = 90;
            this.quickSalesSplitter.TabStop = false;
            this.quickSalesSplitter.Cursor = System.Windows.Forms.Cursors.HSplit;
            this.quickSalesSplitter.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.QuickSalesSplitter_SplitterMoved);
            // 
            // metroPanel2
            // 
            this.metroPanel2.Controls.Add(this.metroPanel4);
            this.metroPanel2.Controls.Add(this.metroPanel1);
            this.metroPanel2.Controls.Add(this.metroTile1);
            this.metroPanel2.HorizontalScrollbarBarColor = true;
            this.metroPanel2.HorizontalScrollbarHighlightOnWheel = false;
            this.metroPanel2.HorizontalScrollbarSize = 10;
            this.metroPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.metroPanel2.Location = new System.Drawing.Point(0, 0);
            this.metroPanel2.Name = "metroPanel2";
            this.metroPanel2.Size = new System.Drawing.Size(835, 351);
            this.metroPanel2.TabIndex = 0;
            this.metroPanel2.VerticalScrollbarBarColor = true;
            this.metroPanel2.VerticalScrollbarHighlightOnWheel = false;
            this.metroPanel2.VerticalScrollbarSize = 10;
            // 
            // metroPanel4
            // 
            this.metroPanel4.Controls.Add(this.salesGrid);
            this.metroPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.metroPanel4.HorizontalScrollbarBarColor = true;
            this.metroPanel4.HorizontalScrollbarHighlightOnWheel = false;
            this.metroPanel4.HorizontalScrollbarSize = 10;
            this.metroPanel4.Location = new System.Drawing.Point(0, 44);
            this.metroPanel4.Name = "metroPanel4";
            this.metroPanel4.Size = new System.Drawing.Size(835, 307);
            this.metroPanel4.TabIndex = 22;
            this.metroPanel4.VerticalScrollbarBarColor = true;
            this.metroPanel4.VerticalScrollbarHighlightOnWheel = false;
            this.metroPanel4.VerticalScrollbarSize = 10;
            // 
            // salesGrid
            // 
            this.salesGrid.AllowUserToAddRows = false;
            this.salesGrid.AllowUserToDeleteRows = false;
            this.salesGrid.AllowUserToOrderColumns = true;
            this.salesGrid.AllowUserToResizeRows = false;
            this.salesGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.salesGrid.BackgroundColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.salesGrid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.salesGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.salesGrid.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
            this.salesGrid.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Sunken;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(0, 174, 219);
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.FromArgb(17, 17, 17);
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.salesGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.salesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.salesGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.INDEX,
            this.NAME,
            this.QUANTITY,
            this.SALESPRICE,
            this.KDV,
            this.STOCKQUANTITY,
            this.TOTALPRICE,
            this.BARCODE});
            this.salesGrid.Cursor = System.Windows.Forms.Cursors.Default;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Segoe UI", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.Color.FromArgb(17, 17, 17);
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.salesGrid.DefaultCellStyle = dataGridViewCellStyle2;
            this.salesGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.salesGrid.EnableHeadersVisualStyles = false;
            this.salesGrid.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.salesGrid.GridColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.salesGrid.Location = new System.Drawing.Point(0, 0);
            this.salesGrid.MultiSelect = false;
            this.salesGrid.Name = "salesGrid";
            this.salesGrid.ReadOnly = true;
            this.salesGrid.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.FromArgb(0, 174, 219);
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            dataGridViewCellStyle3.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.Color.FromArgb(17, 17, 17);
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.salesGrid.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.salesGrid.RowHeadersVisible = false;
            this.salesGrid.RowHeadersWidth = 51;
            this.salesGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Segoe UI", 16F);
            dataGridViewCellStyle4.ForeColor = System.Drawing.Color.Black;
            this.salesGrid.RowsDefaultCellStyle = dataGridViewCellStyle4;
            this.salesGrid.RowTemplate.DividerHeight = 1;
            this.salesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.salesGrid.Size = new System.Drawing.Size(835, 307);
            this.salesGrid.TabIndex = 17;
            this.salesGrid.UseCustomBackColor = true;
            this.salesGrid.UseCustomForeColor = true;
            this.salesGrid.UseStyleColors = true;
            this.salesGrid.Scroll += new System.Windows.Forms.ScrollEventHandler(this.SalesGrid_Scroll);
            this.salesGrid.Click += new System.EventHandler(this.SalesGrid_Click);
            this.salesGrid.DoubleClick += new System.EventHandler(this.salesGrid_DoubleClick);
            // 
            // INDEX
            // 
            this.INDEX.HeaderText = "#";
            this.INDEX.MinimumWidth = 6;
            this.INDEX.Name = "INDEX";
            this.INDEX.ReadOnly = true;
            this.INDEX.Width = 35;
            // 
            // NAME
            // 
            this.NAME.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.NAME.DataPropertyName = "NAME";
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.NAME.DefaultCellStyle = dataGridViewCellStyle5;
            this.NAME.HeaderText = "ÜRÜN ADI";
            this.NAME.MinimumWidth = 210;
            this.NAME.Name = "NAME";
            this.NAME.ReadOnly = true;
            // 
            // QUANTITY
            // 
            this.QUANTITY.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.QUANTITY.DataPropertyName = "QUANTITY";
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.QUANTITY.DefaultCellStyle = dataGridViewCellStyle6;
            this.QUANTITY.HeaderText = "MİKTAR";
            this.QUANTITY.MinimumWidth = 95;
            this.QUANTITY.Name = "QUANTITY";
            this.QUANTITY.ReadOnly = true;
            this.QUANTITY.Width = 122;
            // 
            // SALESPRICE
            // 
            this.SALESPRICE.DataPropertyName = "SALESPRICE";
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.SALESPRICE.DefaultCellStyle = dataGridViewCellStyle7;
            this.SALESPRICE.HeaderText = "B. FİYATI";
            this.SALESPRICE.MinimumWidth = 130;
            this.SALESPRICE.Name = "SALESPRICE";
            this.SALESPRICE.ReadOnly = true;
            this.SALESPRICE.Width = 130;
            // 
            // KDV
            // 
            this.KDV.DataPropertyName = "KDV";
            dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.KDV.DefaultCellStyle = dataGridViewCellStyle8;
            this.KDV.HeaderText = "KDV";
            this.KDV.MinimumWidth = 80;
            this.KDV.Name = "KDV";
            this.KDV.ReadOnly = true;
            this.KDV.Width = 85;
            // 
            // STOCKQUANTITY
            // 
            this.STOCKQUANTITY.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.STOCKQUANTITY.DataPropertyName = "STOCKQUANTITY";
            dataGridViewCellStyle9.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.STOCKQUANTITY.DefaultCellStyle = dataGridViewCellStyle9;
            this.STOCKQUANTITY.HeaderText = "STOK";
            this.STOCKQUANTITY.MinimumWidth = 30;
            this.STOCKQUANTITY.Name = "STOCKQUANTITY";
            this.STOCKQUANTITY.ReadOnly = true;
            this.STOCKQUANTITY.Width = 97;
            // 
            // TOTALPRICE
            // 
            this.TOTALPRICE.DataPropertyName = "TOTALPRICE";
            dataGridViewCellStyle10.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.TOTALPRICE.DefaultCellStyle = dataGridViewCellStyle10;
            this.TOTALPRICE.HeaderText = "TUTAR";
            this.TOTALPRICE.MinimumWidth = 90;
            this.TOTALPRICE.Name = "TOTALPRICE";
            this.TOTALPRICE.ReadOnly = true;
            this.TOTALPRICE.Width = 109;
            // 
            // BARCODE
            // 
            this.BARCODE.DataPropertyName = "BARCODE";
            this.BARCODE.HeaderText = "BARKOD";
            this.BARCODE.MinimumWidth = 6;
            this.BARCODE.Name = "BARCODE";
            this.BARCODE.ReadOnly = true;
            this.BARCODE.Visible = false;
            this.BARCODE.Width = 125;
            // 
            // metroPanel1
            // 
            this.metroPanel1.Controls.Add(this.quicksalesOpenCloseMetroTile);
            this.metroPanel1.Controls.Add(this.metroTabControl1);
            this.metroPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.metroPanel1.HorizontalScrollbarBarColor = true;
            this.metroPanel1.HorizontalScrollbarHighlightOnWheel = false;
            this.metroPanel1.HorizontalScrollbarSize = 10;
            this.metroPanel1.Location = new System.Drawing.Point(0, 0);
            this.metroPanel1.Name = "metroPanel1";
            this.metroPanel1.Size = new System.Drawing.Size(835, 48);
            this.metroPanel1.TabIndex = 21;
            this.metroPanel1.VerticalScrollbarBarColor = true;
            this.metroPanel1.VerticalScrollbarHighlightOnWheel = false;
            this.metroPanel1.VerticalScrollbarSize = 10;
            // 
            // quicksalesOpenCloseMetroTile
            // 
            this.quicksalesOpenCloseMetroTile.ActiveControl = null;
            this.quicksalesOpenCloseMetroTile.Dock = System.Windows.Forms.DockStyle.Right;
            this.quicksalesOpenCloseMetroTile.Location = new System.Drawing.Point(790, 0);
            this.quicksalesOpenCloseMetroTile.Name = "quicksalesOpenCloseMetroTile";
            this.quicksalesOpenCloseMetroTile.Size = new System.Drawing.Size(45, 44);
            this.quicksalesOpenCloseMetroTile.TabIndex = 21;
            this.quicksalesOpenCloseMetroTile.TileImage = global::MelsaFen.Properties.Resources.right_arrow;
            this.quicksalesOpenCloseMetroTile.TileImageAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.quicksalesOpenCloseMetroTile.UseCustomBackColor = true;
            this.quicksalesOpenCloseMetroTile.UseSelectable = true;
            this.quicksalesOpenCloseMetroTile.UseTileImage = true;
            this.quicksalesOpenCloseMetroTile.Visible = false;
            this.quicksalesOpenCloseMetroTile.Click += new System.EventHandler(this.QuicksalesOpenCloseMetroTile_Click);
            // 
            // metroTabControl1
            // 
            this.metroTabControl1.Controls.Add(this.metroTabPage1);
            this.metroTabControl1.Controls.Add(this.metroTabPage3);
            this.metroTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.metroTabControl1.FontSize = MetroFramework.MetroTabControlSize.Tall;
            this.metroTabControl1.Location = new System.Drawing.Point(0, 0);
            this.metroTabControl1.Multiline = true;
            this.metroTabControl1.Name = "metroTabControl1";
            this.metroTabControl1.SelectedIndex = 0;
            this.metroTabControl1.Size = new System.Drawing.Size(835, 44);
            this.metroTabControl1.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
            this.metroTabControl1.Style = MetroFramework.MetroColorStyle.Orange;
            this.metroTabControl1.TabIndex = 15;
            this.metroTabControl1.UseSelectable = true;
            this.metroTabControl1.SelectedIndexChanged += new System.EventHandler(this.metroTabControl1_SelectedIndexChanged);
            // 
            // metroTabPage1
            // 
            this.metroTabPage1.HorizontalScrollbarBarColor = true;
            this.metroTabPage1.HorizontalScrollbarHighlightOnWheel = false;
            this.metroTabPage1.HorizontalScrollbarSize = 10;
            this.metroTabPage1.Location = new System.Drawing.Point(4, 44);
            this.metroTabPage1.Name = "metroTabPage1";
            this.metroTabPage1.Size = new System.Drawing.Size(827, 0);
            this.metroTabPage1.TabIndex = 0;
            this.metroTabPage1.Text = "1. Satış Ekranı";
            this.metroTabPage1.VerticalScrollbarBarColor = true;
            this.metroTabPage1.VerticalScrollbarHighlightOnWheel = false;
            this.metroTabPage1.VerticalScrollbarSize = 10;
            // 
            // metroTabPage3
            // 
            this.metroTabPage3.BackColor = System.Drawing.Color.Green;
            this.metroTabPage3.HorizontalScrollbarBarColor = true;
            this.metroTabPage3.HorizontalScrollbarHighlightOnWheel = false;
            this.metroTabPage3.HorizontalScrollbarSize = 10;
            this.metroTabPage3.Location = new System.Drawing.Point(4, 39);
            this.metroTabPage3.Name = "metroTabPage3";
            this.metroTabPage3.Size = new System.Drawing.Size(827, 1);
            this.metroTabPage3.TabIndex = 2;
            this.metroTabPage3.Text = "Ekle [F3]";
            this.metroTabPage3.VerticalScrollbarBarColor = true;
            this.metroTabPage3.VerticalScrollbarHighlightOnWheel = false;
            this.metroTabPage3.VerticalScrollbarSize = 10;
            // 
            // metroTile1
            // 
            this.metroTile1.ActiveControl = null;
            this.metroTile1.Location = new System.Drawing.Point(0, 0);
            this.metroTile1.Name = "metroTile1";
            this.metroTile1.Size = new System.Drawing.Size(75, 23);
            this.metroTile1.TabIndex = 23;
            this.metroTile1.UseSelectable = true;
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.AutoScroll = true;
            this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(0, 470);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(734, 180);
            this.flowLayoutPanel2.TabIndex = 18;
            this.flowLayoutPanel2.Visible = false;
            // 
            // metroLabel2
            // 
            this.metroLabel2.AutoSize = true;
            this.metroLabel2.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.metroLabel2.FontWeight = MetroFramework.MetroLabelWeight.Bold;
            this.metroLabel2.Location = new System.Drawing.Point(74, 5);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(253, 25);
            this.metroLabel2.TabIndex = 21;
            this.metroLabel2.Text = "Destek Hattı: 0000 000 00 00";
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox2.Location = new System.Drawing.Point(596, 6);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(114, 23);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 17;
            this.pictureBox2.TabStop = false;
            // 
            // keyboardButton
            // 
            this.keyboardButton.ActiveControl = null;
            this.keyboardButton.BackColor = System.Drawing.SystemColors.Window;
            this.keyboardButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.keyboardButton.Location = new System.Drawing.Point(38, 6);
            this.keyboardButton.Name = "keyboardButton";
            this.keyboardButton.Size = new System.Drawing.Size(29, 29);
            this.keyboardButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.keyboardButton.TabIndex = 27;
            this.keyboardButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.keyboardButton.TileImage = global::MelsaFen.Properties.Resources.keyboard;
            this.keyboardButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.keyboardButton.UseCustomBackColor = true;
            this.keyboardButton.UseCustomForeColor = true;
            this.keyboardButton.UseSelectable = true;
            this.keyboardButton.UseTileImage = true;
            this.keyboardButton.Click += new System.EventHandler(this.keyboardButton_Click);
            // 
            // notificationPcitureBox
            // 
            this.notificationPcitureBox.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.notificationPcitureBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.notificationPcitureBox.Location = new System.Drawing.Point(927, 6);
            this.notificationPcitureBox.Name = "notificationPcitureBox";
            this.notificationPcitureBox.Size = new System.Drawing.Size(32, 23);
            this.notificationPcitureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.notificationPcitureBox.TabIndex = 22;
            this.notificationPcitureBox.TabStop = false;
            this.notificationPcitureBox.Visible = false;
            this.notificationPcitureBox.Click += new System.EventHandler(this.notificationPcitureBox_Click);
            // 
            // SalesPage
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(1024, 760);
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Controls.Add(this.keyboardButton);
            this.Controls.Add(this.notificationPcitureBox);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.flowLayoutPanel3);
            this.Controls.Add(this.metroLabel2);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.panel1);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SalesPage";
            this.Padding = new System.Windows.Forms.Padding(20, 30, 0, 0);
            this.Text = "SATIS EKRANI";
            this.Activated += new System.EventHandler(this.SalesPage_Activated);
            this.Deactivate += new System.EventHandler(this.SalesPage_Deactivate);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SalesPage_FormClosing);
            this.Load += new System.EventHandler(this.SalesPage_Load);
            this.Shown += new System.EventHandler(this.SalesPage_Shown);
            this.Click += new System.EventHandler(this.SalesPage_Click);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SalesPage_KeyDown);
            this.Resize += new System.EventHandler(this.SalesPage_Resize);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.paymentGroup.ResumeLayout(false);
            this.paymentGroup.PerformLayout();
            this.metroPanel3.ResumeLayout(false);
            this.metroPanel3.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.metroPanel2.ResumeLayout(false);
            this.metroPanel4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.salesGrid)).EndInit();
            this.metroPanel1.ResumeLayout(false);
            this.metroTabControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.notificationPcitureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private MetroFramework.Controls.MetroTextBox amountTextBox;
        private MetroFramework.Controls.MetroTextBox barcodeTextBox;
        private System.Windows.Forms.Label totalAmountlabel1;
        private System.Windows.Forms.Button remainderPageButton;
        private MetroFramework.Controls.MetroTile helpButton;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private MetroFramework.Controls.MetroButton filterProductByNameButton;
        private MetroFramework.Controls.MetroComboBox salesPriceComboBox;
        private MetroFramework.Controls.MetroButton changeAmountButton;
        private MetroFramework.Controls.MetroTile clearCartButton;
        private MetroFramework.Controls.MetroTile removeProductButton;
        private System.Windows.Forms.GroupBox paymentGroup;
        private MetroFramework.Controls.MetroRadioButton partialRadio;
        private MetroFramework.Controls.MetroRadioButton onCreditRadio;
        private MetroFramework.Controls.MetroRadioButton foodCardRadio;
        private MetroFramework.Controls.MetroRadioButton creditCardRadio;
        private MetroFramework.Controls.MetroRadioButton cashRadio;
        private MetroFramework.Controls.MetroTile submitButton;
        private MetroFramework.Controls.MetroTile paketServisButton;
        private MetroFramework.Controls.MetroTile printButton;
        private MetroFramework.Controls.MetroTile productReturnButton;
        private MetroFramework.Controls.MetroTile discountTile;
        private MetroFramework.Controls.MetroTile seePriceButton;
        private MetroFramework.Controls.MetroTile addCashButton;
        private MetroFramework.Controls.MetroPanel metroPanel3;
        private MetroFramework.Controls.MetroLabel remainderLabel;
        private MetroFramework.Controls.MetroTextBox remainderTextBox;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroComboBox cmbTeraziPortu;
        private MetroFramework.Controls.MetroTextBox txtAgirlik;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.Panel flowLayoutPanel3;
        private System.Windows.Forms.Splitter quickSalesSplitter;
        private MetroFramework.Controls.MetroPanel metroPanel2;
        private MetroFramework.Controls.MetroPanel metroPanel4;
        private MetroFramework.Controls.MetroGrid salesGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn INDEX;
        private System.Windows.Forms.DataGridViewTextBoxColumn NAME;
        private System.Windows.Forms.DataGridViewTextBoxColumn QUANTITY;
        private System.Windows.Forms.DataGridViewTextBoxColumn SALESPRICE;
        private System.Windows.Forms.DataGridViewTextBoxColumn KDV;
        private System.Windows.Forms.DataGridViewTextBoxColumn STOCKQUANTITY;
        private System.Windows.Forms.DataGridViewTextBoxColumn TOTALPRICE;
        private System.Windows.Forms.DataGridViewTextBoxColumn BARCODE;
        private MetroFramework.Controls.MetroPanel metroPanel1;
        private MetroFramework.Controls.MetroTile quicksalesOpenCloseMetroTile;
        private MetroFramework.Controls.MetroTabControl metroTabControl1;
        private MetroFramework.Controls.MetroTabPage metroTabPage1;
        private MetroFramework.Controls.MetroTabPage metroTabPage3;
        private MetroFramework.Controls.MetroTile metroTile1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private MetroFramework.Controls.MetroLabel metroLabel2;
        private System.Windows.Forms.PictureBox pictureBox2;
        private MetroFramework.Controls.MetroTile keyboardButton;
        private System.Windows.Forms.PictureBox notificationPcitureBox;
    }
}
