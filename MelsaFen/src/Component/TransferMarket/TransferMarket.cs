/*
 * Clears stored data up to a chosen date, then ends the program. The user picks a cutoff date and
 * may tick options to also reset stock or to remove every account record. After confirmation, the
 * click handler passes these three values to DBOperations.resetDatabase, hands three names to
 * ProcessHelper.KillGarnerix and calls Environment.Exit. Ticking the account box disables the date
 * picker and shows a warning.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MetroFramework.Forms;
using MelsaFen.Business;
using MelsaFen.DataAccess;
using MelsaFen.Model;
using MelsaFen.utils;
using MelsaFen.utils.GardatixMessageBox;
using Message = System.Windows.Forms.Message;

namespace MelsaFen.Component.TransferMarket
{
	public partial class TransferMarket : MetroForm
	{

		public TransferMarket()
		{
			InitializeComponent();
			PageConfigurationHelper.SetDefaultConfigs(this, true, true);
		}

		private void transferMetroTile_Click(object sender, EventArgs e)
		{
			// When TerminalGuard.Block returns true the handler stops here, before any
			// confirmation prompt.
			if (TerminalGuard.Block(this, "TransferMarket / veri devri."))
				return;

			if (GardatixMessageBox.Show((IWin32Window) this,
				    string.Format(TranslateHelper.checkAndTranslate("Devir işlemini onaylıyor musunuz?")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.YesNo,
				    MessageBoxIcon.Exclamation, true) == DialogResult.Yes)
			{
				// Disabling the tile keeps further clicks from starting the reset again.
				transferMetroTile.Enabled = false;
				DBOperations dbOperations = new DBOperations();
				// The picker's value is passed even while the account option has disabled it.
				dbOperations.resetDatabase(accountDatePicker.Value, metroCheckBoxStock.Checked, metroCheckBoxAccount.Checked);
				ProcessHelper.KillGarnerix("WelsaVia");
				ProcessHelper.KillGarnerix("TBackup");
				ProcessHelper.KillGarnerix("tbackup");
				// Exit ends the whole process.
				Environment.Exit(0);
			}
		}

		private void closeFormMetroTile_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void metroCheckBoxAccount_CheckedChanged(object sender, EventArgs e)
		{
			// The account option deletes records regardless of date, so the picker is disabled
			// while it is checked.
			if (metroCheckBoxAccount.Checked)
			{
				accountDatePicker.Enabled = false;
				GardatixMessageBox.Show((IWin32Window) this, string.Format(TranslateHelper.checkAndTranslate("Bu seçeneği seçmeniz halinde bütün firmalar, müşteriler ve cari satışları silinecektir.")), string.Format(TranslateHelper.checkAndTranslate("Uyarı!")), MessageBoxButtons.OK,
					MessageBoxIcon.Exclamation, true);
			}
			else
			{
				accountDatePicker.Enabled = true;
			}
		}

		private void TransferMarket_Load(object sender, EventArgs e)
		{
			TranslateHelper.Translate(this.Controls, null);
			TranslateHelper.Translate(groupBox2.Controls, this);
			TranslateHelper.Translate(metroPanel1.Controls, null);
		}
	}
}
