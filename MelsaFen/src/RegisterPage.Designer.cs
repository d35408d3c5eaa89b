namespace MelsaFen
{
    partial class RegisterPage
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

        /// <summary>
        /// Eski WinForms alanları: kayıt görünümü (WpfRegisterView) değerlerini Kaydet'te bunlara yazar;
        /// formda gizli durur. Açılır listelerin sırası görünümdeki listelerle aynıdır (SelectedIndex eşlemesi).
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.metroPanel1 = new MetroFramework.Controls.MetroPanel();
            this.htmlPanel1 = new System.Windows.Forms.Panel();
            this.companyNameTxt = new MetroFramework.Controls.MetroTextBox();
            this.nameTxt = new MetroFramework.Controls.MetroTextBox();
            this.surnameTxt = new MetroFramework.Controls.MetroTextBox();
            this.phoneTxt = new MetroFramework.Controls.MetroTextBox();
            this.emailTxt = new MetroFramework.Controls.MetroTextBox();
            this.neighborhoodMetroTextBox = new MetroFramework.Controls.MetroTextBox();
            this.streetMetroTextBox = new MetroFramework.Controls.MetroTextBox();
            this.noMetroTextBox = new MetroFramework.Controls.MetroTextBox();
            this.districtMetroTextBox = new MetroFramework.Controls.MetroTextBox();
            this.provinceMetroTextBox = new MetroFramework.Controls.MetroTextBox();
            this.metroTextBox1 = new MetroFramework.Controls.MetroTextBox();
            this.installerTextBox = new MetroFramework.Controls.MetroTextBox();
            this.cigaretteTapdkTextBox = new MetroFramework.Controls.MetroTextBox();
            this.alcoholTapdkTextBox = new MetroFramework.Controls.MetroTextBox();
            this.customerCodeTextBox = new MetroFramework.Controls.MetroTextBox();
            this.vergiKimlikNoTextBox = new MetroFramework.Controls.MetroTextBox();
            this.companySize = new MetroFramework.Controls.MetroComboBox();
            this.companyType = new MetroFramework.Controls.MetroComboBox();
            this.companyTurnover = new MetroFramework.Controls.MetroComboBox();
            this.companyTakeaway = new MetroFramework.Controls.MetroComboBox();
            this.CmbKurulumTipi = new MetroFramework.Controls.MetroComboBox();
            this.moCmbSigaraAlkol = new MetroFramework.Controls.MetroComboBox();
            this.metroCheckBoxContrat = new MetroFramework.Controls.MetroCheckBox();
            this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
            this.metroTile1 = new MetroFramework.Controls.MetroTile();
            this.metroTile2 = new MetroFramework.Controls.MetroTile();
            this.SuspendLayout();
            this.companyNameTxt.Name = "companyNameTxt";
            this.groupBox1.Controls.Add(this.companyNameTxt);
            this.nameTxt.Name = "nameTxt";
            this.groupBox1.Controls.Add(this.nameTxt);
            this.surnameTxt.Name = "surnameTxt";
            this.groupBox1.Controls.Add(this.surnameTxt);
            this.phoneTxt.Name = "phoneTxt";
            this.groupBox1.Controls.Add(this.phoneTxt);
            this.emailTxt.Name = "emailTxt";
            this.groupBox1.Controls.Add(this.emailTxt);
            this.neighborhoodMetroTextBox.Name = "neighborhoodMetroTextBox";
            this.groupBox1.Controls.Add(this.neighborhoodMetroTextBox);
            this.streetMetroTextBox.Name = "streetMetroTextBox";
            this.groupBox1.Controls.Add(this.streetMetroTextBox);
            this.noMetroTextBox.Name = "noMetroTextBox";
            this.groupBox1.Controls.Add(this.noMetroTextBox);
            this.districtMetroTextBox.Name = "districtMetroTextBox";
            this.groupBox1.Controls.Add(this.districtMetroTextBox);
            this.provinceMetroTextBox.Name = "provinceMetroTextBox";
            this.groupBox1.Controls.Add(this.provinceMetroTextBox);
            this.metroTextBox1.Name = "metroTextBox1";
            this.groupBox1.Controls.Add(this.metroTextBox1);
            this.installerTextBox.Name = "installerTextBox";
            this.groupBox1.Controls.Add(this.installerTextBox);
            this.cigaretteTapdkTextBox.Name = "cigaretteTapdkTextBox";
            this.groupBox1.Controls.Add(this.cigaretteTapdkTextBox);
            this.alcoholTapdkTextBox.Name = "alcoholTapdkTextBox";
            this.groupBox1.Controls.Add(this.alcoholTapdkTextBox);
            this.customerCodeTextBox.Name = "customerCodeTextBox";
            this.groupBox1.Controls.Add(this.customerCodeTextBox);
            this.vergiKimlikNoTextBox.Name = "vergiKimlikNoTextBox";
            this.groupBox1.Controls.Add(this.vergiKimlikNoTextBox);
            this.companySize.Name = "companySize";
            this.companySize.Items.AddRange(new object[] { "0 ile 50 m2", "51 ile 100 m2", "100 m2'den büyük" });
            this.flowLayoutPanel1.Controls.Add(this.companySize);
            this.companyType.Name = "companyType";
            this.companyType.Items.AddRange(new object[] { "Bakkal", "Büfe", "Tekel", "Market", "Orta Market", "Süpermarket", "Kuruyemiş", "Kırtasiye", "Eczane", "Petshop", "Benzin İstasyonu", "Diğer" });
            this.flowLayoutPanel1.Controls.Add(this.companyType);
            this.companyTurnover.Name = "companyTurnover";
            this.companyTurnover.Items.AddRange(new object[] { "0 - 1500 TL", "1500 - 2500 TL", "2500 - 3500TL", "3500TL' den fazla" });
            this.flowLayoutPanel1.Controls.Add(this.companyTurnover);
            this.companyTakeaway.Name = "companyTakeaway";
            this.companyTakeaway.Items.AddRange(new object[] { "Var", "Yok" });
            this.flowLayoutPanel1.Controls.Add(this.companyTakeaway);
            this.CmbKurulumTipi.Name = "CmbKurulumTipi";
            this.CmbKurulumTipi.Items.AddRange(new object[] { "Bireysel", "Kurulumcu" });
            this.flowLayoutPanel1.Controls.Add(this.CmbKurulumTipi);
            this.moCmbSigaraAlkol.Name = "moCmbSigaraAlkol";
            this.moCmbSigaraAlkol.Items.AddRange(new object[] { "Yok", "Sigara", "Alkol", "Sigara ve Alkol" });
            this.flowLayoutPanel1.Controls.Add(this.moCmbSigaraAlkol);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Text = "Firma Bilgileri";
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.htmlPanel1.Name = "htmlPanel1";
            this.htmlPanel1.AutoScroll = true;
            this.metroCheckBoxContrat.Name = "metroCheckBoxContrat";
            this.metroCheckBoxContrat.Text = "Lisans Sözleşmesi";
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Text = "Zorunlu";
            this.metroTile1.Name = "metroTile1";
            this.metroTile1.Text = "Kaydet";
            this.metroTile1.Click += new System.EventHandler(this.metroTile1_Click);
            this.metroTile2.Name = "metroTile2";
            this.metroTile2.Text = "İptal";
            this.metroTile2.Click += new System.EventHandler(this.metroTile2_Click);
            this.metroPanel1.Name = "metroPanel1";
            this.metroPanel1.Controls.Add(this.htmlPanel1);
            this.metroPanel1.Controls.Add(this.metroCheckBoxContrat);
            this.metroPanel1.Controls.Add(this.metroLabel2);
            this.metroPanel1.Controls.Add(this.metroTile1);
            this.metroPanel1.Controls.Add(this.metroTile2);
            // 
            // RegisterPage
            // 
            this.ClientSize = new System.Drawing.Size(920, 640);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.metroPanel1);
            this.Name = "RegisterPage";
            this.Text = "Kayıt";
            this.Load += new System.EventHandler(this.RegisterPage_Load);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private MetroFramework.Controls.MetroPanel metroPanel1;
        private System.Windows.Forms.Panel htmlPanel1;
        private MetroFramework.Controls.MetroTextBox companyNameTxt;
        private MetroFramework.Controls.MetroTextBox nameTxt;
        private MetroFramework.Controls.MetroTextBox surnameTxt;
        private MetroFramework.Controls.MetroTextBox phoneTxt;
        private MetroFramework.Controls.MetroTextBox emailTxt;
        private MetroFramework.Controls.MetroTextBox neighborhoodMetroTextBox;
        private MetroFramework.Controls.MetroTextBox streetMetroTextBox;
        private MetroFramework.Controls.MetroTextBox noMetroTextBox;
        private MetroFramework.Controls.MetroTextBox districtMetroTextBox;
        private MetroFramework.Controls.MetroTextBox provinceMetroTextBox;
        private MetroFramework.Controls.MetroTextBox metroTextBox1;
        private MetroFramework.Controls.MetroTextBox installerTextBox;
        private MetroFramework.Controls.MetroTextBox cigaretteTapdkTextBox;
        private MetroFramework.Controls.MetroTextBox alcoholTapdkTextBox;
        private MetroFramework.Controls.MetroTextBox customerCodeTextBox;
        private MetroFramework.Controls.MetroTextBox vergiKimlikNoTextBox;
        private MetroFramework.Controls.MetroComboBox companySize;
        private MetroFramework.Controls.MetroComboBox companyType;
        private MetroFramework.Controls.MetroComboBox companyTurnover;
        private MetroFramework.Controls.MetroComboBox companyTakeaway;
        private MetroFramework.Controls.MetroComboBox CmbKurulumTipi;
        private MetroFramework.Controls.MetroComboBox moCmbSigaraAlkol;
        private MetroFramework.Controls.MetroCheckBox metroCheckBoxContrat;
        private MetroFramework.Controls.MetroLabel metroLabel2;
        private MetroFramework.Controls.MetroTile metroTile1;
        private MetroFramework.Controls.MetroTile metroTile2;
    }
}
