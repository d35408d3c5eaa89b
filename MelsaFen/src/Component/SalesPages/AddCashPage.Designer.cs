namespace MelsaFen.Component.SalesPages
{
    partial class AddCashPage
    {
        private System.ComponentModel.IContainer components = null;
        private MetroFramework.Controls.MetroTile add5Button;
        private MetroFramework.Controls.MetroPanel metroPanel1;
        private MetroFramework.Controls.MetroTile add200Button;
        private MetroFramework.Controls.MetroTile add100Button;
        private MetroFramework.Controls.MetroTile add90Button;
        private MetroFramework.Controls.MetroTile add80Button;
        private MetroFramework.Controls.MetroTile add70Button;
        private MetroFramework.Controls.MetroTile add60Button;
        private MetroFramework.Controls.MetroTile add50Button;
        private MetroFramework.Controls.MetroTile add40Button;
        private MetroFramework.Controls.MetroTile add30Button;
        private MetroFramework.Controls.MetroTile add20Button;
        private MetroFramework.Controls.MetroTile add10Button;
        private System.Windows.Forms.Button remainderPageButton;
        private MetroFramework.Controls.MetroTile addCashButton;
        private MetroFramework.Controls.MetroButton addAmountButton;
        private MetroFramework.Controls.MetroTextBox customAmountTextBox;
        private MetroFramework.Controls.MetroTile undoButton;
        public System.Windows.Forms.Label totalAmountlabel1;
        private MetroFramework.Controls.MetroTile btnCancel1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.add5Button = new MetroFramework.Controls.MetroTile();
            this.metroPanel1 = new MetroFramework.Controls.MetroPanel();
            this.add200Button = new MetroFramework.Controls.MetroTile();
            this.add100Button = new MetroFramework.Controls.MetroTile();
            this.add90Button = new MetroFramework.Controls.MetroTile();
            this.add80Button = new MetroFramework.Controls.MetroTile();
            this.add70Button = new MetroFramework.Controls.MetroTile();
            this.add60Button = new MetroFramework.Controls.MetroTile();
            this.add50Button = new MetroFramework.Controls.MetroTile();
            this.add40Button = new MetroFramework.Controls.MetroTile();
            this.add30Button = new MetroFramework.Controls.MetroTile();
            this.add20Button = new MetroFramework.Controls.MetroTile();
            this.add10Button = new MetroFramework.Controls.MetroTile();
            this.totalAmountlabel1 = new System.Windows.Forms.Label();
            this.remainderPageButton = new System.Windows.Forms.Button();
            this.addCashButton = new MetroFramework.Controls.MetroTile();
            this.addAmountButton = new MetroFramework.Controls.MetroButton();
            this.customAmountTextBox = new MetroFramework.Controls.MetroTextBox();
            this.undoButton = new MetroFramework.Controls.MetroTile();
            this.btnCancel1 = new MetroFramework.Controls.MetroTile();
            this.metroPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // add5Button
            // 
            this.add5Button.ActiveControl = null;
            this.add5Button.BackColor = System.Drawing.SystemColors.Window;
            this.add5Button.ForeColor = System.Drawing.SystemColors.ControlText;
            this.add5Button.Location = new System.Drawing.Point(8, 15);
            this.add5Button.Name = "add5Button";
            this.add5Button.Size = new System.Drawing.Size(130, 73);
            this.add5Button.Style = MetroFramework.MetroColorStyle.Blue;
            this.add5Button.TabIndex = 3;
            this.add5Button.Text = "5TL Ekle";
            this.add5Button.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.add5Button.TileImage = global::MelsaFen.Properties.Resources.banknote_5;
            this.add5Button.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.add5Button.UseCustomBackColor = true;
            this.add5Button.UseCustomForeColor = true;
            this.add5Button.UseSelectable = true;
            this.add5Button.UseTileImage = true;
            this.add5Button.Click += new System.EventHandler(this.add5Button_Click);
            // 
            // metroPanel1
            // 
            this.metroPanel1.Controls.Add(this.add200Button);
            this.metroPanel1.Controls.Add(this.add100Button);
            this.metroPanel1.Controls.Add(this.add90Button);
            this.metroPanel1.Controls.Add(this.add80Button);
            this.metroPanel1.Controls.Add(this.add70Button);
            this.metroPanel1.Controls.Add(this.add60Button);
            this.metroPanel1.Controls.Add(this.add50Button);
            this.metroPanel1.Controls.Add(this.add40Button);
            this.metroPanel1.Controls.Add(this.add30Button);
            this.metroPanel1.Controls.Add(this.add20Button);
            this.metroPanel1.Controls.Add(this.add10Button);
            this.metroPanel1.Controls.Add(this.add5Button);
            this.metroPanel1.HorizontalScrollbarBarColor = true;
            this.metroPanel1.HorizontalScrollbarHighlightOnWheel = false;
            this.metroPanel1.HorizontalScrollbarSize = 10;
            this.metroPanel1.Location = new System.Drawing.Point(23, 126);
            this.metroPanel1.Name = "metroPanel1";
            this.metroPanel1.Size = new System.Drawing.Size(566, 250);
            this.metroPanel1.TabIndex = 21;
            this.metroPanel1.VerticalScrollbarBarColor = true;
            this.metroPanel1.VerticalScrollbarHighlightOnWheel = false;
            this.metroPanel1.VerticalScrollbarSize = 10;
            // 
            // add200Button
            // 
            this.add200Button.ActiveControl = null;
            this.add200Button.BackColor = System.Drawing.SystemColors.Window;
            this.add200Button.ForeColor = System.Drawing.SystemColors.ControlText;
            this.add200Button.Location = new System.Drawing.Point(416, 173);
            this.add200Button.Name = "add200Button";
            this.add200Button.Size = new System.Drawing.Size(130, 73);
            this.add200Button.Style = MetroFramework.MetroColorStyle.Blue;
            this.add200Button.TabIndex = 14;
            this.add200Button.Text = "200TL Ekle";
            this.add200Button.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.add200Button.TileImage = global::MelsaFen.Properties.Resources.banknote_5;
            this.add200Button.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.add200Button.UseCustomBackColor = true;
            this.add200Button.UseCustomForeColor = true;
            this.add200Button.UseSelectable = true;
            this.add200Button.UseTileImage = true;
            this.add200Button.Click += new System.EventHandler(this.add200Button_Click);
            // 
            // add100Button
            // 
            this.add100Button.ActiveControl = null;
            this.add100Button.BackColor = System.Drawing.SystemColors.Window;
            this.add100Button.ForeColor = System.Drawing.SystemColors.ControlText;
            this.add100Button.Location = new System.Drawing.Point(280, 173);
            this.add100Button.Name = "add100Button";
            this.add100Button.Size = new System.Drawing.Size(130, 73);
            this.add100Button.Style = MetroFramework.MetroColorStyle.Blue;
            this.add100Button.TabIndex = 13;
            this.add100Button.Text = "100TL Ekle";
            this.add100Button.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.add100Button.TileImage = global::MelsaFen.Properties.Resources.banknote_5;
            this.add100Button.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.add100Button.UseCustomBackColor = true;
            this.add100Button.UseCustomForeColor = true;
            this.add100Button.UseSelectable = true;
            this.add100Button.UseTileImage = true;
            this.add100Button.Click += new System.EventHandler(this.add100Button_Click);
            // 
            // add90Button
            // 
            this.add90Button.ActiveControl = null;
            this.add90Button.BackColor = System.Drawing.SystemColors.Window;
            this.add90Button.ForeColor = System.Drawing.SystemColors.ControlText;
            this.add90Button.Location = new System.Drawing.Point(144, 173);
            this.add90Button.Name = "add90Button";
            this.add90Button.Size = new System.Drawing.Size(130, 73);
            this.add90Button.Style = MetroFramework.MetroColorStyle.Blue;
            this.add90Button.TabIndex = 12;
            this.add90Button.Text = "90TL Ekle";
            this.add90Button.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.add90Button.TileImage = global::MelsaFen.Properties.Resources.banknote_5;
            this.add90Button.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.add90Button.UseCustomBackColor = true;
            this.add90Button.UseCustomForeColor = true;
            this.add90Button.UseSelectable = true;
            this.add90Button.UseTileImage = true;
            this.add90Button.Click += new System.EventHandler(this.add90Button_Click);
            // 
            // add80Button
            // 
            this.add80Button.ActiveControl = null;
            this.add80Button.BackColor = System.Drawing.SystemColors.Window;
            this.add80Button.ForeColor = System.Drawing.SystemColors.ControlText;
            this.add80Button.Location = new System.Drawing.Point(8, 173);
            this.add80Button.Name = "add80Button";
            this.add80Button.Size = new System.Drawing.Size(130, 73);
            this.add80Button.Style = MetroFramework.MetroColorStyle.Blue;
            this.add80Button.TabIndex = 11;
            this.add80Button.Text = "80TL Ekle";
            this.add80Button.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.add80Button.TileImage = global::MelsaFen.Properties.Resources.banknote_5;
            this.add80Button.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.add80Button.UseCustomBackColor = true;
            this.add80Button.UseCustomForeColor = true;
            this.add80Button.UseSelectable = true;
            this.add80Button.UseTileImage = true;
            this.add80Button.Click += new System.EventHandler(this.add80Button_Click);
            // 
            // add70Button
            // 
            this.add70Button.ActiveControl = null;
            this.add70Button.BackColor = System.Drawing.SystemColors.Window;
            this.add70Button.ForeColor = System.Drawing.SystemColors.ControlText;
            this.add70Button.Location = new System.Drawing.Point(416, 94);
            this.add70Button.Name = "add70Button";
            this.add70Button.Size = new System.Drawing.Size(130, 73);
            this.add70Button.Style = MetroFramework.MetroColorStyle.Blue;
            this.add70Button.TabIndex = 10;
            this.add70Button.Text = "70TL Ekle";
            this.add70Button.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.add70Button.TileImage = global::MelsaFen.Properties.Resources.banknote_5;
            this.add70Button.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.add70Button.UseCustomBackColor = true;
            this.add70Button.UseCustomForeColor = true;
            this.add70Button.UseSelectable = true;
            this.add70Button.UseTileImage = true;
            this.add70Button.Click += new System.EventHandler(this.add70Button_Click);
            // 
            // add60Button
            // 
            this.add60Button.ActiveControl = null;
            this.add60Button.BackColor = System.Drawing.SystemColors.Window;
            this.add60Button.ForeColor = System.Drawing.SystemColors.ControlText;
            this.add60Button.Location = new System.Drawing.Point(280, 94);
            this.add60Button.Name = "add60Button";
            this.add60Button.Size = new System.Drawing.Size(130, 73);
            this.add60Button.Style = MetroFramework.MetroColorStyle.Blue;
            this.add60Button.TabIndex = 9;
            this.add60Button.Text = "60TL Ekle";
            this.add60Button.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.add60Button.TileImage = global::MelsaFen.Properties.Resources.banknote_5;
            this.add60Button.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.add60Button.UseCustomBackColor = true;
            this.add60Button.UseCustomForeColor = true;
            this.add60Button.UseSelectable = true;
            this.add60Button.UseTileImage = true;
            this.add60Button.Click += new System.EventHandler(this.add60Button_Click);
            // 
            // add50Button
            // 
            this.add50Button.ActiveControl = null;
            this.add50Button.BackColor = System.Drawing.SystemColors.Window;
            this.add50Button.ForeColor = System.Drawing.SystemColors.ControlText;
            this.add50Button.Location = new System.Drawing.Point(144, 94);
            this.add50Button.Name = "add50Button";
            this.add50Button.Size = new System.Drawing.Size(130, 73);
            this.add50Button.Style = MetroFramework.MetroColorStyle.Blue;
            this.add50Button.TabIndex = 8;
            this.add50Button.Text = "50TL Ekle";
            this.add50Button.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.add50Button.TileImage = global::MelsaFen.Properties.Resources.banknote_5;
            this.add50Button.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.add50Button.UseCustomBackColor = true;
            this.add50Button.UseCustomForeColor = true;
            this.add50Button.UseSelectable = true;
            this.add50Button.UseTileImage = true;
            this.add50Button.Click += new System.EventHandler(this.add50Button_Click);
            // 
            // add40Button
            // 
            this.add40Button.ActiveControl = null;
            this.add40Button.BackColor = System.Drawing.SystemColors.Window;
            this.add40Button.ForeColor = System.Drawing.SystemColors.ControlText;
            this.add40Button.Location = new System.Drawing.Point(8, 94);
            this.add40Button.Name = "add40Button";
            this.add40Button.Size = new System.Drawing.Size(130, 73);
            this.add40Button.Style = MetroFramework.MetroColorStyle.Blue;
            this.add40Button.TabIndex = 7;
            this.add40Button.Text = "40TL Ekle";
            this.add40Button.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.add40Button.TileImage = global::MelsaFen.Properties.Resources.banknote_5;
            this.add40Button.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.add40Button.UseCustomBackColor = true;
            this.add40Button.UseCustomForeColor = true;
            this.add40Button.UseSelectable = true;
            this.add40Button.UseTileImage = true;
            this.add40Button.Click += new System.EventHandler(this.add40Button_Click);
            // 
            // add30Button
            // 
            this.add30Button.ActiveControl = null;
            this.add30Button.BackColor = System.Drawing.SystemColors.Window;
            this.add30Button.ForeColor = System.Drawing.SystemColors.ControlText;
            this.add30Button.Location = new System.Drawing.Point(416, 15);
            this.add30Button.Name = "add30Button";
            this.add30Button.Size = new System.Drawing.Size(130, 73);
            this.add30Button.Style = MetroFramework.MetroColorStyle.Blue;
            this.add30Button.TabIndex = 6;
            this.add30Button.Text = "30TL Ekle";
            this.add30Button.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.add30Button.TileImage = global::MelsaFen.Properties.Resources.banknote_5;
            this.add30Button.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.add30Button.UseCustomBackColor = true;
            this.add30Button.UseCustomForeColor = true;
            this.add30Button.UseSelectable = true;
            this.add30Button.UseTileImage = true;
            this.add30Button.Click += new System.EventHandler(this.add30Button_Click);
            // 
            // add20Button
            // 
            this.add20Button.ActiveControl = null;
            this.add20Button.BackColor = System.Drawing.SystemColors.Window;
            this.add20Button.ForeColor = System.Drawing.SystemColors.ControlText;
            this.add20Button.Location = new System.Drawing.Point(280, 15);
            this.add20Button.Name = "add20Button";
            this.add20Button.Size = new System.Drawing.Size(130, 73);
            this.add20Button.Style = MetroFramework.MetroColorStyle.Blue;
            this.add20Button.TabIndex = 5;
            this.add20Button.Text = "20TL Ekle";
            this.add20Button.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.add20Button.TileImage = global::MelsaFen.Properties.Resources.banknote_5;
            this.add20Button.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.add20Button.UseCustomBackColor = true;
            this.add20Button.UseCustomForeColor = true;
            this.add20Button.UseSelectable = true;
            this.add20Button.UseTileImage = true;
            this.add20Button.Click += new System.EventHandler(this.add20Button_Click);
            // 
            // add10Button
            // 
            this.add10Button.ActiveControl = null;
            this.add10Button.BackColor = System.Drawing.SystemColors.Window;
            this.add10Button.ForeColor = System.Drawing.SystemColors.ControlText;
            this.add10Button.Location = new System.Drawing.Point(144, 15);
            this.add10Button.Name = "add10Button";
            this.add10Button.Size = new System.Drawing.Size(130, 73);
            this.add10Button.Style = MetroFramework.MetroColorStyle.Blue;
            this.add10Button.TabIndex = 4;
            this.add10Button.Text = "10TL Ekle";
            this.add10Button.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.add10Button.TileImage = global::MelsaFen.Properties.Resources.banknote_5;
            this.add10Button.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.add10Button.UseCustomBackColor = true;
            this.add10Button.UseCustomForeColor = true;
            this.add10Button.UseSelectable = true;
            this.add10Button.UseTileImage = true;
            this.add10Button.Click += new System.EventHandler(this.add10Button_Click);
            // 
            // totalAmountlabel1
            // 
            this.totalAmountlabel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.totalAmountlabel1.BackColor = System.Drawing.Color.White;
            this.totalAmountlabel1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.totalAmountlabel1.Font = new System.Drawing.Font("Segoe UI", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.totalAmountlabel1.ForeColor = System.Drawing.Color.Black;
            this.totalAmountlabel1.Location = new System.Drawing.Point(338, 53);
            this.totalAmountlabel1.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.totalAmountlabel1.Name = "totalAmountlabel1";
            this.totalAmountlabel1.Size = new System.Drawing.Size(214, 70);
            this.totalAmountlabel1.TabIndex = 23;
            this.totalAmountlabel1.Text = "0.00";
            this.totalAmountlabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // remainderPageButton
            // 
            this.remainderPageButton.BackColor = System.Drawing.Color.White;
            this.remainderPageButton.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.remainderPageButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.remainderPageButton.Font = new System.Drawing.Font("Segoe UI Semibold", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.remainderPageButton.ForeColor = System.Drawing.Color.Black;
            this.remainderPageButton.Image = global::MelsaFen.Properties.Resources.turkishlira;
            this.remainderPageButton.Location = new System.Drawing.Point(552, 53);
            this.remainderPageButton.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.remainderPageButton.Name = "remainderPageButton";
            this.remainderPageButton.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
            this.remainderPageButton.Size = new System.Drawing.Size(37, 70);
            this.remainderPageButton.TabIndex = 24;
            this.remainderPageButton.UseVisualStyleBackColor = false;
            // 
            // addCashButton
            // 
            this.addCashButton.ActiveControl = null;
            this.addCashButton.Location = new System.Drawing.Point(504, 392);
            this.addCashButton.Name = "addCashButton";
            this.addCashButton.Size = new System.Drawing.Size(85, 45);
            this.addCashButton.Style = MetroFramework.MetroColorStyle.Green;
            this.addCashButton.TabIndex = 15;
            this.addCashButton.Text = "Ekle";
            this.addCashButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.addCashButton.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.addCashButton.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.addCashButton.UseSelectable = true;
            this.addCashButton.Click += new System.EventHandler(this.addCashButton_Click);
            // 
            // addAmountButton
            // 
            this.addAmountButton.Location = new System.Drawing.Point(198, 75);
            this.addAmountButton.Name = "addAmountButton";
            this.addAmountButton.Size = new System.Drawing.Size(65, 28);
            this.addAmountButton.TabIndex = 2;
            this.addAmountButton.Text = "Ekle ( F1 )";
            this.addAmountButton.UseSelectable = true;
            this.addAmountButton.Click += new System.EventHandler(this.addAmountButton_Click);
            // 
            // customAmountTextBox
            // 
            // 
            // 
            // 
            this.customAmountTextBox.CustomButton.Image = null;
            this.customAmountTextBox.CustomButton.Location = new System.Drawing.Point(141, 1);
            this.customAmountTextBox.CustomButton.Name = "";
            this.customAmountTextBox.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.customAmountTextBox.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.customAmountTextBox.CustomButton.TabIndex = 1;
            this.customAmountTextBox.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.customAmountTextBox.CustomButton.UseSelectable = true;
            this.customAmountTextBox.CustomButton.Visible = false;
            this.customAmountTextBox.FontSize = MetroFramework.MetroTextBoxSize.Tall;
            this.customAmountTextBox.ForeColor = System.Drawing.SystemColors.WindowText;
            this.customAmountTextBox.Lines = new string[0];
            this.customAmountTextBox.Location = new System.Drawing.Point(23, 75);
            this.customAmountTextBox.MaxLength = 7;
            this.customAmountTextBox.Name = "customAmountTextBox";
            this.customAmountTextBox.PasswordChar = '\0';
            this.customAmountTextBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.customAmountTextBox.SelectedText = "";
            this.customAmountTextBox.SelectionLength = 0;
            this.customAmountTextBox.SelectionStart = 0;
            this.customAmountTextBox.Size = new System.Drawing.Size(169, 29);
            this.customAmountTextBox.TabIndex = 1;
            this.customAmountTextBox.UseSelectable = true;
            this.customAmountTextBox.WaterMark = "Özel Miktar";
            this.customAmountTextBox.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.customAmountTextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.customAmountTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.customAmountTextBox_KeyPress);
            // 
            // undoButton
            // 
            this.undoButton.ActiveControl = null;
            this.undoButton.BackColor = System.Drawing.SystemColors.Window;
            this.undoButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.undoButton.Location = new System.Drawing.Point(269, 63);
            this.undoButton.Name = "undoButton";
            this.undoButton.Size = new System.Drawing.Size(78, 53);
            this.undoButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.undoButton.TabIndex = 25;
            this.undoButton.Text = "Geri Al";
            this.undoButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.undoButton.TileImage = global::MelsaFen.Properties.Resources.undo;
            this.undoButton.TileImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.undoButton.UseCustomBackColor = true;
            this.undoButton.UseCustomForeColor = true;
            this.undoButton.UseSelectable = true;
            this.undoButton.UseTileImage = true;
            this.undoButton.Click += new System.EventHandler(this.undoButton_Click);
            // 
            // btnCancel1
            // 
            this.btnCancel1.ActiveControl = null;
            this.btnCancel1.Location = new System.Drawing.Point(23, 392);
            this.btnCancel1.Name = "btnCancel1";
            this.btnCancel1.Size = new System.Drawing.Size(85, 45);
            this.btnCancel1.Style = MetroFramework.MetroColorStyle.Red;
            this.btnCancel1.TabIndex = 26;
            this.btnCancel1.Text = "İptal";
            this.btnCancel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnCancel1.TileTextFontSize = MetroFramework.MetroTileTextSize.Tall;
            this.btnCancel1.TileTextFontWeight = MetroFramework.MetroTileTextWeight.Bold;
            this.btnCancel1.UseSelectable = true;
            this.btnCancel1.Click += new System.EventHandler(this.btnCancel1_Click);
            // 
            // AddCashPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(614, 447);
            this.Controls.Add(this.btnCancel1);
            this.Controls.Add(this.undoButton);
            this.Controls.Add(this.customAmountTextBox);
            this.Controls.Add(this.addAmountButton);
            this.Controls.Add(this.addCashButton);
            this.Controls.Add(this.totalAmountlabel1);
            this.Controls.Add(this.remainderPageButton);
            this.Controls.Add(this.metroPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Movable = false;
            this.Name = "AddCashPage";
            this.Resizable = false;
            this.Text = "Muhtelif Para Ekleme";
            this.Load += new System.EventHandler(this.AddCashPage_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AddCashPage_KeyDown);
            this.metroPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
