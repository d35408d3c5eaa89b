using MetroFramework.Forms;
using System;
using System.Windows.Forms;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen
{
    public partial class EditCompany : MetroForm
    {
        DBOperations bag = new DBOperations();
        public EditCompany()
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this);

            // KeyPreview lets the form see key presses before the focused control, so Escape
            // closes the dialog from any field.
            this.KeyPreview = true;
            this.KeyPress += new KeyPressEventHandler(editCompany_KeyPress);
        }


        private void editCompany_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                this.Close();
            }
        }

        private void companyNewNameTxt_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = !(Char.IsLetter(e.KeyChar) || Char.IsControl(e.KeyChar) || Char.IsSeparator(e.KeyChar) || Char.IsDigit(e.KeyChar));
        }

        private void btnCancel1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void EditCompany_Load(object sender, EventArgs e)
        {
            TranslateHelper.Translate(Controls, this);
        }
    }
}
