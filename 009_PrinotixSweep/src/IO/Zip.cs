using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Ionic.Zip;
using Ionic.Zlib;

namespace Prinotix.Sweep.IO
{
	/// <summary>
	/// Compresses a folder using Ionic ZIP with an optional progress form
	/// </summary>
	public sealed class Zip
	{
		#region Declarations

		/// <summary>
		/// Specifies whether or not to use a form
		/// </summary>
		private readonly bool _useForm;
		/// <summary>
		/// Specifies the filename to create
		/// </summary>
		private readonly string _zipFilename;
		/// <summary>
		/// Specifies the progress form
		/// </summary>
		private readonly ZipProgressForm zipForm;
		/// <summary>
		/// Specifies the initialization information for the archive
		/// </summary>
		private CompressInfo _compressInfo;
		/// <summary>
		/// Specifies the compression level to use
		/// </summary>
		private CompressionLevel _compressLevel;
		/// <summary>
		/// The worker thread
		/// </summary>
		private BackgroundWorker ZipWorker;
		/// <summary>
		/// Specifies the zip object
		/// </summary>
		private ZipFile _zip;
		/// <summary>
		/// A flag indicating we need to stop processing
		/// </summary>
		private volatile bool _cancel;

		#endregion

		#region Nested Types

		/// <summary>
		/// Describes the archiving progress
		/// </summary>
		public class ProgressEventArgs : EventArgs
		{
			#region Accessors

			/// <summary>
			/// Gets the File being archived
			/// </summary>
			public string File { get; set; }

			/// <summary>
			/// Gets the total number of files
			/// </summary>
			public int TotalFiles { get; private set; }

			/// <summary>
			/// Gets the number of files completed
			/// </summary>
			public int Complete { get; private set; }

			#endregion

			#region Constructors
			
			/// <summary>
			/// Constructs the progress information
			/// </summary>
			/// <param name="file">The file which was just completed</param>
			/// <param name="totalFiles">The total number of files</param>
			/// <param name="complete">The last completed</param>
			public ProgressEventArgs(string file, int totalFiles, int complete)
			{
				this.File = file;
				TotalFiles = totalFiles;
				Complete = complete;
				// Truncates toward zero, so 3 of 8 files gives 37. CompressFolder returns before
				// any report when the file list is empty, so on that path totalFiles is at least
				// 1.
				PercentComplete = (int)(((float)complete / totalFiles) * 100.0f);
			}

			#endregion

			#region Properties

			/// <summary>
			/// Computes the file complete percent
			/// </summary>
			public int PercentComplete { get; private set; }

			#endregion
		}

		/// <summary>
		/// Specifies the compression information
		/// </summary>
		internal struct CompressInfo
		{
			#region Declarations

			/// <summary>
			/// Specifies the source directory
			/// </summary>
			public readonly string SourceDir;
			/// <summary>
			/// Specifies whether to delete the source directory
			/// </summary>
			public readonly bool DeleteSourceDir;
			/// <summary>
			/// Specifies the list of all files
			/// </summary>
			public readonly List<string> Files;

			#endregion

			#region Constructors

			/// <summary>
			/// Constructs the compression information struct
			/// </summary>
			/// <param name="sourceDir">The directory to archive</param>
			/// <param name="deleteSourceDir">Whether or not we are to delete the source directory</param>
			/// <param name="files">The file listing</param>
			public CompressInfo(string sourceDir, bool deleteSourceDir, List<string> files)
			{
				SourceDir = sourceDir;
				DeleteSourceDir = deleteSourceDir;
				Files = files;
			}

			#endregion
		}

		/// <summary>
		/// Specifies the compression ratio
		/// </summary>
		public enum CompressionOption
		{
			/// <summary>
			/// Specifies no compression
			/// </summary>
			None = 0,
			/// <summary>
			/// Specifies no compression
			/// </summary>
			Level0 = 0,
			/// <summary>
			/// Specifies the fastest compression
			/// </summary>
			BestSpeed = 1,
			/// <summary>
			/// Specifies the fastest compression
			/// </summary>
			Level1 = 1,
			/// <summary>
			/// Specifies 2/9 compression
			/// </summary>
			Level2 = 2,
			/// <summary>
			/// Specifies 3/9 compression
			/// </summary>
			Level3 = 3,
			/// <summary>
			/// Specifies 4/9 compression
			/// </summary>
			Level4 = 4,
			/// <summary>
			/// Specifies 5/9 compression ratio
			/// </summary>
			Level5 = 5,
			/// <summary>
			/// Specifies the default compression ratio
			/// </summary>
			Default = 6,
			/// <summary>
			/// Specifies 6/9 compress ratio
			/// </summary>
			Level6 = 6,
			/// <summary>
			/// Specifies 7/9 compression ratio
			/// </summary>
			Level7 = 7,
			/// <summary>
			/// Specifies 8/9 compression ratio
			/// </summary>
			Level8 = 8,
			/// <summary>
			/// Specifies the best compression ratio
			/// </summary>
			BestCompression = 9,
			/// <summary>
			/// Specifies the best compression ratio
			/// </summary>
			Level9 = 9
		}

		#endregion

		#region Events

		/// <summary>
		/// Notifies someone of the progress
		/// </summary>
		public event EventHandler<ProgressEventArgs> ReportProgress;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructs the new zip maker class
		/// </summary>
		/// <param name="zipFilename">The filename of the zip to create</param>
		/// <param name="useForm">When true, a progress form is shown while archiving.</param>
		/// <param name="compress">Specifies the compression ratio</param>
		public Zip(string zipFilename, bool useForm = false, CompressionOption compress = CompressionOption.BestCompression)
		{
			_zipFilename = zipFilename;
			_useForm = useForm;
			// This cast only works because each CompressionOption value (0 to 9) matches the
			// CompressionLevel value with the same number.
			_compressLevel = (CompressionLevel)compress;
			ZipWorker = new BackgroundWorker();
			ZipWorker.WorkerSupportsCancellation = true;
			ZipWorker.DoWork += ZipWorker_DoWork;
			ZipWorker.RunWorkerCompleted += ZipWorker_RunWorkerCompleted;
			// The form is built even when useForm is false, so its progress handler is always
			// attached to ReportProgress.
			zipForm = new ZipProgressForm(this);
			// The worker starts only after the dialog is shown. By then the modal loop is running
			// and the form can take the Invoke calls made from the worker thread.
			zipForm.Shown += zipForm_Shown;
			Result = DialogResult.OK;
		}

		/// <summary>
		/// Handles the window being shown to run the zip creation thread 
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event args</param>
		private void zipForm_Shown(object sender, EventArgs e)
		{
			ZipWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Handles the background worker getting completed.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The <see cref="RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
		private void ZipWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled)
			{
				Result = DialogResult.Cancel;
				return;
			}

			if (e.Error != null)
			{
				// The message box is owned by the progress form so that it stays in front of it.
				MessageBox.Show(zipForm, e.Error.Message, "Archive Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			// Stop removes the handler that blocks closing and then closes the form, which lets
			// ShowDialog in CompressFolder return.
			if (_useForm && zipForm != null && !zipForm.IsDisposed)
				zipForm.Stop();
		}

		/// <summary>
		/// Handles the background thread doing work.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The <see cref="DoWorkEventArgs"/> instance containing the event data.</param>
		private void ZipWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			CompressFiles();
		}

		#endregion

		#region Accessors

		/// <summary>
		/// Gets or sets the dialog result for the zip dialog and possible abort flags.
		/// </summary>
		public DialogResult Result { get; private set; }

		#endregion

		#region Methods

		/// <summary>
		/// Compresses the given folder
		/// </summary>
		/// <param name="sourceDir">The source directory to comperss</param>
		/// <param name="deleteSourceDir">When true, deletes the source directory on completion.</param>
		/// <param name="regexExcludePattern">An optional regex expression of files to exclude</param>
		public void CompressFolder(string sourceDir, bool deleteSourceDir, string regexExcludePattern = null)
		{
			if (string.IsNullOrEmpty(_zipFilename))
			{
				Result = DialogResult.Abort;
				return;
			}

			// Any existing archive is removed first, so the existence check in GetResult only
			// reflects this run.
			if (FileEx.Exists(_zipFilename))
				File.Delete(_zipFilename);

			if (!Directory.Exists(sourceDir))
			{
				Result = DialogResult.Abort;
				return;
			}

			// Adding a separator before GetFullPath makes SourceDir end with one, which the
			// Substring in CompressFiles relies on to produce relative folders.
			sourceDir = Path.GetFullPath(sourceDir + Path.DirectorySeparatorChar);
			List<string> files = GetFiles(sourceDir, regexExcludePattern);
			// An empty or fully excluded folder aborts here, before any temp folder or ZipFile is
			// created.
			if (files.Count == 0)
			{
				Result = DialogResult.Abort;
				return;
			}

			// A randomly named folder under the temp path holds the DotNetZip temporary files.
			// GetResult removes it.
			string tmpDir = AssetPath.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(tmpDir);
			_zip = new ZipFile();
			_zip.CompressionLevel = _compressLevel;
			// Writing entry names as UTF-8 every time keeps non-ASCII file names intact in the
			// archive.
			_zip.AlternateEncodingUsage = ZipOption.Always;
			_zip.AlternateEncoding = Encoding.UTF8;
			_zip.TempFileFolder = tmpDir;
			_zip.SaveProgress += zip_SaveProgress;

			_compressInfo = new CompressInfo(sourceDir, deleteSourceDir, files);

			// Show the form (untimted, likely nothing will happen really quickly, so this prevents a "flash")
			if (_useForm)
			{
				// ShowDialog blocks until the worker finishes and Stop closes the form. Without
				// the form, compression runs on the caller's thread.
				zipForm.ShowDialog();
			}
			else
				CompressFiles();

			// Runs on the caller's thread after compression is over in both modes. It sets Result,
			// cleans up and may delete the source.
			GetResult();
		}

		/// <summary>
		/// Gets the resulting status from the given zip completion
		/// </summary>
		private void GetResult()
		{
			if (_useForm && zipForm != null && !zipForm.IsDisposed)
				zipForm.Stop();

			// It exists?  We are good!
			bool exist = FileEx.Exists(_zipFilename) && !_cancel;
			
			// Did we need to delete the original source directory?
			if(exist && _compressInfo.DeleteSourceDir)
			{
				try
				{
					// This only runs when the archive exists and nothing was cancelled. Errors are
					// swallowed, so the source may be left in place, in whole or in part.
					Directory.Delete(_compressInfo.SourceDir, true);
				}
// ReSharper disable EmptyGeneralCatchClause
				catch { }
// ReSharper restore EmptyGeneralCatchClause
			}

			// Nuke the temp directory
			if(Directory.Exists(_zip.TempFileFolder))
			{
				try
				{
					// Errors here are swallowed as well, so a locked temp file does not change
					// Result.
					Directory.Delete(_zip.TempFileFolder, true);
				}
// ReSharper disable EmptyGeneralCatchClause
				catch { }
// ReSharper restore EmptyGeneralCatchClause
			}

			// OK means the archive exists and no cancel happened, Cancel means the user cancelled,
			// and No means the archive is missing for any other reason.
			if (exist)
				Result = DialogResult.OK;
			else
				Result = _cancel ? DialogResult.Cancel : DialogResult.No;
		}

		/// <summary>
		/// Compress all the files now that the stage has been set.
		/// </summary>
		private void CompressFiles()
		{
			int complete = 0;
			foreach (string f in _compressInfo.Files)
			{
				try
				{
					// Bail
					if (_useForm && zipForm != null &&
						zipForm.DialogResult == DialogResult.Cancel)
					{
						if (FileEx.Exists(_zipFilename))
							File.Delete(_zipFilename);
						// Setting this flag skips the Save below and makes GetResult report
						// Cancel; the source stays, since no archive was saved.
						_cancel = true;
						ZipWorker.CancelAsync();
						break;
					}

					string relative = Path.GetDirectoryName(f);
					// For example, with SourceDir C:\data\ and file C:\data\sub\a.txt,
					// "C:\data\sub" (11 chars) is longer than 8, so the result is "sub". A
					// top-level file gives "C:\data" (7 chars), which maps to the archive root.
					if (relative != null && relative.Length > _compressInfo.SourceDir.Length)
						relative = relative.Substring(_compressInfo.SourceDir.Length);
					else
						relative = string.Empty;

					if (relative == Path.DirectorySeparatorChar.ToString())
						relative = string.Empty;

					// Raise the progress event
					complete++;
					// Progress is raised as each file is queued. It reaches 100% before Save
					// writes anything, then the save events start again from 0.
					if (ReportProgress != null)
						ReportProgress(this, new ProgressEventArgs(f, _compressInfo.Files.Count, complete));

					// AddFile only queues the entry. Bytes are read and compressed during Save.
					_zip.AddFile(f, relative);
				}
				catch (Exception ex)
				{
					// This stuff isn't actually an issue, so just sync that
					Console.WriteLine(f + " " + ex.Message);
					// A file that fails is logged and skipped, but it has already been counted in
					// complete.
					continue;
				}
			}

			// We will only save if it has not been canceled.
			if(_cancel == false)
				_zip.Save(_zipFilename);

			_zip.Dispose();

		}

		/// <summary>
		/// Handles SaveProgress events to report progress for saving.
		/// May be called many times for a single file.
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event arguments</param>
		private void zip_SaveProgress(object sender, SaveProgressEventArgs e)
		{
			// Simple switch makes this easier to read
			switch (e.EventType)
			{
					// Nothing to do?
				case ZipProgressEventType.Saving_Started:
					break;
					// Use the form, set to saving!
				case ZipProgressEventType.Saving_BeforeWriteEntry:
					// Only if teh form is in use
					if (e.EntriesSaved == 0 && _useForm)
						zipForm.Invoke(new Action(() => zipForm.Text = "Save Progress"));
					// EntriesSaved counts entries already written, so the first entry reports 0%.
					if (ReportProgress != null)
						ReportProgress(this,
							new ProgressEventArgs(e.CurrentEntry.FileName, _compressInfo.Files.Count, e.EntriesSaved));
					break;
				case ZipProgressEventType.Saving_EntryBytesRead:
					break;
				case ZipProgressEventType.Saving_Completed:
					break;
					// Unknown zip file event type
				default:
					break;
			}
		}

		/// <summary>
		/// Gets the files in the specific directory
		/// </summary>
		/// <param name="sourceDir">The directory to get files for</param>
		/// <param name="regexExcludePattern">An optional regex expression of files to exclude</param>
		/// <returns>A list of full files to the master list specified by sourceDir</returns>
		private static List<string> GetFiles(string sourceDir, string regexExcludePattern)
		{
			// Includes files in every subfolder. These are full paths, which the exclude pattern
			// is tested against.
			string[] files = Directory.GetFiles(sourceDir, "*.*", SearchOption.AllDirectories);
			// Very simple test
			if (string.IsNullOrEmpty(regexExcludePattern))
				return files.ToList();

			// Create the expression
			Regex exp = new Regex(regexExcludePattern, RegexOptions.IgnoreCase);
			List<string> filteredFiles = new List<string>();
			foreach (string file in files)
			{
				// The match runs on the full path and ignores case, so a pattern can exclude whole
				// folders. For example, \.tmp$ drops every file ending in .tmp.
				if (exp.IsMatch(file))
					continue;

				filteredFiles.Add(file);
			}

			return filteredFiles;
		}

		#endregion
	}
}
