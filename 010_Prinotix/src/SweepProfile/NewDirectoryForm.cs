/*
 * Asks for a folder name and creates it under a fixed root directory, reporting the outcome
 * through DialogResult. The result starts as Cancel and becomes OK only after CreateDirectory
 * succeeds, so callers can read NewPath when ShowDialog returns OK.
 */
using MaxCustomControls;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Prinotix.SweepProfile {
    public class NewDirectoryForm : MaxForm {
        #region Private Fields

        private readonly string _rootPath;
        private System.ComponentModel.IContainer components;
        private Panel panel1;
        private Button buttonCancel;
        private Button buttonOk;
        private MaxTextBox textBoxCatalog;

        #endregion Private Fields

        #region Public Constructors

        public NewDirectoryForm(string rootPath) {
            this._rootPath = rootPath;
            InitializeComponent();
            DialogResult = DialogResult.Cancel;
            ActiveControl = textBoxCatalog;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// The trimmed name is joined to the root: for example, root C:\Lib and text " Chairs "
        /// give C:\Lib\Chairs. A rooted entry replaces the root entirely, per Path.Combine.
        /// </summary>
        public string NewPath {
            get { return Path.Combine(_rootPath, textBoxCatalog.Text.Trim()); }
        }

        #endregion Public Properties

        #region Protected Methods

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Protected Methods

        #region Private Methods

        private void buttonCancel_Click(object sender, EventArgs e) {
            Close();
        }

        private void buttonOk_Click(object sender, EventArgs e) {
            // An existing directory leaves the form open so the name can be changed.
            if (Directory.Exists(NewPath)) {
                MessageBox.Show("The directory is exist", Text);
                return;
            }
            try {
                Directory.CreateDirectory(NewPath);
                DialogResult = DialogResult.OK;
            } catch (Exception ex) {
                // On failure DialogResult stays Cancel, and the form still closes below.
                MessageBox.Show(ex.Message, Text);
            }
            Close();
        }

        private void textBoxCatalog_TextChanged(object sender, EventArgs e) {
            // Keeps Ok disabled for blank or whitespace-only names.
            buttonOk.Enabled = textBoxCatalog.Text.Trim() != string.Empty;
        }

        private void InitializeComponent() {
            this.panel1 = new Panel();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.textBoxCatalog = new MaxTextBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonCancel);
            this.panel1.Controls.Add(this.buttonOk);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(4, 31);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(284, 34);
            this.panel1.TabIndex = 0;
            // 
            // buttonOk
            // 
            this.buttonOk.Enabled = false;
            this.buttonOk.Location = new Point(130, 6);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.TabIndex = 0;
            this.buttonOk.Text = "Ok";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(208, 6);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // textBoxCatalog
            // 
            this.textBoxCatalog.Dock = DockStyle.Top;
            this.textBoxCatalog.Location = new Point(4, 4);
            this.textBoxCatalog.Name = "textBoxCatalog";
            this.textBoxCatalog.Size = new Size(284, 20);
            this.textBoxCatalog.TabIndex = 1;
            this.textBoxCatalog.TextChanged += new EventHandler(this.textBoxCatalog_TextChanged);
            // 
            // NewDirectoryForm
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(292, 69);
            this.Controls.Add(this.textBoxCatalog);
            this.Controls.Add(this.panel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewDirectoryForm";
            this.Padding = new Padding(4);
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add Catalog";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Private Methods
    }
}
