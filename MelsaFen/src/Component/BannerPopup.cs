/*
 * Displays a borderless announcement form whose whole client area is a stretched picture box with
 * a hand cursor. The constructor builds the control, applies the shared page defaults, hides the
 * MetroForm header and adds the Mac-style window buttons. The Load handler then fills the picture
 * from images\banner.png under the startup folder. A click on the picture passes a fixed web
 * address to Process.Start.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using MetroFramework.Forms;
using MelsaFen.utils;

namespace MelsaFen.Component
{
    /// <summary>
    /// Banner resmini tıklanınca açılan detay penceresi.
    /// Resim uygulama klasöründeki images\banner.png yolundan okunur.
    /// </summary>
    public class BannerPopup : MetroFramework.Forms.MetroForm
    {
        private System.Windows.Forms.PictureBox bannerBox;
        private DBOperations dbo = new DBOperations();

        public BannerPopup()
        {
            this.InitializeComponent();
            PageConfigurationHelper.SetDefaultConfigs(this, false, true);
            // MetroForm title bar'ını gizle
            this.DisplayHeader = false;
            this.ControlBox = false;
            this.Text = "";
            
            // Mac tarzı pencere butonları ekle
            PageConfigurationHelper.AddMacStyleButtons(this);
            
            this.Load += new System.EventHandler(this.BannerPopup_Load);
        }

        private void InitializeComponent()
        {
            this.bannerBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.bannerBox)).BeginInit();
            this.SuspendLayout();
            // 
            // bannerBox
            // 
            this.bannerBox.Cursor = System.Windows.Forms.Cursors.Hand;
            this.bannerBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bannerBox.Location = new System.Drawing.Point(20, 60);
            this.bannerBox.Name = "bannerBox";
            this.bannerBox.Size = new System.Drawing.Size(760, 340);
            this.bannerBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.bannerBox.TabIndex = 0;
            this.bannerBox.TabStop = false;
            this.bannerBox.Click += new System.EventHandler(this.bannerBox_Click);
            // 
            // BannerPopup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 420);
            this.Controls.Add(this.bannerBox);
            this.Name = "BannerPopup";
            this.Text = "Duyuru";
            this.TextAlign = MetroFramework.Forms.MetroFormTextAlign.Center;
            this.Load += new System.EventHandler(this.BannerPopup_Load);
            ((System.ComponentModel.ISupportInitialize)(this.bannerBox)).EndInit();
            this.ResumeLayout(false);
        }

        private void BannerPopup_Load(object sender, EventArgs e)
        {
            // Mac tarzı window control'leri gizle
            this.ControlBox = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = ""; // Title bar'ı da temizle

            string imagePath = Path.Combine(Application.StartupPath, "images", "banner.png");
            // A missing file leaves the picture box empty and shows no message.
            if (File.Exists(imagePath))
            {
                try
                {
                    // Image.FromFile keeps the file open while the image is alive. Any load error,
                    // such as an unreadable file, is swallowed and the box stays blank.
                    this.bannerBox.Image = Image.FromFile(imagePath);
                }
                catch { }
            }
        }

        private void bannerBox_Click(object sender, EventArgs e)
        {
            try
            {
                // Any failure starting the process is swallowed, so a failed launch is silent.
                System.Diagnostics.Process.Start("https://pos-vendor.example/fiyatlar/");
            }
            catch { }
        }
    }
}
