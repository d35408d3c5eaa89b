/*
 * Lets the user pick a user by username and delete it. Load binds every username to the combo box.
 * Delete refuses the name "admin" in any letter case; otherwise it asks DBOperations to delete the
 * trimmed name and shows a warning when that returns false. Cancel or Escape simply close the
 * form.
 */
using MetroFramework.Forms;
using System;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen
{
    public partial class DeleteUserPage : MetroForm
    {
        DBOperations bag = new DBOperations();
        public DeleteUserPage()
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this);
            this.KeyPreview = true;
            this.KeyPress += new KeyPressEventHandler(deleteUserPage_KeyPress);
        }

        private void deleteUserPage_Load(object sender, EventArgs e)
        {
            // Usernames are later passed to DeleteUser trimmed but not upper-cased.
            deleteUserCombobox.DataSource = bag.GetAllUsers().Select(x => x.USERNAME).ToList();

            TranslateHelper.Translate(this.Controls, this);
        }

        private void deleteUserPage_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                this.Close();
            }
        }

        private void btnDeleteuser1_Click(object sender, EventArgs e)
        {
            // OrdinalIgnoreCase makes "Admin", "ADMIN" and " admin " (after Trim) all take this
            // branch, so this dialog never deletes that account.
            if (deleteUserCombobox.Text.Trim().Equals("admin", StringComparison.OrdinalIgnoreCase))
            {
                GardatixMessageBox.Show(this,
                                   "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Yöneticiyi silme yetkiniz bulunmamaktadır!")),
                                   String.Format(TranslateHelper.checkAndTranslate("Uyarı!")),
                                   MessageBoxButtons.OK,
                                   MessageBoxIcon.Error,
                                   true);
                // Resets the selection to the first entry and leaves the form open for another
                // choice.
                deleteUserCombobox.SelectedIndex = 0;
                return;
            }

            bool status = bag.DeleteUser(deleteUserCombobox.Text.Trim());

            // Per the message shown, false is read as the user having earlier sales.
            if (!status)
            {
                GardatixMessageBox.Show(this,
                                   "\n\n" + String.Format(TranslateHelper.checkAndTranslate("Bu kullanıcının daha önce satışları olduğundan kullanıcı silinemez!")),
                                   String.Format(TranslateHelper.checkAndTranslate("Uyarı!")),
                                   MessageBoxButtons.OK,
                                   MessageBoxIcon.Error,
                                   true);
            }

            // Reached on both success and failure, so the dialog also closes after the warning.
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
