using System;
using System.IO;
using System.Windows.Forms;


namespace Prinotix.Sweep.IO
{
	/// <summary>
	/// A modal progress window for Zip. It can only be closed through Stop or by cancelling.
	/// </summary>
	public class ZipProgressForm : Form
	{
		#region Declarations

		/// <summary>
		/// Specifies the component IContainer
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Specifies the progress bar that will be updated.
		/// </summary>
		private ProgressBar progressBar1;
		/// <summary>
		/// Specifies the label which displays the current file
		/// </summary>
		private Label label1;
		/// <summary>
		/// Specifies the cancel button.
		/// </summary>
		private Button button1;
		/// <summary>
		/// Specifies the Zip class
		/// </summary>
		private readonly Zip _zip;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructs the zip progress form
		/// </summary>
		/// <param name="zip">The zip</param>
		public ZipProgressForm(Zip zip)
		{
			_zip = zip;
			_zip.ReportProgress += Zip_ReportProgress;
			InitializeComponent();
			label1.Text = string.Empty;
			// CompressFiles checks DialogResult before each file and stops once it reads Cancel.
			DialogResult = DialogResult.OK;
			FormClosing += ZipProgressForm_FormClosing;
			ShowInTaskbar = false;
		}
		
		/// <summary>
		/// Stops the progress reporting and optionally closes the form.
		/// </summary>
		/// <param name="close">When true, the form is closed, otherwise no action is taken.</param>
		public void Stop(bool close = true)
		{
			_zip.ReportProgress -= Zip_ReportProgress;
			this.Visible = false;
			FormClosing -= ZipProgressForm_FormClosing;
			if (close)
				Close();
		}
		
		#endregion

		#region Form Events

		private void ZipProgressForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Blocks every close, including the title bar button, until Stop removes this handler.
			e.Cancel = true;
		}

		#endregion

		#region Events Handlers

		/// <summary>
		/// Handles a progress reporting event
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event arguments</param>
		private void Zip_ReportProgress(object sender, Zip.ProgressEventArgs e)
		{
			// Make sure it isnt disposed
			if (this.IsDisposed || !this.Visible)
				return;

			// If we need to just invoke the call
			if (this.InvokeRequired)
			{
				// Just double make sure
				if (this.IsDisposed || !this.Visible)
					return;

				// Invoke blocks the worker until the UI has updated. The form may have closed in
				// the meantime, so the check is repeated, and a form disposed before Invoke ran
				// throws, which is caught.
				try
				{
					this.Invoke(new Action(() =>
						{
							// Let it do its thing
							if (this.IsDisposed || !this.Visible)
								return;

							progressBar1.Value = e.PercentComplete;
							label1.Text = AssetPath.GetShortPath(e.File);
						}));
				}
				catch (InvalidOperationException)
				{
				}
				return;
			}

			// Set the progress
			progressBar1.Value = e.PercentComplete;
			label1.Text = Path.GetFileName(e.File);
		}

		/// <summary>
		/// Cancels the zip progress
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event arguments</param>
		private void button1_Click(object sender, EventArgs e)
		{
			// The worker sees Cancel on its next file. Stop(false) removes the close guard so that
			// the modal loop can end the dialog.
			DialogResult = DialogResult.Cancel;
			Stop(false);
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Disposes the components
		/// </summary>
		/// <param name="disposing">When true, disposes the objects</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Initializes the components on the form
		/// </summary>
		private void InitializeComponent()
		{
			progressBar1 = new ProgressBar();
			label1 = new Label();
			button1 = new Button();
			SuspendLayout();
			// 
			// progressBar1
			// 
			progressBar1.Dock = DockStyle.Top;
			progressBar1.Location = new System.Drawing.Point(10, 10);
			progressBar1.Name = "progressBar1";
			progressBar1.Size = new System.Drawing.Size(439, 23);
			progressBar1.TabIndex = 0;
			// 
			// label1
			// 
			label1.Dock = DockStyle.Top;
			label1.Location = new System.Drawing.Point(10, 33);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(439, 26);
			label1.TabIndex = 1;
			label1.Text = "filename";
			label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// button1
			// 
			button1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			button1.DialogResult = DialogResult.Cancel;
			button1.Location = new System.Drawing.Point(350, 61);
			button1.Name = "button1";
			button1.Size = new System.Drawing.Size(99, 25);
			button1.TabIndex = 2;
			button1.Text = "Cancel";
			button1.UseVisualStyleBackColor = true;
			button1.Click += button1_Click;
			// 
			// ZipProgressForm
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(459, 92);
			Controls.Add(button1);
			Controls.Add(label1);
			Controls.Add(progressBar1);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ZipProgressForm";
			Padding = new Padding(10);
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Archive";
			ResumeLayout(false);
		}

		#endregion
	}
}
