/*
 * A notice dialog about price changes. Yes opens ProductPriceHikes modally, and the other button
 * just hides this form.
 */
using System;
using System.Windows.Forms;
using MetroFramework.Forms;
using MelsaFen.Props;
using MelsaFen.utils.GardatixMessageBox;
using MelsaFen.utils;
using MelsaFen.Model;

namespace MelsaFen.Component.ProductUpdate
{
    public partial class PriceHikes : MetroForm
    {
        int screenWidth = Screen.PrimaryScreen.Bounds.Width;
        int screenHeight = Screen.PrimaryScreen.Bounds.Height;
        public PriceHikes()
        {
            InitializeComponent();
            MelsaFen.utils.PageConfigurationHelper.SetDefaultConfigs(this, true, true);
            KeyPreview = true;
        }

        private void editRowButton_Click(object sender, EventArgs e)
        {
            ProductPriceHikes productPriceHikes = new ProductPriceHikes();
            // ShowDialog blocks, so Hide runs only after ProductPriceHikes closes. Both buttons
            // hide rather than close, so this form instance is not disposed.
            productPriceHikes.ShowDialog();
            Hide();
            return;
        }
        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Hide();
            return;
        }
    }
}
