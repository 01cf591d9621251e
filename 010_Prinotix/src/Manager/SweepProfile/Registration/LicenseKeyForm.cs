/*
 * Collects a license as typed key text or as a key file path whose trimmed contents are copied
 * into the key box, so License holds the key either way. Typing a key empties the path box and
 * enables Apply only for non-blank text. The designer gives Apply and Close their OK and Cancel
 * dialog results.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Prinotix.Manager.SweepProfile.Registration {
    public sealed partial class LicenseKeyForm : Form {
        private OpenFileDialog _browser;

        /// <summary>
        /// Set after InitializeComponent so the caller's title replaces the designer caption.
        /// </summary>
        public LicenseKeyForm(string title = "License Key") {
            InitializeComponent();
            Text = title;
        }

        public string License => licenseTextBox.Text.Trim();
        public string LicenseFile => licenseFileTextBox.Text.Trim();

        private void buttonClose_Click(object sender, EventArgs e) {
            Close();
        }

        private void buttonApply_Click(object sender, EventArgs e) {
            Close();
        }

        private void licenseTextBox_TextChanged(object sender, EventArgs e) {
            licenseFileTextBox.Text = string.Empty;
            buttonApply.Enabled = !string.IsNullOrWhiteSpace(licenseTextBox.Text);
        }

        private void LicenseFileTextBox_TextChanged(object sender, EventArgs e) {
            string fileName = licenseFileTextBox.Text;
            if (File.Exists(fileName)) {
                // This fires licenseTextBox_TextChanged, which empties the path box again.
                licenseTextBox.Text = File.ReadAllText(fileName).Trim();
            }
        }

        private void buttonLicenseFile_Click(object sender, EventArgs e) {
            string selectedFile = SelectFile();
            licenseFileTextBox.Text = selectedFile;
        }

        private string SelectFile() {
            if (_browser == null) {
                // Created on the first browse and reused on later ones.
                _browser = new OpenFileDialog { Filter = @"Key file (*.key)|*.key| All files (*.*)|*.*;", RestoreDirectory = true, Multiselect = false };
            }
            _browser.Title = "Select file";
            // Returns an empty string on cancel or when the chosen path does not exist.
            return _browser.ShowDialog() == DialogResult.OK && File.Exists(_browser.FileName) ? _browser.FileName : string.Empty;
        }

        protected override void OnFormClosing(FormClosingEventArgs e) {
            // Only closes reported as UserClosing go through; the Close() calls in the button
            // handlers report that reason.
            if (e.CloseReason != CloseReason.UserClosing) {
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }
    }
}
