/*
 * Lets a user change an existing account's name, password and level in a fixed-size window. On
 * load, the form fills the user combo box with usernames and keeps the matching stored password
 * hashes in userdata, so both lists must share one order. The edit button checks, in order: the
 * admin block, empty fields, the hash of the old password, matching new passwords, and a free or
 * unchanged name. Only then does it write the update and clear the saved registry login. A failed
 * check shows a translated warning and keeps the form open.
 */
using MetroFramework;
using MetroFramework.Controls;
using MetroFramework.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen
{
    /// <summary>
    /// Kullanıcı bilgileri güncellenebilir.
    /// </summary>
    public class EditUserPage : MetroForm
    {
        #region Variables
        /// <summary>
        /// Stored password hashes, one per user, in the same order as the combo box items. The edit
        /// handler finds the selected user's hash by SelectedIndex.
        /// </summary>
        private string[] userdata;
        /// <summary>
        /// Data access object used to load the user lists, check for duplicate names and write the
        /// update.
        /// </summary>
        DBOperations bag = new DBOperations();

        private System.ComponentModel.IContainer components = null;
        private MetroTile cancelButtonmetroTile;
        private MetroTile editButtonmetroTile;
        private MetroLabel usermetroLabel;
        private MetroLabel newUsermetroLabel;
        private MetroLabel passmetroLabel;
        private MetroLabel newPassmetroLabel1;
        private Label label1;
        private Label label2;
        private Label label3;
        private MetroLabel againNewPassmetroLabel;
        private MetroLabel levelUsermetroLabel;
        private Label label4;
        private MetroTextBox newUsertextBox1;
        private MetroTextBox oldPasstextBox2;
        private MetroTextBox newPasstextBox3;
        private MetroTextBox againNewPasstextBox;
        private MetroComboBox editUserComboBox;
        private MetroComboBox lvlUsercomboBox;
        private Label label5;
        private Label label6;
        private Label label7;
        #endregion

        #region Main
        public EditUserPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the shared page settings act on controls that
            // already exist.
            PageConfigurationHelper.SetDefaultConfigs(this, true, true);
        }

        #endregion

        #region Events

        private void EditUser_Load(object sender, EventArgs e)
        {
            // GetAllUsers is called twice, once here and once for the usernames. Position i in
            // userdata matches item i in the combo box only if both calls return users in the same
            // order.
            userdata = bag.GetAllUsers().Select(x => x.PASSWORD).ToList().ToArray();
            editUserComboBox.DataSource = bag.GetAllUsers().Select(x => x.USERNAME).ToList();
            // Translation runs last, so it reaches every control built by InitializeComponent.
            MelsaFen.utils.TranslateHelper.Translate(this.Controls, this); 
        }

        private void cancelButtonmetroTile_Click(object sender, EventArgs e)
        {
            
            this.Close();
        }

        private void Label2_Click(object sender, EventArgs e)
        {

        }

        private void EditButtonmetroTile_Click(object sender, EventArgs e)
        {
            /// Admin Kullanıcı şifresi değiştirilemez
            if (editUserComboBox.SelectedItem.ToString().Equals("admin", StringComparison.OrdinalIgnoreCase))
            { 
                // This check runs before any field is read, so the admin row never reaches the
                // update. The comparison ignores case, so "Admin" and "ADMIN" are blocked as well.
                GardatixMessageBox.Show(this, String.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Admin kullanıcısının parolası değiştirilemez.")), String.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, true);
            }
            else if (newUsertextBox1.Text.Trim() != "" && oldPasstextBox2.Text.Trim() != "" && newPasstextBox3.Text.Trim() != "" && againNewPasstextBox.Text != "" && lvlUsercomboBox.Text != "")
            {
                /// şifreleme yapılıyor
                var oldPass = HashHelper.passToHash(oldPasstextBox2.Text.Trim().ToString());
                // Both passwords are trimmed before hashing, so leading or trailing spaces never
                // count. The confirmation box is tested for emptiness untrimmed but compared
                // trimmed below.
                var newPass = HashHelper.passToHash(newPasstextBox3.Text.Trim().ToString());
                // The comparison is between hashes, not plain text: the typed old password must
                // hash to the value stored at the selected user's index.
                if (oldPass == userdata[editUserComboBox.SelectedIndex].ToString())
                {
                    if (newPasstextBox3.Text.Trim() == againNewPasstextBox.Text.Trim())
                    {

                        // The name passes if no user with it exists, or if it equals the selected
                        // user's current name. This lets a user keep the same name and change only
                        // the password or level. The second test uses the untrimmed text.
                        if (bag.AddUserCheck(newUsertextBox1.Text.Trim()).Count == 0 || newUsertextBox1.Text.Equals(editUserComboBox.SelectedValue))
                        {
                            // The arguments are the current name, the new trimmed name, the new
                            // hash and the chosen level text.
                            bag.userInformationUpdate(editUserComboBox.SelectedItem.ToString(), newUsertextBox1.Text.Trim(), newPass, lvlUsercomboBox.SelectedItem.ToString());

                            try
                            {
                                // Runs only after a successful update. The saved login under the
                                // current user's "Gardatix" key is blanked so an old name or password
                                // cannot be used to sign in again. CreateSubKey opens the key if
                                // it already exists.
                                var currenUser = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Gardatix");
                                if (currenUser != null)
                                {
                                    currenUser.SetValue("Username", "");
                                    currenUser.SetValue("Password", ""); 
                                }

                            }
                            catch
                            {
                            }


                            GardatixMessageBox.Show(this, String.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Kullanıcı güncelleme işlemi başarı ile sonuçlanmıştır.")), String.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, true);
                            // The form closes only on success, and every other branch leaves it
                            // open for another try.
                            this.Close();
                        }
                        else
                        {
                            GardatixMessageBox.Show(this, "\n\n" + String.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Bu isimle kayıtlı bir kullanıcı mevcut! Lütfen farklı bir kullanıcı adı giriniz.")), String.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                            // Only the name field is cleared and refocused, and the password
                            // entries are kept.
                            newUsertextBox1.Text = "";
                            newUsertextBox1.Focus();
                        }

                    }
                    else
                    {
                        GardatixMessageBox.Show(this, "\n\n" + String.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Şifreler uyuşmamaktadır! Lütfen girdiğiniz şifreleri kontrol ediniz.")), String.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                    }

                }
                else
                {
                    GardatixMessageBox.Show(this, String.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Lütfen eski parolayı doğru giriniz.")), String.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
                }
            }
            else
            {
                GardatixMessageBox.Show(this, String.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Lütfen eksik alanları doldurunuz!")), String.Format(MelsaFen.utils.TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, true);
            }
        }

        private void EditUsercomboBox_SelectedValueChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region Designer

        protected override void Dispose(bool disposing)
        {
            // Designer-owned components are released only on an explicit Dispose, not from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds every control, places it on the 321 by 397 client area and wires the Load, Click
        /// and SelectedValueChanged handlers. The red asterisk labels mark the required fields.
        /// </summary>
        private void InitializeComponent()
        {
            this.cancelButtonmetroTile = new MetroTile();
            this.editButtonmetroTile = new MetroTile();
            this.usermetroLabel = new MetroLabel();
            this.newUsermetroLabel = new MetroLabel();
            this.passmetroLabel = new MetroLabel();
            this.newPassmetroLabel1 = new MetroLabel();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.againNewPassmetroLabel = new MetroLabel();
            this.levelUsermetroLabel = new MetroLabel();
            this.label4 = new Label();
            this.newUsertextBox1 = new MetroTextBox();
            this.oldPasstextBox2 = new MetroTextBox();
            this.newPasstextBox3 = new MetroTextBox();
            this.againNewPasstextBox = new MetroTextBox();
            this.editUserComboBox = new MetroComboBox();
            this.lvlUsercomboBox = new MetroComboBox();
            this.label5 = new Label();
            this.label6 = new Label();
            this.label7 = new Label();
            this.SuspendLayout();
            // 
            // cancelButtonmetroTile
            // 
            this.cancelButtonmetroTile.ActiveControl = null;
            this.cancelButtonmetroTile.Location = new System.Drawing.Point(23, 326);
            this.cancelButtonmetroTile.Name = "cancelButtonmetroTile";
            this.cancelButtonmetroTile.Size = new System.Drawing.Size(96, 48);
            this.cancelButtonmetroTile.Style = MetroColorStyle.Red;
            this.cancelButtonmetroTile.TabIndex = 8;
            this.cancelButtonmetroTile.Text = "İptal";
            this.cancelButtonmetroTile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cancelButtonmetroTile.TileTextFontSize = MetroTileTextSize.Tall;
            this.cancelButtonmetroTile.TileTextFontWeight = MetroTileTextWeight.Bold;
            this.cancelButtonmetroTile.UseSelectable = true;
            this.cancelButtonmetroTile.Click += new System.EventHandler(this.cancelButtonmetroTile_Click);
            // 
            // editButtonmetroTile
            // 
            this.editButtonmetroTile.ActiveControl = null;
            this.editButtonmetroTile.Location = new System.Drawing.Point(200, 326);
            this.editButtonmetroTile.Name = "editButtonmetroTile";
            this.editButtonmetroTile.Size = new System.Drawing.Size(96, 48);
            this.editButtonmetroTile.Style = MetroColorStyle.Green;
            this.editButtonmetroTile.TabIndex = 7;
            this.editButtonmetroTile.Text = "Düzenle";
            this.editButtonmetroTile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.editButtonmetroTile.TileTextFontSize = MetroTileTextSize.Tall;
            this.editButtonmetroTile.TileTextFontWeight = MetroTileTextWeight.Bold;
            this.editButtonmetroTile.UseSelectable = true;
            this.editButtonmetroTile.Click += new System.EventHandler(this.EditButtonmetroTile_Click);
            // 
            // usermetroLabel
            // 
            this.usermetroLabel.AutoSize = true;
            this.usermetroLabel.FontWeight = MetroLabelWeight.Regular;
            this.usermetroLabel.Location = new System.Drawing.Point(16, 95);
            this.usermetroLabel.Name = "usermetroLabel";
            this.usermetroLabel.Size = new System.Drawing.Size(82, 19);
            this.usermetroLabel.TabIndex = 1;
            this.usermetroLabel.Text = "Kullanıcı Adı";
            // 
            // newUsermetroLabel
            // 
            this.newUsermetroLabel.AutoSize = true;
            this.newUsermetroLabel.FontWeight = MetroLabelWeight.Regular;
            this.newUsermetroLabel.Location = new System.Drawing.Point(13, 130);
            this.newUsermetroLabel.Name = "newUsermetroLabel";
            this.newUsermetroLabel.Size = new System.Drawing.Size(111, 19);
            this.newUsermetroLabel.TabIndex = 3;
            this.newUsermetroLabel.Text = "Yeni Kullanıcı Adı";
            // 
            // passmetroLabel
            // 
            this.passmetroLabel.AutoSize = true;
            this.passmetroLabel.FontWeight = MetroLabelWeight.Regular;
            this.passmetroLabel.Location = new System.Drawing.Point(13, 166);
            this.passmetroLabel.Name = "passmetroLabel";
            this.passmetroLabel.Size = new System.Drawing.Size(52, 19);
            this.passmetroLabel.TabIndex = 5;
            this.passmetroLabel.Text = "Şifreniz";
            // 
            // newPassmetroLabel1
            // 
            this.newPassmetroLabel1.AutoSize = true;
            this.newPassmetroLabel1.FontWeight = MetroLabelWeight.Regular;
            this.newPassmetroLabel1.Location = new System.Drawing.Point(13, 202);
            this.newPassmetroLabel1.Name = "newPassmetroLabel1";
            this.newPassmetroLabel1.Size = new System.Drawing.Size(64, 19);
            this.newPassmetroLabel1.TabIndex = 7;
            this.newPassmetroLabel1.Text = "Yeni Şifre";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.label1.ForeColor = System.Drawing.Color.Red;
            this.label1.Location = new System.Drawing.Point(291, 172);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(17, 24);
            this.label1.TabIndex = 9;
            this.label1.Text = "*";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.label2.ForeColor = System.Drawing.Color.Red;
            this.label2.Location = new System.Drawing.Point(291, 100);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(17, 24);
            this.label2.TabIndex = 10;
            this.label2.Text = "*";
            this.label2.Click += new System.EventHandler(this.Label2_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.label3.Location = new System.Drawing.Point(15, 69);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(276, 15);
            this.label3.TabIndex = 11;
            this.label3.Text = "Lütfen yanlarında ( * ) bulunan alanları doldurunuz.";
            // 
            // againNewPassmetroLabel
            // 
            this.againNewPassmetroLabel.AutoSize = true;
            this.againNewPassmetroLabel.FontWeight = MetroLabelWeight.Regular;
            this.againNewPassmetroLabel.Location = new System.Drawing.Point(13, 238);
            this.againNewPassmetroLabel.Name = "againNewPassmetroLabel";
            this.againNewPassmetroLabel.Size = new System.Drawing.Size(105, 19);
            this.againNewPassmetroLabel.TabIndex = 12;
            this.againNewPassmetroLabel.Text = "Yeni Şifre Tekrar";
            // 
            // levelUsermetroLabel
            // 
            this.levelUsermetroLabel.AutoSize = true;
            this.levelUsermetroLabel.FontWeight = MetroLabelWeight.Regular;
            this.levelUsermetroLabel.Location = new System.Drawing.Point(13, 280);
            this.levelUsermetroLabel.Name = "levelUsermetroLabel";
            this.levelUsermetroLabel.Size = new System.Drawing.Size(47, 19);
            this.levelUsermetroLabel.TabIndex = 15;
            this.levelUsermetroLabel.Text = "Seviye";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.label4.ForeColor = System.Drawing.Color.Red;
            this.label4.Location = new System.Drawing.Point(291, 280);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(17, 24);
            this.label4.TabIndex = 16;
            this.label4.Text = "*";
            // 
            // newUsertextBox1
            // 
            this.newUsertextBox1.CustomButton.Image = null;
            this.newUsertextBox1.CustomButton.Location = new System.Drawing.Point(130, 2);
            this.newUsertextBox1.CustomButton.Name = "";
            this.newUsertextBox1.CustomButton.Size = new System.Drawing.Size(25, 25);
            this.newUsertextBox1.CustomButton.Style = MetroColorStyle.Blue;
            this.newUsertextBox1.CustomButton.TabIndex = 1;
            this.newUsertextBox1.CustomButton.Theme = MetroThemeStyle.Light;
            this.newUsertextBox1.CustomButton.UseSelectable = true;
            this.newUsertextBox1.CustomButton.Visible = false;
            this.newUsertextBox1.FontSize = MetroTextBoxSize.Tall;
            this.newUsertextBox1.Lines = new string[0];
            this.newUsertextBox1.Location = new System.Drawing.Point(133, 130);
            this.newUsertextBox1.MaxLength = 32767;
            this.newUsertextBox1.Name = "newUsertextBox1";
            this.newUsertextBox1.PasswordChar = '\0';
            this.newUsertextBox1.ScrollBars = ScrollBars.None;
            this.newUsertextBox1.SelectedText = "";
            this.newUsertextBox1.SelectionLength = 0;
            this.newUsertextBox1.SelectionStart = 0;
            this.newUsertextBox1.Size = new System.Drawing.Size(158, 30);
            this.newUsertextBox1.TabIndex = 2;
            this.newUsertextBox1.UseSelectable = true;
            this.newUsertextBox1.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.newUsertextBox1.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // oldPasstextBox2
            // 
            this.oldPasstextBox2.CustomButton.Image = null;
            this.oldPasstextBox2.CustomButton.Location = new System.Drawing.Point(130, 2);
            this.oldPasstextBox2.CustomButton.Name = "";
            this.oldPasstextBox2.CustomButton.Size = new System.Drawing.Size(25, 25);
            this.oldPasstextBox2.CustomButton.Style = MetroColorStyle.Blue;
            this.oldPasstextBox2.CustomButton.TabIndex = 1;
            this.oldPasstextBox2.CustomButton.Theme = MetroThemeStyle.Light;
            this.oldPasstextBox2.CustomButton.UseSelectable = true;
            this.oldPasstextBox2.CustomButton.Visible = false;
            this.oldPasstextBox2.FontSize = MetroTextBoxSize.Tall;
            this.oldPasstextBox2.Lines = new string[0];
            this.oldPasstextBox2.Location = new System.Drawing.Point(133, 166);
            this.oldPasstextBox2.MaxLength = 32767;
            this.oldPasstextBox2.Name = "oldPasstextBox2";
            this.oldPasstextBox2.PasswordChar = '●';
            this.oldPasstextBox2.ScrollBars = ScrollBars.None;
            this.oldPasstextBox2.SelectedText = "";
            this.oldPasstextBox2.SelectionLength = 0;
            this.oldPasstextBox2.SelectionStart = 0;
            this.oldPasstextBox2.Size = new System.Drawing.Size(158, 30);
            this.oldPasstextBox2.TabIndex = 3;
            this.oldPasstextBox2.UseSelectable = true;
            this.oldPasstextBox2.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.oldPasstextBox2.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // newPasstextBox3
            // 
            this.newPasstextBox3.CustomButton.Image = null;
            this.newPasstextBox3.CustomButton.Location = new System.Drawing.Point(130, 2);
            this.newPasstextBox3.CustomButton.Name = "";
            this.newPasstextBox3.CustomButton.Size = new System.Drawing.Size(25, 25);
            this.newPasstextBox3.CustomButton.Style = MetroColorStyle.Blue;
            this.newPasstextBox3.CustomButton.TabIndex = 1;
            this.newPasstextBox3.CustomButton.Theme = MetroThemeStyle.Light;
            this.newPasstextBox3.CustomButton.UseSelectable = true;
            this.newPasstextBox3.CustomButton.Visible = false;
            this.newPasstextBox3.FontSize = MetroTextBoxSize.Tall;
            this.newPasstextBox3.Lines = new string[0];
            this.newPasstextBox3.Location = new System.Drawing.Point(133, 202);
            this.newPasstextBox3.MaxLength = 32767;
            this.newPasstextBox3.Name = "newPasstextBox3";
            this.newPasstextBox3.PasswordChar = '●';
            this.newPasstextBox3.ScrollBars = ScrollBars.None;
            this.newPasstextBox3.SelectedText = "";
            this.newPasstextBox3.SelectionLength = 0;
            this.newPasstextBox3.SelectionStart = 0;
            this.newPasstextBox3.Size = new System.Drawing.Size(158, 30);
            this.newPasstextBox3.TabIndex = 4;
            this.newPasstextBox3.UseSelectable = true;
            this.newPasstextBox3.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.newPasstextBox3.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // againNewPasstextBox
            // 
            this.againNewPasstextBox.CustomButton.Image = null;
            this.againNewPasstextBox.CustomButton.Location = new System.Drawing.Point(130, 2);
            this.againNewPasstextBox.CustomButton.Name = "";
            this.againNewPasstextBox.CustomButton.Size = new System.Drawing.Size(25, 25);
            this.againNewPasstextBox.CustomButton.Style = MetroColorStyle.Blue;
            this.againNewPasstextBox.CustomButton.TabIndex = 1;
            this.againNewPasstextBox.CustomButton.Theme = MetroThemeStyle.Light;
            this.againNewPasstextBox.CustomButton.UseSelectable = true;
            this.againNewPasstextBox.CustomButton.Visible = false;
            this.againNewPasstextBox.FontSize = MetroTextBoxSize.Tall;
            this.againNewPasstextBox.Lines = new string[0];
            this.againNewPasstextBox.Location = new System.Drawing.Point(133, 238);
            this.againNewPasstextBox.MaxLength = 32767;
            this.againNewPasstextBox.Name = "againNewPasstextBox";
            this.againNewPasstextBox.PasswordChar = '●';
            this.againNewPasstextBox.ScrollBars = ScrollBars.None;
            this.againNewPasstextBox.SelectedText = "";
            this.againNewPasstextBox.SelectionLength = 0;
            this.againNewPasstextBox.SelectionStart = 0;
            this.againNewPasstextBox.Size = new System.Drawing.Size(158, 30);
            this.againNewPasstextBox.TabIndex = 5;
            this.againNewPasstextBox.UseSelectable = true;
            this.againNewPasstextBox.WaterMarkColor = System.Drawing.Color.FromArgb(((int)(((byte)(109)))), ((int)(((byte)(109)))), ((int)(((byte)(109)))));
            this.againNewPasstextBox.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // editUserComboBox
            // 
            this.editUserComboBox.FormattingEnabled = true;
            this.editUserComboBox.ItemHeight = 23;
            this.editUserComboBox.Location = new System.Drawing.Point(133, 95);
            this.editUserComboBox.Name = "editUserComboBox";
            this.editUserComboBox.Size = new System.Drawing.Size(158, 29);
            this.editUserComboBox.TabIndex = 1;
            this.editUserComboBox.UseSelectable = true;
            this.editUserComboBox.SelectedValueChanged += new System.EventHandler(this.EditUsercomboBox_SelectedValueChanged);
            // 
            // lvlUsercomboBox
            // 
            this.lvlUsercomboBox.FormattingEnabled = true;
            this.lvlUsercomboBox.ItemHeight = 23;
            this.lvlUsercomboBox.Items.AddRange(new object[] {
            "Admin",
            "Kasiyer"});
            this.lvlUsercomboBox.Location = new System.Drawing.Point(133, 275);
            this.lvlUsercomboBox.Name = "lvlUsercomboBox";
            this.lvlUsercomboBox.Size = new System.Drawing.Size(158, 29);
            this.lvlUsercomboBox.TabIndex = 6;
            this.lvlUsercomboBox.UseSelectable = true;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.label5.ForeColor = System.Drawing.Color.Red;
            this.label5.Location = new System.Drawing.Point(291, 136);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(17, 24);
            this.label5.TabIndex = 17;
            this.label5.Text = "*";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.label6.ForeColor = System.Drawing.Color.Red;
            this.label6.Location = new System.Drawing.Point(291, 208);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(17, 24);
            this.label6.TabIndex = 18;
            this.label6.Text = "*";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.label7.ForeColor = System.Drawing.Color.Red;
            this.label7.Location = new System.Drawing.Point(291, 248);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(17, 24);
            this.label7.TabIndex = 19;
            this.label7.Text = "*";
            // 
            // EditUserPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(321, 397);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.lvlUsercomboBox);
            this.Controls.Add(this.editUserComboBox);
            this.Controls.Add(this.againNewPasstextBox);
            this.Controls.Add(this.newPasstextBox3);
            this.Controls.Add(this.oldPasstextBox2);
            this.Controls.Add(this.newUsertextBox1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.levelUsermetroLabel);
            this.Controls.Add(this.againNewPassmetroLabel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.newPassmetroLabel1);
            this.Controls.Add(this.passmetroLabel);
            this.Controls.Add(this.newUsermetroLabel);
            this.Controls.Add(this.usermetroLabel);
            this.Controls.Add(this.editButtonmetroTile);
            this.Controls.Add(this.cancelButtonmetroTile);
            this.MinimizeBox = false;
            this.Movable = false;
            this.Name = "EditUserPage";
            this.Resizable = false;
            this.Text = "Kullanıcı Düzenleme";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.EditUser_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
