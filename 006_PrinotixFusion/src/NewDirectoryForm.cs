/*
 * Dialog that asks for a directory name and creates it under the root path passed to the
 * constructor. The OK button is enabled only while the trimmed text is non-empty. A name that
 * already exists shows a message and leaves the dialog open. Otherwise the dialog tries to create
 * the directory, reports any exception, and closes either way; the result is OK only if creation
 * succeeded.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MaxCustomControls;

namespace Prinotix.Fusion
{
    public class NewDirectoryForm : MaxForm
    {
        private readonly string _rootPath;
        private Panel panel1;
        private Button buttonCancel;
        private Button buttonOk;
        private MaxTextBox textBoxCatalog;
        private IContainer components = null;

        public string NewPath
        {
            get
            {
                // Recomputed on each read from the trimmed text; a rooted name in the text box
                // makes Path.Combine return that name alone.
                return Path.Combine(_rootPath, textBoxCatalog.Text.Trim());
            }
        }

        public NewDirectoryForm(string rootPath)
        {
            _rootPath = rootPath;
            InitializeComponent();
            // Defaults the result to Cancel so closing by the title bar, Escape or a failed
            // creation reports Cancel.
            DialogResult = DialogResult.Cancel;
            ActiveControl = textBoxCatalog;
        }

        #region *** Control Events 控制按钮事件 ***

        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (Directory.Exists(NewPath))
            {
               MessageBox.Show("The directory is exist",Text);
            }
            else
            {
                try
                {
                    Directory.CreateDirectory(NewPath);
                    // Set before Close so the caller sees OK only after the directory was created.
                    DialogResult = DialogResult.OK;
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message,Text);
                }
                Close();
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        private void textBoxCatalog_TextChanged(object sender, EventArgs e)
        {
            buttonOk.Enabled = textBoxCatalog.Text.Trim() != string.Empty;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            panel1 = new Panel();
            buttonOk = new Button();
            buttonCancel = new Button();
            textBoxCatalog = new MaxTextBox();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.Controls.Add(buttonCancel);
            panel1.Controls.Add(buttonOk);
            panel1.Dock = DockStyle.Bottom;
            panel1.Location = new Point(4, 31);
            panel1.Name = "panel1";
            panel1.Size = new Size(284, 34);
            panel1.TabIndex = 0;
            // 
            // buttonOk
            // 
            buttonOk.Enabled = false;
            buttonOk.Location = new Point(130, 6);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new Size(75, 23);
            buttonOk.TabIndex = 0;
            buttonOk.Text = "Ok";
            buttonOk.UseVisualStyleBackColor = true;
            buttonOk.Click += new EventHandler(buttonOk_Click);
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(208, 6);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 1;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += new EventHandler(buttonCancel_Click);
            // 
            // textBoxCatalog
            // 
            textBoxCatalog.Dock = DockStyle.Top;
            textBoxCatalog.Location = new Point(4, 4);
            textBoxCatalog.Name = "textBoxCatalog";
            textBoxCatalog.Size = new Size(284, 20);
            textBoxCatalog.TabIndex = 1;
            textBoxCatalog.TextChanged += new EventHandler(textBoxCatalog_TextChanged);
            // 
            // NewDirectoryForm
            // 
            AcceptButton = buttonOk;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new Size(292, 69);
            Controls.Add(textBoxCatalog);
            Controls.Add(panel1);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "NewDirectoryForm";
            Padding = new Padding(4);
            StartPosition = FormStartPosition.CenterParent;
            Text = "Add Catalog";
            panel1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
