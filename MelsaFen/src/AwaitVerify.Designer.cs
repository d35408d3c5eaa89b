namespace MelsaFen
{
    partial class AwaitVerify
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

        private void InitializeComponent()
        {
            this.lblCompanyName = new MetroFramework.Controls.MetroLabel();
            this.lblMessage = new MetroFramework.Controls.MetroLabel();
            this.lblMessageTitle = new MetroFramework.Controls.MetroLabel();
            this.SuspendLayout();
            // 
            // lblCompanyName
            // 
            this.lblCompanyName.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.lblCompanyName.FontWeight = MetroFramework.MetroLabelWeight.Bold;
            this.lblCompanyName.Location = new System.Drawing.Point(23, 77);
            this.lblCompanyName.Name = "lblCompanyName";
            this.lblCompanyName.Size = new System.Drawing.Size(543, 129);
            this.lblCompanyName.TabIndex = 8;
            this.lblCompanyName.Text = "content";
            this.lblCompanyName.WrapToLine = true;
            // 
            // lblMessage
            // 
            this.lblMessage.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.lblMessage.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblMessage.Location = new System.Drawing.Point(96, 220);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(470, 53);
            this.lblMessage.TabIndex = 9;
            this.lblMessage.Text = "Sorgulama yapılıyor.";
            this.lblMessage.WrapToLine = true;
            // 
            // lblMessageTitle
            // 
            this.lblMessageTitle.FontSize = MetroFramework.MetroLabelSize.Tall;
            this.lblMessageTitle.FontWeight = MetroFramework.MetroLabelWeight.Bold;
            this.lblMessageTitle.Location = new System.Drawing.Point(23, 220);
            this.lblMessageTitle.Name = "lblMessageTitle";
            this.lblMessageTitle.Size = new System.Drawing.Size(67, 35);
            this.lblMessageTitle.TabIndex = 10;
            this.lblMessageTitle.Text = "Mesaj:";
            this.lblMessageTitle.WrapToLine = true;
            // 
            // AwaitVerify
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = MetroFramework.Forms.MetroFormBorderStyle.FixedSingle;
            this.ClientSize = new System.Drawing.Size(589, 293);
            this.ControlBox = false;
            this.Controls.Add(this.lblMessageTitle);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.lblCompanyName);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Movable = false;
            this.Name = "AwaitVerify";
            this.Resizable = false;
            this.ShadowType = MetroFramework.Forms.MetroFormShadowType.None;
            this.Text = "Lisans Doğrulama";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.awaitVerify_Load);
            this.ResumeLayout(false);
        }

        private MetroFramework.Controls.MetroLabel lblCompanyName;
        private MetroFramework.Controls.MetroLabel lblMessage;
        private MetroFramework.Controls.MetroLabel lblMessageTitle;
    }
}
