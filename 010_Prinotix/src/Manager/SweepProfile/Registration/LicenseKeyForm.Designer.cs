using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Manager.SweepProfile.Registration {
    public sealed partial class LicenseKeyForm {
        private System.ComponentModel.IContainer components;
        private TextBox licenseTextBox;
        private Label label1;
        private Button buttonClose;
        private Button buttonApply;
        private Label label2;
        private Panel panel1;
        private TextBox licenseFileTextBox;
        private Button buttonLicenseFile;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.licenseTextBox = new TextBox();
            this.label1 = new Label();
            this.buttonClose = new Button();
            this.buttonApply = new Button();
            this.label2 = new Label();
            this.panel1 = new Panel();
            this.licenseFileTextBox = new TextBox();
            this.buttonLicenseFile = new Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // licenseTextBox
            // 
            this.licenseTextBox.Dock = DockStyle.Top;
            this.licenseTextBox.Location = new Point(8, 26);
            this.licenseTextBox.Name = "licenseTextBox";
            this.licenseTextBox.Size = new Size(453, 20);
            this.licenseTextBox.TabIndex = 0;
            this.licenseTextBox.TextChanged += new System.EventHandler(this.licenseTextBox_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = DockStyle.Top;
            this.label1.Location = new Point(8, 8);
            this.label1.Margin = new Padding(3, 10, 3, 10);
            this.label1.Name = "label1";
            this.label1.Padding = new Padding(0, 0, 0, 5);
            this.label1.Size = new Size(67, 18);
            this.label1.TabIndex = 1;
            this.label1.Text = "License key:";
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = DialogResult.Cancel;
            this.buttonClose.FlatAppearance.BorderColor = Color.Gray;
            this.buttonClose.Location = new Point(383, 105);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(78, 23);
            this.buttonClose.TabIndex = 2;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonApply
            // 
            this.buttonApply.DialogResult = DialogResult.OK;
            this.buttonApply.Enabled = false;
            this.buttonApply.FlatAppearance.BorderColor = Color.Gray;
            this.buttonApply.Location = new Point(272, 105);
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Size = new Size(105, 23);
            this.buttonApply.TabIndex = 3;
            this.buttonApply.Text = "Apply";
            this.buttonApply.UseVisualStyleBackColor = true;
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = DockStyle.Top;
            this.label2.Location = new Point(8, 46);
            this.label2.Margin = new Padding(3, 10, 3, 10);
            this.label2.Name = "label2";
            this.label2.Padding = new Padding(0, 5, 0, 5);
            this.label2.Size = new Size(73, 23);
            this.label2.TabIndex = 4;
            this.label2.Text = "Or license file:";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.licenseFileTextBox);
            this.panel1.Controls.Add(this.buttonLicenseFile);
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Location = new Point(8, 69);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(453, 22);
            this.panel1.TabIndex = 5;
            // 
            // licenseFileTextBox
            // 
            this.licenseFileTextBox.Location = new Point(0, 2);
            this.licenseFileTextBox.Name = "licenseFileTextBox";
            this.licenseFileTextBox.Size = new Size(369, 20);
            this.licenseFileTextBox.TabIndex = 1;
            this.licenseFileTextBox.TextChanged += new System.EventHandler(this.LicenseFileTextBox_TextChanged);
            // 
            // buttonLicenseFile
            // 
            this.buttonLicenseFile.Dock = DockStyle.Right;
            this.buttonLicenseFile.FlatAppearance.BorderColor = Color.Gray;
            this.buttonLicenseFile.Location = new Point(375, 0);
            this.buttonLicenseFile.Name = "buttonLicenseFile";
            this.buttonLicenseFile.Size = new Size(78, 22);
            this.buttonLicenseFile.TabIndex = 3;
            this.buttonLicenseFile.Text = "...";
            this.buttonLicenseFile.UseVisualStyleBackColor = true;
            this.buttonLicenseFile.Click += new System.EventHandler(this.buttonLicenseFile_Click);
            // 
            // LicenseKeyForm
            // 
            this.AcceptButton = this.buttonApply;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new Size(469, 135);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonApply);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.licenseTextBox);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseKeyForm";
            this.Padding = new Padding(8);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "License Key";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
