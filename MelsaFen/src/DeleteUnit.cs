/*
 * Lets the user choose a unit by name and delete it. Load binds all unit names to the combo box
 * and hooks the Escape handler. Delete turns the trimmed, upper-cased name into an ID, deletes the
 * unit and then closes the form.
 */
using MetroFramework.Forms;
using System;
using System.Linq;
using System.Windows.Forms;
using MelsaFen.Data.utils;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;

namespace MelsaFen
{
    public partial class DeleteUnit : MetroForm
    {
        DBOperations bag = new DBOperations();
        public DeleteUnit()
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this);
            DBOperations bag = new DBOperations();
        }

        private void DeleteUnit_Load(object sender, EventArgs e)
        {
            unitComboBox.DataSource = bag.GetAllUnits().Select(x => x.NAME).ToList();
            // KeyPreview lets the form see Escape before the focused combo box does.
            this.KeyPreview = true;
            this.KeyPress += new KeyPressEventHandler(DeleteUnit_KeyPress);
            TranslateHelper.Translate(this.Controls, this);
        }

        private void DeleteUnit_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                this.Close();
            }
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            if (unitComboBox.Text.Trim() != "")
            {
                int unitID = bag.GetUnitID(unitComboBox.Text.Trim().ToUpper());
                // The form closes right after this call without looking at a result. Only a blank
                // selection keeps it open, with a warning.
                bag.DeleteUnit(unitComboBox.Text.Trim().ToUpper(), unitID);
                this.Close();
            }
            else
            {
                GardatixMessageBox.Show(this, "\n\n"+ String.Format(TranslateHelper.checkAndTranslate("Birim seçilmemiş! Lütfen silmek istediğiniz birimi seçiniz.")), String.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK, MessageBoxIcon.Warning, true);
            }
        }

        private void btnCancel1_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
