using System;
using System.Drawing;
using System.Windows.Forms;
using MelsaFen.utils;

namespace MelsaFen
{
    public partial class GardatixProgressModal : MetroFramework.Forms.MetroForm
    {

        public GardatixProgressModal()
        {
            InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this, true, true);
        }
        Form formBackground = new Form();
        /// <summary>
        /// Static, so every instance shares it, and other code sets it to false to close the
        /// dialog. Callers set it to true before they start the dialog, so a false set before
        /// Load still closes it.
        /// </summary>
        public static bool isLoading = true;
        private void Timer1_Tick(object sender, EventArgs e)
        {
            if (isLoading == false)
            {
                timer1.Stop();
                formBackground.Dispose();
                this.Close();
            }
        }

        private void GardatixProgressModal_Load(object sender, EventArgs e)
        {
            this.ControlBox = false;
            timer1.Enabled = true;
            timer1.Start();
            // Ticks once a second, so the dialog closes up to about a second after the flag
            // changes.
            timer1.Interval = 1000;
            timer1.Tick += new EventHandler(Timer1_Tick);


            this.formBackground.StartPosition = FormStartPosition.Manual;
            this.formBackground.FormBorderStyle = FormBorderStyle.None;
            this.formBackground.Opacity = .5;
            this.formBackground.BackColor = Color.Black;
            this.formBackground.WindowState = FormWindowState.Maximized;
            this.formBackground.Location = this.Location;
            this.formBackground.TopMost = true;
            this.formBackground.ShowInTaskbar = false;
            this.formBackground.Show();
            // Owned by the overlay, so it stays in front of the dimmed layer.
            this.Owner = formBackground;
            this.TopLevel = true;
            this.TopMost = true;
            TranslateHelper.Translate(this.Controls, null);

        }
    }
}
