/*
 * Shows a cash-change dialog. The constructor stores the amount due. The cashier either types the
 * received amount or taps coin and banknote tiles, and each tile adds its denomination to the text
 * box through AddToCash. Every change to that text runs RemainderMoneyResult_TextChanged_1, which
 * parses it, subtracts the amount due and writes the shortfall, exact match or change to
 * remainderlabel in red, green or black. Escape closes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MetroFramework;
using MetroFramework.Controls;
using MetroFramework.Forms;
using MelsaFen.utils;

namespace MelsaFen
{
    public class RemainderPage : MetroForm
    {
        /// <summary>
        /// Amount due, set once in the constructor and only read by the text-changed handler.
        /// </summary>
        double totalprice1;
        private IContainer components = null;
        private MetroLabel metroLabel1;
        private MetroTile kurus5;
        private MetroTile kurus10;
        private MetroTile kurus50;
        private MetroTile kurus25;
        private MetroTile lira1;
        private MetroTile lira5;
        private MetroTile lira10;
        private MetroTile lira20;
        private MetroTile lira200;
        private MetroTile lira100;
        private MetroTile lira50;
        private MetroLabel remainderlabel;
        private MetroTile kurus1;
        private MetroTextBox RemainderMoneyResult;
        /// <summary>
        /// Denominations in lira added by the tile handlers. Field order does not follow value size
        /// (value10 is 0.05 and value12 is 0.01), so check which handler uses a field before
        /// changing it.
        /// </summary>
        double value1 = 0.25;
        double value2 = 0.5;
        double value3 = 1;
        double value4 = 5;
        double value5 = 10;
        double value6 = 20;
        double value7 = 50;
        double value8 = 100;
        double value9 = 200;
        double value10 = 0.05;
        double value11 = 0.1;
        double value12 = 0.01;
        public RemainderPage(double totalprice)
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this, true, true);
            totalprice1 = totalprice;
            // KeyPreview lets RemainderPage_KeyDown see Escape even while the text box has focus.
            this.KeyPreview = true;
        }

        /// <summary>
        /// Unparsable text counts as zero, so a tile tap on such text starts the total from the
        /// tapped value alone.
        /// </summary>
        private static double ReadCashOrZero(string text)
        {
            if (!Formatter.TryParseCashInput(text, out var value))
                return 0;
            return value;
        }

        /// <summary>
        /// Setting Text raises TextChanged, so the remainder label updates after every tap. For
        /// example, an empty box plus the 50 kuruş tile gives 0 + 0.5, shown as "0.5" or "0,5"
        /// depending on the current culture's decimal separator. Focus goes back to the box so
        /// typing can continue after a tap.
        /// </summary>
        private void AddToCash(double delta)
        {
            double currentCash = ReadCashOrZero(RemainderMoneyResult.Text);
            RemainderMoneyResult.Text = (currentCash + delta).ToString("0.##", System.Globalization.CultureInfo.CurrentCulture);
            RemainderMoneyResult.Focus();
        }

        private void MetroTile1_Click_1(object sender, EventArgs e)
        {
            AddToCash(value10);
        }

        private void TextBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) &&
                (e.KeyChar != '.') && (e.KeyChar != ','))
            {
                e.Handled = true;
            }
        }

        private void MetroTile2_Click_1(object sender, EventArgs e)
        {
           AddToCash(value11);
        }

       

        private void RemainderPage_Load(object sender, EventArgs e)
        {
            RemainderMoneyResult.Focus();

            TranslateHelper.Translate(this.Controls, this);
        }

        /// <summary>
        /// Lets through control keys, digits and one decimal separator. A second '.' or ',' is
        /// rejected if either one is already in the text, so "1,5" cannot also gain a ".".
        /// </summary>
        private void RemainderMoneyResult_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) &&
                (e.KeyChar != '.') && (e.KeyChar != ','))
            {
                e.Handled = true;
            }

            if (e.KeyChar == '.' || e.KeyChar == ',')
            {
                if ((sender as MetroFramework.Controls.MetroTextBox).Text.IndexOf('.') > -1 ||
                    (sender as MetroFramework.Controls.MetroTextBox).Text.IndexOf(',') > -1)
                {
                    e.Handled = true;
                }
            }
        }

        private void RemainderMoneyResult_TextChanged_1(object sender, EventArgs e)
        {
            // A blank box or a lone separator clears the label instead of reporting the full
            // amount as still owed.
            if (RemainderMoneyResult.Text.Equals("") || RemainderMoneyResult.Text.Equals(".") || RemainderMoneyResult.Text.Equals(","))
            {
                remainderlabel.Text = "";
                return;
            }

            if (!Formatter.TryParseCashInput(RemainderMoneyResult.Text, out var amount))
            {
                remainderlabel.Text = "";
                return;
            }
            // The difference is rounded to whole kuruş, so tiny binary remainders from summed
            // prices or repeated coin taps still reach the exact-change branch.
            double remaindermoney = Math.Round(amount - totalprice1, 2);
            // Example: with 12.40 due, receiving 10 gives -2.40, shown as 2.40 in red; receiving
            // 20 gives 7.60 change in black; receiving 12.40 takes the green exact-change branch.
            if (remaindermoney < 0)
            {
                remainderlabel.Text = (remaindermoney * -1).ToString("0.00")+ TranslateHelper.checkAndTranslate("TL daha alınacak.");
                remainderlabel.ForeColor = Color.Red;
            }
            else if (remaindermoney == 0)
            {
                remainderlabel.Text = TranslateHelper.checkAndTranslate("Para üstü tam alındı.");
                remainderlabel.ForeColor = Color.Green;
            }
            else
            {  
                remainderlabel.Text = remaindermoney.ToString("0.00") + TranslateHelper.checkAndTranslate("TL para üstü verilecek.");
                remainderlabel.ForeColor = Color.Black;
            }

        }

        private void RemainderMoneyResult_TextChanged(object sender, EventArgs e)
        {

        }

        private void Kurus1_Click(object sender, EventArgs e)
        {
            AddToCash(value12);
        }

        private void MetroTile3_Click_1(object sender, EventArgs e)
        {
            AddToCash(value2);
        }

        private void MetroTile4_Click_1(object sender, EventArgs e)
        {
            AddToCash(value1);
        }

        private void MetroTile6_Click_1(object sender, EventArgs e)
        {
            AddToCash(value4);
        }

        private void MetroTile7_Click(object sender, EventArgs e)
        {
            AddToCash(value5);
        }

        private void MetroTile8_Click(object sender, EventArgs e)
        {
            AddToCash(value6);
        }

        private void MetroTile9_Click(object sender, EventArgs e)
        {
            AddToCash(value9);
        }

        private void MetroTile11_Click(object sender, EventArgs e)
        {
            AddToCash(value7);
        }

        private void MetroTile10_Click(object sender, EventArgs e)
        {
            AddToCash(value8);
        }

        private void MetroTile5_Click_1(object sender, EventArgs e)
        {
            AddToCash(value3);
        }

        private void RemainderPage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }       

        }

        /// <summary>
        /// Releases designer components only on an explicit dispose, then lets MetroForm release
        /// the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places all controls and wires events. Tile Click handlers do not match tile
        /// names: kurus5 goes to MetroTile1_Click_1 and adds value10, and lira1 goes to
        /// MetroTile5_Click_1. Follow the wiring here, not the handler names, when changing a
        /// denomination.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(RemainderPage));
            this.metroLabel1 = new MetroLabel();
            this.kurus5 = new MetroTile();
            this.kurus10 = new MetroTile();
            this.kurus50 = new MetroTile();
            this.kurus25 = new MetroTile();
            this.lira1 = new MetroTile();
            this.lira5 = new MetroTile();
            this.lira10 = new MetroTile();
            this.lira20 = new MetroTile();
            this.lira200 = new MetroTile();
            this.lira100 = new MetroTile();
            this.lira50 = new MetroTile();
            this.remainderlabel = new MetroLabel();
            this.kurus1 = new MetroTile();
            this.RemainderMoneyResult = new MetroTextBox();
            this.SuspendLayout();
            // 
            // metroLabel1
            // 
            this.metroLabel1.AutoSize = true;
            this.metroLabel1.FontSize = MetroLabelSize.Tall;
            this.metroLabel1.Location = new Point(23, 70);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new Size(102, 25);
            this.metroLabel1.TabIndex = 4;
            this.metroLabel1.Text = "Alınan Para:";
            // 
            // kurus5
            // 
            this.kurus5.ActiveControl = null;
            this.kurus5.Location = new Point(33, 398);
            this.kurus5.Name = "kurus5";
            this.kurus5.Size = new Size(111, 111);
            this.kurus5.TabIndex = 13;
            this.kurus5.TileImage = (Image)resources.GetObject("kurus5.TileImage");
            this.kurus5.TileImageAlign = ContentAlignment.MiddleCenter;
            this.kurus5.UseCustomBackColor = true;
            this.kurus5.UseSelectable = true;
            this.kurus5.UseTileImage = true;
            this.kurus5.Click += new EventHandler(this.MetroTile1_Click_1);
            // 
            // kurus10
            // 
            this.kurus10.ActiveControl = null;
            this.kurus10.Location = new Point(176, 281);
            this.kurus10.Name = "kurus10";
            this.kurus10.Size = new Size(111, 111);
            this.kurus10.TabIndex = 12;
            this.kurus10.TileImage = (Image)resources.GetObject("kurus10.TileImage");
            this.kurus10.TileImageAlign = ContentAlignment.MiddleCenter;
            this.kurus10.UseCustomBackColor = true;
            this.kurus10.UseSelectable = true;
            this.kurus10.UseTileImage = true;
            this.kurus10.Click += new EventHandler(this.MetroTile2_Click_1);
            // 
            // kurus50
            // 
            this.kurus50.ActiveControl = null;
            this.kurus50.Location = new Point(176, 158);
            this.kurus50.Name = "kurus50";
            this.kurus50.Size = new Size(111, 111);
            this.kurus50.TabIndex = 10;
            this.kurus50.TileImage = (Image)resources.GetObject("kurus50.TileImage");
            this.kurus50.TileImageAlign = ContentAlignment.MiddleCenter;
            this.kurus50.UseCustomBackColor = true;
            this.kurus50.UseSelectable = true;
            this.kurus50.UseTileImage = true;
            this.kurus50.Click += new EventHandler(this.MetroTile3_Click_1);
            // 
            // kurus25
            // 
            this.kurus25.ActiveControl = null;
            this.kurus25.Location = new Point(33, 281);
            this.kurus25.Name = "kurus25";
            this.kurus25.Size = new Size(111, 111);
            this.kurus25.TabIndex = 11;
            this.kurus25.TileImage = (Image)resources.GetObject("kurus25.TileImage");
            this.kurus25.TileImageAlign = ContentAlignment.MiddleCenter;
            this.kurus25.UseCustomBackColor = true;
            this.kurus25.UseSelectable = true;
            this.kurus25.UseTileImage = true;
            this.kurus25.Click += new EventHandler(this.MetroTile4_Click_1);
            // 
            // lira1
            // 
            this.lira1.ActiveControl = null;
            this.lira1.Location = new Point(33, 158);
            this.lira1.Name = "lira1";
            this.lira1.Size = new Size(111, 111);
            this.lira1.TabIndex = 9;
            this.lira1.TileImage = (Image)resources.GetObject("lira1.TileImage");
            this.lira1.TileImageAlign = ContentAlignment.MiddleCenter;
            this.lira1.UseCustomBackColor = true;
            this.lira1.UseSelectable = true;
            this.lira1.UseTileImage = true;
            this.lira1.Click += new EventHandler(this.MetroTile5_Click_1);
            // 
            // lira5
            // 
            this.lira5.ActiveControl = null;
            this.lira5.Location = new Point(574, 330);
            this.lira5.Name = "lira5";
            this.lira5.Size = new Size(233, 110);
            this.lira5.TabIndex = 3;
            this.lira5.TileImage = (Image)resources.GetObject("lira5.TileImage");
            this.lira5.TileImageAlign = ContentAlignment.MiddleCenter;
            this.lira5.UseCustomBackColor = true;
            this.lira5.UseSelectable = true;
            this.lira5.UseTileImage = true;
            this.lira5.Click += new EventHandler(this.MetroTile6_Click_1);
            // 
            // lira10
            // 
            this.lira10.ActiveControl = null;
            this.lira10.Location = new Point(323, 330);
            this.lira10.Name = "lira10";
            this.lira10.Size = new Size(235, 110);
            this.lira10.TabIndex = 5;
            this.lira10.TileImage = (Image)resources.GetObject("lira10.TileImage");
            this.lira10.TileImageAlign = ContentAlignment.MiddleCenter;
            this.lira10.UseCustomBackColor = true;
            this.lira10.UseSelectable = true;
            this.lira10.UseTileImage = true;
            this.lira10.Click += new EventHandler(this.MetroTile7_Click);
            // 
            // lira20
            // 
            this.lira20.ActiveControl = null;
            this.lira20.Location = new Point(574, 199);
            this.lira20.Name = "lira20";
            this.lira20.Size = new Size(233, 110);
            this.lira20.TabIndex = 7;
            this.lira20.TileImage = (Image)resources.GetObject("lira20.TileImage");
            this.lira20.TileImageAlign = ContentAlignment.MiddleCenter;
            this.lira20.UseCustomBackColor = true;
            this.lira20.UseSelectable = true;
            this.lira20.UseTileImage = true;
            this.lira20.Click += new EventHandler(this.MetroTile8_Click);
            // 
            // lira200
            // 
            this.lira200.ActiveControl = null;
            this.lira200.Location = new Point(323, 70);
            this.lira200.Name = "lira200";
            this.lira200.Size = new Size(240, 110);
            this.lira200.TabIndex = 8;
            this.lira200.TileImage = (Image)resources.GetObject("lira200.TileImage");
            this.lira200.TileImageAlign = ContentAlignment.MiddleCenter;
            this.lira200.UseCustomBackColor = true;
            this.lira200.UseSelectable = true;
            this.lira200.UseTileImage = true;
            this.lira200.Click += new EventHandler(this.MetroTile9_Click);
            // 
            // lira100
            // 
            this.lira100.ActiveControl = null;
            this.lira100.Location = new Point(574, 70);
            this.lira100.Name = "lira100";
            this.lira100.Size = new Size(240, 110);
            this.lira100.TabIndex = 6;
            this.lira100.TileImage = (Image)resources.GetObject("lira100.TileImage");
            this.lira100.TileImageAlign = ContentAlignment.MiddleCenter;
            this.lira100.UseCustomBackColor = true;
            this.lira100.UseSelectable = true;
            this.lira100.UseTileImage = true;
            this.lira100.Click += new EventHandler(this.MetroTile10_Click);
            // 
            // lira50
            // 
            this.lira50.ActiveControl = null;
            this.lira50.Location = new Point(323, 198);
            this.lira50.Name = "lira50";
            this.lira50.Size = new Size(240, 112);
            this.lira50.TabIndex = 4;
            this.lira50.TileImage = (Image)resources.GetObject("lira50.TileImage");
            this.lira50.TileImageAlign = ContentAlignment.MiddleCenter;
            this.lira50.UseCustomBackColor = true;
            this.lira50.UseSelectable = true;
            this.lira50.UseTileImage = true;
            this.lira50.Click += new EventHandler(this.MetroTile11_Click);
            // 
            // remainderlabel
            // 
            this.remainderlabel.AutoSize = true;
            this.remainderlabel.FontSize = MetroLabelSize.Tall;
            this.remainderlabel.FontWeight = MetroLabelWeight.Bold;
            this.remainderlabel.Location = new Point(23, 126);
            this.remainderlabel.Name = "remainderlabel";
            this.remainderlabel.Size = new Size(201, 25);
            this.remainderlabel.TabIndex = 14;
            this.remainderlabel.Text = "Para üstü hesaplaması";
            this.remainderlabel.UseCustomForeColor = true;
            // 
            // kurus1
            // 
            this.kurus1.ActiveControl = null;
            this.kurus1.Location = new Point(176, 398);
            this.kurus1.Name = "kurus1";
            this.kurus1.Size = new Size(111, 111);
            this.kurus1.TabIndex = 15;
            this.kurus1.TileImage = (Image)resources.GetObject("kurus1.TileImage");
            this.kurus1.TileImageAlign = ContentAlignment.MiddleCenter;
            this.kurus1.UseCustomBackColor = true;
            this.kurus1.UseSelectable = true;
            this.kurus1.UseTileImage = true;
            this.kurus1.Click += new EventHandler(this.Kurus1_Click);
            // 
            // RemainderMoneyResult
            // 
            this.RemainderMoneyResult.CustomButton.Image = null;
            this.RemainderMoneyResult.CustomButton.Location = new Point(89, 2);
            this.RemainderMoneyResult.CustomButton.Name = "";
            this.RemainderMoneyResult.CustomButton.Size = new Size(33, 33);
            this.RemainderMoneyResult.CustomButton.Style = MetroColorStyle.Blue;
            this.RemainderMoneyResult.CustomButton.TabIndex = 1;
            this.RemainderMoneyResult.CustomButton.Theme = MetroThemeStyle.Light;
            this.RemainderMoneyResult.CustomButton.UseSelectable = true;
            this.RemainderMoneyResult.CustomButton.Visible = false;
            this.RemainderMoneyResult.FontSize = MetroTextBoxSize.Tall;
            this.RemainderMoneyResult.Lines = new string[0];
            this.RemainderMoneyResult.Location = new Point(162, 63);
            this.RemainderMoneyResult.MaxLength = 7;
            this.RemainderMoneyResult.Multiline = true;
            this.RemainderMoneyResult.Name = "RemainderMoneyResult";
            this.RemainderMoneyResult.PasswordChar = '\0';
            this.RemainderMoneyResult.ScrollBars = ScrollBars.None;
            this.RemainderMoneyResult.SelectedText = "";
            this.RemainderMoneyResult.SelectionLength = 0;
            this.RemainderMoneyResult.SelectionStart = 0;
            this.RemainderMoneyResult.Size = new Size(125, 38);
            this.RemainderMoneyResult.TabIndex = 0;
            this.RemainderMoneyResult.UseSelectable = true;
            this.RemainderMoneyResult.WaterMarkColor = Color.FromArgb(109, 109, 109);
            this.RemainderMoneyResult.WaterMarkFont = new Font("Segoe UI", 12F, FontStyle.Italic, GraphicsUnit.Pixel);
            this.RemainderMoneyResult.TextChanged += new EventHandler(this.RemainderMoneyResult_TextChanged_1);
            this.RemainderMoneyResult.KeyPress += new KeyPressEventHandler(this.RemainderMoneyResult_KeyPress);
            // 
            // RemainderPage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(836, 520);
            this.Controls.Add(this.RemainderMoneyResult);
            this.Controls.Add(this.kurus1);
            this.Controls.Add(this.remainderlabel);
            this.Controls.Add(this.lira200);
            this.Controls.Add(this.lira100);
            this.Controls.Add(this.lira50);
            this.Controls.Add(this.lira20);
            this.Controls.Add(this.lira10);
            this.Controls.Add(this.lira5);
            this.Controls.Add(this.lira1);
            this.Controls.Add(this.kurus25);
            this.Controls.Add(this.kurus50);
            this.Controls.Add(this.kurus10);
            this.Controls.Add(this.kurus5);
            this.Controls.Add(this.metroLabel1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Movable = false;
            this.Name = "RemainderPage";
            this.Resizable = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Para Üstü";
            this.TopMost = true;
            this.Load += new EventHandler(this.RemainderPage_Load);
            this.KeyDown += new KeyEventHandler(this.RemainderPage_KeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
