namespace PELDEBEX.Deploy.ClientDownload
{
    partial class FrmInstallWait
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
            this.m_lblTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_lblTitle
            // 
            this.m_lblTitle.AutoSize = true;
            this.m_lblTitle.Location = new System.Drawing.Point(24, 38);
            this.m_lblTitle.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.m_lblTitle.Name = "m_lblTitle";
            this.m_lblTitle.Size = new System.Drawing.Size(207, 13);
            this.m_lblTitle.TabIndex = 0;
            this.m_lblTitle.Text = "Please wait until InfoFlo Client is installed...";
            // 
            // FrmInstallWait
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(291, 68);
            this.ControlBox = false;
            this.Controls.Add(this.m_lblTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "FrmInstallWait";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Please Wait";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label m_lblTitle;
    }
}
