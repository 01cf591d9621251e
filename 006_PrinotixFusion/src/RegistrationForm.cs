/*
 * Provides a plugin registration dialog that works either interactively through its buttons or as
 * a one-shot batch run when built with command-line style arguments, in which case the Load
 * handler does the work and closes the form. Machine identification data is gathered from network
 * interfaces and local drives into a RegistrationInfo, XML-serialized, encrypted, prefixed and
 * written to an .id file in the temp folder. License keys are written to a .key file under
 * LocalApplicationData and handed to the native License.ApplyLicense, whose positive result codes
 * count as applied. Keys that match the first-key marker are first exchanged with the registration
 * server for a real license, and moving a license posts the old key plus the .id file to get a new
 * one. AddEnvironmentPaths must run before the native License calls so their DLLs resolve from the
 * root path.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Collections.Generic;
using Prinotix.Sweep.IO;
using Prinotix.Fusion.Localization;
using Prinotix.Fusion.MaxLayers;
using Prinotix.Fusion.Registration;
using Prinotix.Fusion.Settings;
using Prinotix.Sweep.Settings;
using MaxCustomControls;
using DriveInfo = System.IO.DriveInfo;
using MessageBox = System.Windows.Forms.MessageBox;
using WrapperForm = Prinotix.Sweep.WrapperForm;
using RegistrationInfo = Prinotix.SweepProfile.Registration.RegistrationInfo;
using LicenseKeyForm = Prinotix.Manager.SweepProfile.Registration.LicenseKeyForm;

namespace Prinotix.Fusion
{
	public sealed class RegistrationForm : WrapperForm
	{
		#region Constants and Fields
		/// <summary>
		/// Assigned by the public constructors only after the chained constructors return, but
		/// before Load fires, so RegistrationForm_Load and ApplyLicense see it as the DLL search
		/// directory.
		/// </summary>
		readonly string _rootPath;
		private readonly Product.Plugin _plugin;
		private readonly string _version;
		/// <summary>
		/// Prepended verbatim to the encrypted registration text in GetRegistrationString.
		/// </summary>
		private const string START_STRING_VERSION_3_XML = "GgI201502=";

		/// <summary>
		/// A server response whose first two bytes decode to this text carries a license in the
		/// rest of the body, read up to LICENSE_END.
		/// </summary>
		private const string LICENSE_RETURN = "-1";
		private const string LICENSE_END = "|||";

		private const string REGISTRATION_VERSION = "3.1.0";
		private const int SIGNATURE_LENGTH = 10;
		/// <summary>
		/// The following argument-derived fields hold an empty string or false when their argument
		/// is absent, because GetArgsData returns string.Empty and bool.TryParse yields false.
		/// </summary>
		readonly bool _openDirectory;
		readonly string _targetIdFilesPath;
		readonly string _licensesPath;
		private readonly bool _updateLicense;
		private readonly string _activationKeysFile;
		/// <summary>
		/// Passing false keeps the UTF-8 preamble out of the key, id and log files, so a written
		/// key file starts directly with the key text.
		/// </summary>
		private readonly UTF8Encoding _utf8WithoutBom = new UTF8Encoding(false);

		private GroupBox groupBox1;
		private System.Windows.Forms.LinkLabel linkLabelSales;
		private System.Windows.Forms.LinkLabel linkLabelInfo;
		private System.Windows.Forms.Button buttonGenerateID;
		private GroupBox groupBox2;
		private System.Windows.Forms.LinkLabel linkLabelSite;
		private System.Windows.Forms.LinkLabel linkLabelHomePage;
		private System.Windows.Forms.Button buttonApplyLicense;
		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.LinkLabel linkLabelVideo;
		private System.Windows.Forms.Button buttonMoveLicense;
		private System.Windows.Forms.ToolTip toolTip1;
		private IContainer components = null;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the value of the argument that starts with the given name.
		/// </summary>
		/// <param name="args">The arguments.</param>
		/// <param name="name">The name.</param>
		/// <returns>System.String.</returns>
		private static string GetArgsData(IEnumerable<string> args, string name)
		{
			// Takes the first argument starting with name and removes every occurrence of name
			// from it, so "targetPath: C:\ids " gives "C:\ids" after Trim; no match gives
			// string.Empty instead of null.
			string stringValue = args.FirstOrDefault(str => str.StartsWith(name))?.Replace(name, string.Empty);
			return (stringValue != null) ? stringValue.Trim() : string.Empty;
		}


		#endregion

		#region Methods
		/// <summary>
		/// Initializes a new instance of the <see cref="RegistrationForm"/> class.
		/// </summary>
		/// <param name="plugin">The plugin.</param>
		/// <param name="version">The version.</param>
		/// <param name="rootPath">The root path.</param>
		public RegistrationForm(int plugin, string version, string rootPath) : this((Product.Plugin)plugin, version)
		{
			_rootPath = rootPath;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RegistrationForm"/> class.
		/// </summary>
		/// <param name="plugin">The plugin.</param>
		/// <param name="version">The version.</param>
		/// <param name="rootPath">The root path.</param>
		/// <param name="args">The arguments.</param>
		public RegistrationForm(int plugin, string version, string rootPath, string[] args) : this((Product.Plugin)plugin, version, args)
		{
			_rootPath = rootPath;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RegistrationForm" /> class.
		/// </summary>
		/// <param name="plugin">The plugin.</param>
		/// <param name="version">The version.</param>
		/// <param name="args">The arguments.</param>
		private RegistrationForm(Product.Plugin plugin, string version, string[] args) : this(plugin, version)
		{
			_licensesPath = GetArgsData(args, "LicensesKeysPath:");
			_activationKeysFile = GetArgsData(args, "ActivationKeysFile:");

			// A missing or unparsable value leaves _updateLicense false.
			bool.TryParse(GetArgsData(args, "UpdateLicense:"), out _updateLicense);

			_targetIdFilesPath = GetArgsData(args, "targetPath:");
			string openDirectoryString = GetArgsData(args, "openDirectory:");
			bool.TryParse(openDirectoryString, out _openDirectory);

			// Load fires only once the form is shown, after every constructor, including the
			// _rootPath assignment, has finished.
			Load += RegistrationForm_Load;
		}

		#endregion

		#region Events
		/// <summary>
		/// Chooses a single batch action by precedence: UpdateLicense:true first, then any license
		/// directory or activation file, and only when neither is given the identification file
		/// generation.
		/// </summary>
		private void RegistrationForm_Load(object sender, EventArgs e)
		{
			AddEnvironmentPaths(_rootPath);

			if (_updateLicense)
			{
			}
			else if (!string.IsNullOrWhiteSpace(_licensesPath) || !string.IsNullOrWhiteSpace(_activationKeysFile))
			{
				ApplyLicenseFiles();
			}
			else
			{
				GenerateIdentificationFiles();
			}

			// Closing runs after whichever branch ran, so a batch-started form never stays open
			// for the user.
			Close();
		}

		#endregion

		#region Other Functions

		/// <summary>
		/// Gathers candidate keys from a license directory (each *.key file, read later) or from an
		/// activation file (each line is a key), applies them in order, logs each outcome to
		/// license.log beside the source, and stops at the first successful one.
		/// </summary>
		private void ApplyLicenseFiles()
		{
			string[] filesLicenseKeys = null;
			bool deleteFromFile = false;
			string filePath = string.Empty;
			// The directory wins when both it and the activation file exist; a path that does not
			// exist falls through to the next source.
			if (!string.IsNullOrWhiteSpace(_licensesPath) && Directory.Exists(_licensesPath))
			{
				filesLicenseKeys = Directory.GetFiles(_licensesPath, "*.key");
				filePath = _licensesPath;
			}
			else if (!string.IsNullOrWhiteSpace(_activationKeysFile) && File.Exists(_activationKeysFile))
			{
				var lines = File.ReadAllLines(_activationKeysFile).ToList();
				// Lines that repeat in any letter case are kept once, and blank lines are dropped,
				// so "ABC" and "abc" yield a single attempt.
				var listKeys = lines.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
				listKeys.RemoveAll(line => string.IsNullOrWhiteSpace(line));
				filesLicenseKeys = listKeys.ToArray();

				filePath = AssetPath.GetDirectoryName(_activationKeysFile);
				// Marks that entries are key text rather than file paths, and that a used key is
				// removed from the activation file instead of by deleting a file.
				deleteFromFile = true;
			}

			// Returning here, before the log is touched, keeps the previous license.log when there
			// is nothing to apply.
			if (filesLicenseKeys == null || filesLicenseKeys.Length == 0) return;

			filePath = Path.Combine(filePath, "license.log");
			// Each run starts a fresh log, since WriteLicenseLog only appends.
			if (File.Exists(filePath)) File.Delete(filePath);

			foreach (var license in filesLicenseKeys)
			{
				// Passing a log path makes ApplyLicense write its errors there instead of showing
				// message boxes. A false return (a result of zero or less, or a write failure)
				// moves on to the next key with no outcome line logged.
				if (!ApplyLicense(out int licenseResult, deleteFromFile ? license : File.ReadAllText(license).Trim(), filePath)) continue;

				bool success = false;
				string outputMessage = string.Empty;

				// Only positive codes get here, so default covers codes such as 4 to 6 or above
				// 10; 1, 2, 7, 8 and 9 count as success, while 3 and 10 are logged and the loop
				// continues.
				switch (licenseResult)
				{
					case 1:
					case 2:
						success = true;
						outputMessage = "Code:" + licenseResult + ". Success";
						break;

					case 7:
						success = true;
						outputMessage = "Code:" + licenseResult + ". Try to restart and apply again";
						break;

					case 8:
					case 9:
						success = true;
						outputMessage = "Code:" + licenseResult + ". Install the full version";
						break;

					case 10:
						outputMessage = "Code:" + licenseResult + ". Install the full version";
						break;

					case 3:
						outputMessage = "Code:" + licenseResult + ". The license is invalid";
						break;

					default:
						outputMessage = "Code:" + licenseResult + ". The error occured at applying the license key.\nPlease contact with developer by e-mail:support@plugin-vendor.example";
						break;
				}
				WriteLicenseLog(filePath, outputMessage);
				// A successful key is consumed and the loop ends, so at most one key is applied
				// per run.
				if (success)
				{
					if (deleteFromFile)
					{
						var lines = File.ReadAllLines(_activationKeysFile).ToList();
						// Rewriting drops blank lines too; removal compares exactly, so a line
						// that differs from the applied key only in letter case stays in the file.
						lines.RemoveAll(line => string.IsNullOrWhiteSpace(line) || line == license);
						File.WriteAllLines(_activationKeysFile, lines);
					}
					else
					{
						if (File.Exists(license)) File.Delete(license);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Appends a four-line block (long date, machine name, message, separator); append mode
		/// creates the file when it does not exist.
		/// </summary>
		private void WriteLicenseLog(string licenseLog, string outputMessageLog)
		{
			using (TextWriter streamFileContents = new StreamWriter(licenseLog, true, _utf8WithoutBom))
			{
				streamFileContents.WriteLine(DateTime.Now.ToLongDateString());
				streamFileContents.WriteLine(Environment.MachineName);
				streamFileContents.WriteLine(outputMessageLog);
				streamFileContents.WriteLine("--------------------");
			}
		}

		/// <summary>
		/// Batch generation of the identification file: it builds it in the temp folder, moves it
		/// into _targetIdFilesPath and appends an outcome block to "&lt;plugin&gt;.log" in that
		/// folder.
		/// </summary>
		private void GenerateIdentificationFiles()
		{
			if (!string.IsNullOrWhiteSpace(_targetIdFilesPath) && !Directory.Exists(_targetIdFilesPath)) Directory.CreateDirectory(_targetIdFilesPath);
			// An empty target path never passes Directory.Exists, so a batch run without
			// targetPath ends with this message box.
			if (!Directory.Exists(_targetIdFilesPath))
			{
				MessageBox.Show("Please specify a valid directory");
				return;
			}

			string logFile = Path.Combine(_targetIdFilesPath, _plugin.ToString() + ".log");
			RegistrationInfo regInfo = GetRegistrationInfo();
			if (regInfo == null)
			{
				using (TextWriter streamFileContents = new StreamWriter(logFile, true, _utf8WithoutBom))
				{
					streamFileContents.WriteLine(DateTime.Now.ToLongDateString());
					streamFileContents.WriteLine(Environment.MachineName);
					streamFileContents.WriteLine("Error: Can't generate the Identification File");
					streamFileContents.WriteLine("--------------------");
				}
				return;
			}

			string regString = GetRegistrationString(regInfo);
			if (!string.IsNullOrEmpty(regString))
			{
				WriteRegistrationInfo(regString, out string regIdPath);
				if (File.Exists(regIdPath))
				{
					string target = Path.Combine(_targetIdFilesPath, Path.GetFileName(regIdPath));
					// File.Move throws when the destination already exists, so an older file with
					// the same name is deleted first.
					if (File.Exists(target)) File.Delete(target);
					File.Move(regIdPath, target);

					using (TextWriter streamFileContents = new StreamWriter(logFile, true, _utf8WithoutBom))
					{
						streamFileContents.WriteLine(DateTime.Now.ToLongDateString());
						streamFileContents.WriteLine(Environment.MachineName);
						streamFileContents.WriteLine("Succes: Identification File is Generated");
						streamFileContents.WriteLine("--------------------");
					}

					// Only when openDirectory:true was passed, Explorer opens with the moved file
					// selected.
					if (_openDirectory) ExploreFile(target);
				}
				else
				{
					using (TextWriter streamFileContents = new StreamWriter(logFile, true, _utf8WithoutBom))
					{
						streamFileContents.WriteLine(DateTime.Now.ToLongDateString());
						streamFileContents.WriteLine(Environment.MachineName);
						streamFileContents.WriteLine("Error: Can't write the Identification File");
						streamFileContents.WriteLine("--------------------");
					}
				}
			}
			else
			{
				using (TextWriter streamFileContents = new StreamWriter(logFile, true, _utf8WithoutBom))
				{
					streamFileContents.WriteLine(DateTime.Now.ToLongDateString());
					streamFileContents.WriteLine(Environment.MachineName);
					streamFileContents.WriteLine("Error: Can't generate the Identification File");
					streamFileContents.WriteLine("--------------------");
				}
			}
		}
		#endregion

		#region Events Method
		/// <summary>
		/// InitializeComponent must run first because every later line writes to designer-created
		/// link labels. Each LinkLabel.Link stores its URL or mailto address as LinkData, which
		/// LinkLabel_LinkClicked launches.
		/// </summary>
		private RegistrationForm(Product.Plugin plugin, string version)
		{
			// This call is required by the designer.
			InitializeComponent();

			_plugin = plugin;
			_version = version;

			// Replaces the placeholder title that InitializeComponent set.
			Text = Product.GetName(_plugin) + " Registration " + REGISTRATION_VERSION;

			linkLabelSales.Text = "sales@plugin-vendor.example";

			string emailSalesLink = string.Format("mailto:{0}?subject={1}", "sales@plugin-vendor.example", Product.GetName(_plugin));
			linkLabelSales.Links.Add(new LinkLabel.Link(0, linkLabelSales.Text.Length, emailSalesLink));
			linkLabelSales.LinkClicked += LinkLabel_LinkClicked;

			string productLink = WebInfo.GetProductPage((int)_plugin);
			linkLabelHomePage.Links.Add(new LinkLabel.Link(0, linkLabelHomePage.Text.Length, productLink));
			linkLabelHomePage.LinkClicked += LinkLabel_LinkClicked;

			linkLabelSite.Text = WebInfo.Site.TrimEnd('/');
			linkLabelSite.Links.Add(0, linkLabelSite.Text.Length, WebInfo.Site);
			linkLabelSite.LinkClicked += LinkLabel_LinkClicked;

			string videoLink = WebInfo.GetVideo((int)_plugin);
			linkLabelVideo.Links.Add(0, linkLabelVideo.Text.Length, videoLink);
			linkLabelVideo.LinkClicked += LinkLabel_LinkClicked;

			const string dashboardText = "dashboard";
			string infoText = string.Format("After payment send the identification file using the {0}", dashboardText);
			linkLabelInfo.Text = infoText;
			// The link spans only the word "dashboard": IndexOf finds where it begins in infoText
			// and the length is its 9 characters, so the rest of the sentence stays plain text.
			int startIndex = infoText.IndexOf(dashboardText);
			LinkLabel.Link dashboardLink = new LinkLabel.Link(startIndex, dashboardText.Length, WebInfo.LoginPage + "/#products");
			linkLabelInfo.Links.Add(dashboardLink);
			linkLabelInfo.LinkClicked += LinkLabel_LinkClicked;
		}

		/// <summary>
		/// Static, so host code can subscribe without holding a form instance; ApplyLicenseResult
		/// raises both.
		/// </summary>
		public static event EventHandler CloseManagers;
		public static event EventHandler CheckUpdates;
		/// <summary>
		/// Launches the link's LinkData through the shell; if that throws, the link is copied to
		/// the clipboard so the user can paste it, and the exception text is shown.
		/// </summary>
		private void LinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				System.Diagnostics.Process.Start(e.Link.LinkData.ToString());
			}
			catch (System.Exception ex)
			{
				Clipboard.SetText(e.Link.LinkData.ToString());

				MessageBox.Show(this, ex.Message, "Open the link");
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Snapshots every network interface and every ready drive that is neither a CD drive nor a
		/// network drive into a new RegistrationInfo, sizing each array to the count of items
		/// gathered.
		/// </summary>
		RegistrationInfo GetRegistrationInfo()
		{
			NetworkInterface[] infCards = NetworkInterface.GetAllNetworkInterfaces();
			var drives = DriveInfo.GetDrives();
			var infDrives = (from drive in drives
							 where drive.DriveType != System.IO.DriveType.CDRom && drive.IsReady && drive.DriveType != System.IO.DriveType.Network
							 select drive).ToArray();

			RegistrationInfo registrationInfo = new RegistrationInfo
			{
				Plugin = _plugin.ToString(),
				Version = _version,
				NetworkInterfaces = new RegistrationInfo.NetworkInterfaceInfo[infCards.Length],
				DrivesInfo = new RegistrationInfo.DriveInfo[infDrives.Length]
			};

			for (int i = 0; i < infDrives.Length; i++)
			{
				// Each drive entry is built with the Windows directory from the new object's
				// AdditionalSystemInfo.
				if (infDrives[i].DriveType != System.IO.DriveType.CDRom)
					registrationInfo.DrivesInfo[i] = new RegistrationInfo.DriveInfo(infDrives[i], registrationInfo.AdditionalSystemInfo.WindowsDirectory);
			}

			for (int i = 0; i < infCards.Length; i++)
			{
				registrationInfo.NetworkInterfaces[i] = new RegistrationInfo.NetworkInterfaceInfo(infCards[i]);
			}

			return registrationInfo;
		}

		/// <summary>
		/// Produces the identification payload: XML text of regInfo, with the literal text "0x1F"
		/// removed (the pattern has no regex metacharacters), encrypted by Crypto.Encrypt and
		/// prefixed with START_STRING_VERSION_3_XML.
		/// </summary>
		private static string GetRegistrationString(RegistrationInfo regInfo)
		{
			MemoryStream memoryStream = SerializeToStream(regInfo);
			StreamReader streamReader = new StreamReader(memoryStream);
			// Serialize leaves the stream positioned at its end, so without this seek ReadToEnd
			// would return an empty string.
			streamReader.BaseStream.Seek(0, SeekOrigin.Begin);
			string registrationData = streamReader.ReadToEnd();
			registrationData = Regex.Replace(registrationData, "0x1F", "");
			return START_STRING_VERSION_3_XML + Crypto.Encrypt(registrationData, "ENCRYPTION_KEY_PLACEHOLDER", "ENCRYPTION_SALT_PLACEHOLDER");
		}

		/// <summary>
		/// Returns the stream still positioned after the written XML; callers must rewind it before
		/// reading.
		/// </summary>
		private static MemoryStream SerializeToStream(object objectClass)
		{
			MemoryStream stream = new MemoryStream();
			XmlSerializer serializer = new XmlSerializer(objectClass.GetType());
			serializer.Serialize(stream, objectClass);
			return stream;
		}

		void buttonClose_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Interactive generation: the .id file stays in the temp folder, the user may open the
		/// dashboard page, and Explorer then shows the file.
		/// </summary>
		void buttonGenerateID_Click(object sender, EventArgs e)
		{
			RegistrationInfo regInfo = GetRegistrationInfo();
			if (regInfo == null) return;

			string caption = Product.GetName(_plugin) + " registration";
			string regString = GetRegistrationString(regInfo);
			if (!string.IsNullOrEmpty(regString))
			{
				WriteRegistrationInfo(regString, out string regIdPath);

				try
				{
					string msg = string.Format("Please send the identification file \"{0}\"\n using the dashboard\n\nDo you want to open the dashboard page?",Path.GetFileName(regIdPath));
					if (MessageBox.Show(this, msg, "Open the link", MessageBoxButtons.YesNo) == DialogResult.Yes) System.Diagnostics.Process.Start(WebInfo.LoginPage + "/#products");
				}
				catch (System.Exception ex)
				{
					MessageBox.Show(this, ex.Message, "Open the link");
				}

				ExploreFile(regIdPath);
			}
			else
			{
				string message = string.Format("Error occurred when generating the identification file. Please contact with developer by {0}", "support@plugin-vendor.example");
				MessageBox.Show(this, message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Locates explorer.exe in the parent of the system directory, for example
		/// C:\Windows\System32 gives C:\Windows\explorer.exe, and asks it to open with fileName
		/// selected; any failure is reported in a message box.
		/// </summary>
		private void ExploreFile(string fileName)
		{
			try
			{
				string explorerPath = Path.Combine(AssetPath.GetDirectoryName(Environment.SystemDirectory), "explorer.exe");
				string arguments = string.Format ("\"{0}\" /e, /select, \"{1}\"", explorerPath, fileName);

				ProcessStartInfo psi = new ProcessStartInfo
				{
					FileName = arguments,
					UseShellExecute = false
				};
				Process.Start(psi);

			}
			catch (System.Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Error.");
			}
		}

		/// <summary>
		/// Writes regString to
		/// "&lt;machine&gt;-&lt;day&gt;-&lt;month&gt;-&lt;year&gt;_&lt;plugin&gt;.id" in the temp
		/// folder; day and month are not zero-padded, and a second run on the same day overwrites
		/// the file because append is false.
		/// </summary>
		void WriteRegistrationInfo(string regString, out string fileName)
		{
			var now = DateTime.Now;
			fileName = string.Format("{0}-{1}-{2}-{3}_{4}.id", Environment.MachineName, now.Day, now.Month, now.Year, _plugin);
			fileName = Path.Combine(Path.GetTempPath(), fileName);
			using (TextWriter sw = new StreamWriter(fileName, false, _utf8WithoutBom))
			{
				sw.Write(regString);
			}
		}

		void buttonApplyLicense_Click(object sender, EventArgs e)
		{
			// With no key passed, ApplyLicense prompts for one; only positive result codes reach
			// the result message.
			if (!ApplyLicense(out int licenseResult)) return;
			ApplyLicenseResult(licenseResult);
		}

		/// <summary>
		/// Shows the native message for the code, which is read from the returned pointer as a
		/// UTF-16 string. Codes 1 and 2 add thanks and close, 7 only informs, 8 and 9 skip the
		/// plain box and ask about downloading the full version instead, 10 and 3 use error and
		/// warning icons, and any other code replaces the text with a contact message.
		/// </summary>
		void ApplyLicenseResult(int licenseResult)
		{
			string caption1 = Product.GetName(_plugin) + " registration";
			string text1 = Marshal.PtrToStringUni(License.GetErrorMessage(licenseResult));
			MessageBoxIcon messageIcon = MessageBoxIcon.None;
			bool close = false;
			bool openDownloadLink = false;

			switch (licenseResult)
			{
				case 1:
				case 2:
					close = true;
					text1 += "\nThanks for using the " + Product.GetName(_plugin) + "!";
					break;

				case 7://failed,but try again
					break;

				case 8:
				case 9:
					close = true;
					openDownloadLink = true;
					break;

				case 10:
					close = false;
					messageIcon = MessageBoxIcon.Error;
					break;

				case 3:
					close = false;
					messageIcon = MessageBoxIcon.Warning;
					break;

				default:
					text1 = "The error occured at applying the license key.\nPlease contact with developer by e-mail:support@plugin-vendor.example\nError code: " + licenseResult.ToString();
					messageIcon = MessageBoxIcon.Error;
					break;
			}

			// For codes 8 and 9 the same text appears later in the yes/no download prompt instead
			// of here.
			if (!openDownloadLink) MessageBox.Show(this, text1, caption1, MessageBoxButtons.OK, messageIcon);
			if (close)
			{
				// Raised for codes 1, 2, 8 and 9 before any download prompt, so subscribers act
				// even if the user declines.
				CloseManagers?.Invoke(this, EventArgs.Empty);

				caption1 = "Download Full version?";
				if (openDownloadLink && MessageBox.Show(this, text1, caption1, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					CheckUpdates?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Check is First Key
		/// </summary>
		/// <param name="license">Licence.</param>
		/// <returns>bool.</returns>
		static bool IsFirstLicenseKey(string license)
		{
			if (string.IsNullOrWhiteSpace(license) || license.Length < 15) return false;

			string markerKey = license.Substring(1, 9);

			for (int x = 100; x < 999; x++)
			{
				string md5Name = CryptoData.GetMD5Hash(x.ToString());
				if (md5Name.StartsWith(markerKey)) return true;
			}

			return false;
		}

		/// <summary>
		/// Gets the real licence.
		/// </summary>
		/// <param name="license">Licence.</param>
		/// <returns>bool.</returns>
		bool GetRealLicense(ref string license)
		{
			try
			{
				RegistrationInfo regInfo = GetRegistrationInfo();
				if (regInfo == null) return false;
				string regString = GetRegistrationString(regInfo);

				if (!string.IsNullOrEmpty(regString))
				{
					// These ServicePointManager settings are process-wide and stay in effect for
					// later requests.
					ServicePointManager.MaxServicePointIdleTime = 50000;
					ServicePointManager.Expect100Continue = true;
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

					string caption = Product.GetName(_plugin) + " registration";
					WriteRegistrationInfo(regString, out string regIdPath);

					var postValues = new System.Collections.Specialized.NameValueCollection
					{
						{"product", ((int)_plugin).ToString()},
						{"name",Product.GetName(_plugin)},
						{"version", _version},
						{"license_version", REGISTRATION_VERSION},
						{"temp_license", license},
						{"return_license", "1"}
                    };

					byte[] bytes = Upload.UploadFiles(WebInfo.Registration, postValues, new string[] { regIdPath });
					if (bytes == null || bytes.Length == 0)
					{
						DisplayMessage("Please try again or login and send the request from the dashboard.", caption);
						return false;
					}

					string isErrorString = Encoding.UTF8.GetString(bytes, 0, LICENSE_RETURN.Length);
					Debug.WriteLine(Encoding.UTF8.GetString(bytes));
					bool isErrorLicense = isErrorString == LICENSE_RETURN;
					if (isErrorLicense)
					{
						license = Encoding.UTF8.GetString(bytes, LICENSE_RETURN.Length, bytes.Length - LICENSE_RETURN.Length);
						int startIndex = license.IndexOf(LICENSE_END);
						license = license.Remove(startIndex).Trim();
						return true;
					}

					string errorString = Encoding.UTF8.GetString(bytes);
					// Non-license bodies longer than 20 characters are shown as a message; shorter
					// ones end in a silent false.
					if (errorString.Length > 20)
					{
						DisplayMessage(errorString, caption);
						return false;
					}
				}
			}
			catch (System.Exception ex)
			{
				// The exception is logged to the console and rethrown, so the caller of
				// ApplyLicense receives it.
				Console.WriteLine(ex);
				throw;
			}
			return false;
		}

		/// <summary>
		/// Applies the license.
		/// </summary>
		/// <param name="licenseResult">The license result.</param>
		/// <returns>bool.</returns>
		bool ApplyLicense(out int licenseResult, string license = null, string licenseLog = null)
		{
			AddEnvironmentPaths(_rootPath);

			licenseResult = -1;

			string infoLicense = string.Empty;
			// A null license prompts the user through LicenseKeyForm; a cancelled dialog gives
			// null and an early false.
			license = license ?? GetLIcenseText(ref infoLicense);
			if (string.IsNullOrWhiteSpace(license)) return false;

			//First key instead of the real one
			if (IsFirstLicenseKey(license))
			{
				if (!GetRealLicense(ref license)) return false;
			}

			var fusionDir = GetLicenseDir();

			string caption = Product.GetName(_plugin) + " registration";

			// {0} receives the exception message of the failed directory creation or key write.
			string errorMessage = "Key-file not applied!\n{0}\nPlease run the 3ds Max with Administrative Privileges\nfor applying the license-key!";
			if (!Directory.Exists(fusionDir))
			{
				try
				{
					Directory.CreateDirectory(fusionDir);
				}
				catch (System.Exception ex)
				{
					errorMessage = string.Format(errorMessage, ex.Message);

					if(licenseLog == null) MessageBox.Show(this, errorMessage, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
					else WriteLicenseLog(licenseLog, errorMessage);
					return false;
				}
			}

			string licenseFile = Path.Combine(fusionDir, _plugin.ToString() + ".key");

			try
			{
				using (StreamWriter sw = new StreamWriter(licenseFile, false, _utf8WithoutBom))
				{
					sw.Write(license);
				}
			}
			catch (System.Exception ex)
			{
				errorMessage = string.Format(errorMessage, ex.Message);

				if(licenseLog == null) MessageBox.Show(this, errorMessage, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
				else WriteLicenseLog(licenseLog, errorMessage);
				return false;
			}

			// Native code resolves through the directory set by AddEnvironmentPaths at the start
			// of this method.
			licenseResult = License.ApplyLicense(licenseFile);

			Application.DoEvents();
			Thread.Sleep(150);
			// Runs after the native apply, so every scene object of class Fusion calls
			// FusionLicenseIsActive with the new key in place.
			string script = "for obj in objects where classOf obj == Fusion do (obj.FusionLicenseIsActive();)";
			Maxscript.ExecuteMaxscriptCommand(script);

			return licenseResult > 0;
		}

		/// <summary>
		/// Moves a license to this machine: it asks for the current key, uploads it together with
		/// this machine's .id file, and on a LICENSE_RETURN response applies the returned key and
		/// shows its result; the .id file is deleted afterwards.
		/// </summary>
		void buttonMoveLicense_Click(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			Cursor.Show();

			string licenseFileIn = string.Empty;
			string license = GetLIcenseText(ref licenseFileIn, "Select the current license for Deactivation");
			if (string.IsNullOrWhiteSpace(license)) return;

			string regIdPath = string.Empty;
			string caption = Product.GetName(_plugin) + " registration";
			try
			{
				RegistrationInfo regInfo = GetRegistrationInfo();
				if (regInfo == null) return;
				string regString = GetRegistrationString(regInfo);
				if (!string.IsNullOrEmpty(regString))
				{
					WriteRegistrationInfo(regString, out regIdPath);

					string licenseFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".key");
					// When the user picked an existing key file it is uploaded as is; otherwise
					// the typed key goes into a random temp .key file.
					if (File.Exists(licenseFileIn))
					{
						licenseFile = licenseFileIn;
					}
					else
					{
						using (StreamWriter sw = new StreamWriter(licenseFile, false, _utf8WithoutBom))
						{
							sw.Write(license);
						}
					}

					var postValues = new System.Collections.Specialized.NameValueCollection
					{
						{"product", ((int)_plugin).ToString()},
						{"name",Product.GetName(_plugin)},
						{"version", _version},
						{"old_license", license},
						{"license_version", REGISTRATION_VERSION},
						{"return_license", "1"}
                    };

					byte[] bytes = Upload.UploadFiles(WebInfo.Registration, postValues, new string[] { licenseFile, regIdPath });
					// Only the temp copy is deleted; the user's own key file is never removed.
					if (File.Exists(licenseFile) && licenseFile != licenseFileIn)
					{
						File.Delete(licenseFile);
					}
					if (bytes == null || bytes.Length == 0)
					{
						DisplayMessage("Please try again or login and send the request from the dashboard.", caption);
						return;
					}

					string successSign = Encoding.UTF8.GetString(bytes, 0, LICENSE_RETURN.Length);
					bool isSuccess = successSign == LICENSE_RETURN;

					if (isSuccess)
					{
						string newlicense = Encoding.UTF8.GetString(bytes, LICENSE_RETURN.Length, bytes.Length - LICENSE_RETURN.Length);
						int startIndex = newlicense.IndexOf(LICENSE_END);
						// Cuts the body at LICENSE_END and trims, as in GetRealLicense.
						newlicense = newlicense.Remove(startIndex).Trim();
						if (!ApplyLicense(out int licenseResult, newlicense)) return;
						ApplyLicenseResult(licenseResult);
					}
					else
					{
						string msg = Encoding.UTF8.GetString(bytes);
						DisplayMessage(msg, caption);
					}
				}
			}
			catch (System.Exception ex)
			{
				DisplayMessage(ex.Message, caption);
			}

			if (!string.IsNullOrWhiteSpace(regIdPath) && File.Exists(regIdPath)) File.Delete(regIdPath);
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Same server exchange as buttonMoveLicense_Click but without a prompt: it targets the
		/// installed key location from GetLicenseDir. The value written to the temp .key file and
		/// posted as old_license is that path string.
		/// </summary>
		void UpdateLicense()
		{
			Cursor.Current = Cursors.WaitCursor;
			Cursor.Show();

			string licenseFile = string.Empty;
			string license = Path.Combine(GetLicenseDir(), _plugin.ToString() + ".key");
			if (string.IsNullOrWhiteSpace(license)) return;

			string regIdPath = string.Empty;
			string caption = Product.GetName(_plugin) + " registration";
			try
			{
				RegistrationInfo regInfo = GetRegistrationInfo();
				if (regInfo == null) return;
				string regString = GetRegistrationString(regInfo);
				if (!string.IsNullOrEmpty(regString))
				{
					WriteRegistrationInfo(regString, out regIdPath);

					string licenseFiles = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".key");
					using (StreamWriter sw = new StreamWriter(licenseFiles, false, _utf8WithoutBom))
					{
						sw.Write(license);
					}

					var postValues = new System.Collections.Specialized.NameValueCollection
					{
						{"product", ((int)_plugin).ToString()},
						{"name",Product.GetName(_plugin)},
						{"version", _version},
						{"old_license", license},
						{"license_version", REGISTRATION_VERSION},
						{"return_license", "1"}
                    };

					byte[] bytes = Upload.UploadFiles(WebInfo.Registration, postValues, new string[] { licenseFiles, regIdPath });
					if (File.Exists(licenseFiles) && licenseFiles != licenseFile)
					{
						File.Delete(licenseFiles);
					}
					if (bytes == null || bytes.Length == 0)
					{
						DisplayMessage("Please try again or login and send the request from the dashboard.", caption);
						return;
					}

					string successSign = Encoding.UTF8.GetString(bytes, 0, LICENSE_RETURN.Length);
					bool isSuccess = successSign == LICENSE_RETURN;

					if (isSuccess)
					{
						string newlicense = Encoding.UTF8.GetString(bytes, LICENSE_RETURN.Length, bytes.Length - LICENSE_RETURN.Length);
						int startIndex = newlicense.IndexOf(LICENSE_END);
						newlicense = newlicense.Remove(startIndex).Trim();
						if (!ApplyLicense(out int licenseResult, newlicense)) return;
						ApplyLicenseResult(licenseResult);
					}
					else
					{
						string msg = Encoding.UTF8.GetString(bytes);
						DisplayMessage(msg, caption);
					}
				}
			}
			catch (System.Exception ex)
			{
				DisplayMessage(ex.Message, caption);
			}

			if (!string.IsNullOrWhiteSpace(regIdPath) && File.Exists(regIdPath)) File.Delete(regIdPath);
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Shared by ApplyLicense and UpdateLicense, so the written key and the key referred to
		/// later use the same LocalApplicationData folder.
		/// </summary>
		string GetLicenseDir()
		{
			const Environment.SpecialFolder specialFolder = Environment.SpecialFolder.LocalApplicationData;
			var fusionDir = Path.Combine(Environment.GetFolderPath(specialFolder), "Prinotix");
			return fusionDir;
		}

		/// <summary>
		/// Shows LicenseKeyForm modally; on anything but OK it returns null and leaves licenseFile
		/// unchanged, otherwise it sets licenseFile to the chosen file and returns the key text.
		/// </summary>
		private string GetLIcenseText(ref string licenseFile, string title = "Select file")
		{
			var keyForm = new LicenseKeyForm(title);
			DialogResult result = keyForm.ShowDialog(this);
			if (result != DialogResult.OK) return null;
			licenseFile = keyForm.LicenseFile;
			return keyForm.License;
		}

		private void DisplayMessage(string message, string caption)
		{
			MessageBox.Show(this, message, caption);
		}

		/// <summary>
		/// Sets the DLL directory.
		/// </summary>
		/// <param name="lpPathName">Name of the lp path.</param>
		/// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		static extern bool SetDllDirectory(string lpPathName);

		/// <summary>
		/// Adds the environment paths.
		/// </summary>
		/// <param name="newPath">The new path.</param>
		private static void AddEnvironmentPaths(string newPath)
		{
			// SetDllDirectory replaces any directory set earlier, not adding to it, so the last
			// call decides where native DLLs are found.
			SetDllDirectory(newPath);
		}

		#endregion

		#region Designer
		/// <summary>
		/// Disposes the designer container, which owns toolTip1, before the base form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. Enter triggers Generate and Esc closes; because Apply and Move also
		/// carry DialogResult.Cancel, a form shown with ShowDialog closes after those handlers run.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			groupBox1 = new GroupBox();
			buttonGenerateID = new System.Windows.Forms.Button();
			linkLabelSales = new System.Windows.Forms.LinkLabel();
			linkLabelInfo = new System.Windows.Forms.LinkLabel();
			groupBox2 = new GroupBox();
			linkLabelSite = new System.Windows.Forms.LinkLabel();
			linkLabelVideo = new System.Windows.Forms.LinkLabel();
			linkLabelHomePage = new System.Windows.Forms.LinkLabel();
			buttonApplyLicense = new System.Windows.Forms.Button();
			buttonClose = new System.Windows.Forms.Button();
			buttonMoveLicense = new System.Windows.Forms.Button();
			toolTip1 = new System.Windows.Forms.ToolTip(components);
			groupBox1.SuspendLayout();
			groupBox2.SuspendLayout();
			SuspendLayout();
			//
			// groupBox1
			//
			groupBox1.Controls.Add(buttonGenerateID);
			groupBox1.Controls.Add(linkLabelSales);
			groupBox1.Controls.Add(linkLabelInfo);
			groupBox1.Dock = DockStyle.Top;
			groupBox1.Location = new System.Drawing.Point(4, 4);
			groupBox1.Name = "groupBox1";
			groupBox1.Padding = new Padding(4);
			groupBox1.Size = new System.Drawing.Size(309, 122);
			groupBox1.TabIndex = 1;
			groupBox1.TabStop = false;
			groupBox1.Text = "Generate identification file:";
			//
			// buttonGenerateID
			//
			buttonGenerateID.AutoSize = true;
			buttonGenerateID.Dock = DockStyle.Bottom;
			buttonGenerateID.Location = new System.Drawing.Point(4, 61);
			buttonGenerateID.Name = "buttonGenerateID";
			buttonGenerateID.Size = new System.Drawing.Size(301, 37);
			buttonGenerateID.TabIndex = 2;
			buttonGenerateID.Text = "Generate Identification File";
			buttonGenerateID.UseVisualStyleBackColor = false;
			buttonGenerateID.FlatStyle = FlatStyle.System;
			buttonGenerateID.Click += buttonGenerateID_Click;
			//
			// linkLabelSales
			//
			linkLabelSales.Dock = DockStyle.Bottom;
			linkLabelSales.Location = new System.Drawing.Point(4, 98);
			linkLabelSales.Name = "linkLabelSales";
			linkLabelSales.Size = new System.Drawing.Size(301, 20);
			linkLabelSales.TabIndex = 1;
			linkLabelSales.TabStop = true;
			linkLabelSales.Text = "linkLabel1";
			linkLabelSales.LinkColor = System.Drawing.Color.DeepSkyBlue;
			linkLabelSales.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// linkLabelInfo
			//
			linkLabelInfo.Dock = DockStyle.Top;
			linkLabelInfo.LinkBehavior = LinkBehavior.HoverUnderline;
			linkLabelInfo.Location = new System.Drawing.Point(4, 17);
			linkLabelInfo.Name = "linkLabelInfo";
			linkLabelInfo.Size = new System.Drawing.Size(301, 40);
			linkLabelInfo.TabIndex = 0;
			linkLabelInfo.TabStop = true;
			linkLabelInfo.LinkColor = System.Drawing.Color.DeepSkyBlue;
			linkLabelInfo.Text = "After payment send the identification file using the dashboard";
			linkLabelInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// groupBox2
			//
			groupBox2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			groupBox2.Controls.Add(linkLabelSite);
			groupBox2.Controls.Add(linkLabelVideo);
			groupBox2.Controls.Add(linkLabelHomePage);
			groupBox2.Location = new System.Drawing.Point(4, 132);
			groupBox2.Name = "groupBox2";
			groupBox2.Padding = new Padding(4);
			groupBox2.Size = new System.Drawing.Size(309, 82);
			groupBox2.TabIndex = 2;
			groupBox2.TabStop = false;
			groupBox2.Text = "Additional info:";
			//
			// linkLabelSite
			//
			linkLabelSite.Dock = DockStyle.Top;
			linkLabelSite.LinkBehavior = LinkBehavior.HoverUnderline;
			linkLabelSite.Location = new System.Drawing.Point(4, 57);
			linkLabelSite.Name = "linkLabelSite";
			linkLabelSite.Size = new System.Drawing.Size(301, 20);
			linkLabelSite.TabIndex = 3;
			linkLabelSite.LinkColor = System.Drawing.Color.DeepSkyBlue;
			linkLabelSite.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// linkLabelVideo
			//
			linkLabelVideo.Dock = DockStyle.Top;
			linkLabelVideo.LinkBehavior = LinkBehavior.HoverUnderline;
			linkLabelVideo.Location = new System.Drawing.Point(4, 37);
			linkLabelVideo.Name = "linkLabelVideo";
			linkLabelVideo.Size = new System.Drawing.Size(301, 20);
			linkLabelVideo.TabIndex = 4;
			linkLabelVideo.TabStop = true;
			linkLabelVideo.LinkColor = System.Drawing.Color.DeepSkyBlue;
			linkLabelVideo.Text = "Video tutorials";
			linkLabelVideo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// linkLabelHomePage
			//
			linkLabelHomePage.Dock = DockStyle.Top;
			linkLabelHomePage.LinkBehavior = LinkBehavior.HoverUnderline;
			linkLabelHomePage.Location = new System.Drawing.Point(4, 17);
			linkLabelHomePage.Name = "linkLabelHomePage";
			linkLabelHomePage.Size = new System.Drawing.Size(301, 20);
			linkLabelHomePage.TabIndex = 1;
			linkLabelHomePage.TabStop = true;
			linkLabelHomePage.Text = "Home page";
			linkLabelHomePage.LinkColor = System.Drawing.Color.DeepSkyBlue;
			linkLabelHomePage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// buttonApplyLicense
			//
			buttonApplyLicense.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			buttonApplyLicense.AutoSize = true;
			buttonApplyLicense.DialogResult = DialogResult.Cancel;
			buttonApplyLicense.Location = new System.Drawing.Point(4, 224);
			buttonApplyLicense.Name = "buttonApplyLicense";
			buttonApplyLicense.Size = new System.Drawing.Size(142, 34);
			buttonApplyLicense.TabIndex = 3;
			buttonApplyLicense.Text = "Apply License";
			buttonApplyLicense.UseVisualStyleBackColor = false;
			buttonApplyLicense.FlatStyle = FlatStyle.System;
			buttonApplyLicense.Click += buttonApplyLicense_Click;
			//
			// buttonClose
			//
			buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			buttonClose.AutoSize = true;
			buttonClose.DialogResult = DialogResult.Cancel;
			buttonClose.Location = new System.Drawing.Point(167, 258);
			buttonClose.Name = "buttonClose";
			buttonClose.Size = new System.Drawing.Size(142, 34);
			buttonClose.TabIndex = 4;
			buttonClose.Text = "Close";
			buttonClose.UseVisualStyleBackColor = false;
			buttonClose.FlatStyle = FlatStyle.System;
			buttonClose.Click += buttonClose_Click;
			//
			// buttonMoveLicense
			//
			buttonMoveLicense.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			buttonMoveLicense.AutoSize = true;
			buttonMoveLicense.DialogResult = DialogResult.Cancel;
			buttonMoveLicense.Location = new System.Drawing.Point(167, 224);
			buttonMoveLicense.Name = "buttonMoveLicense";
			buttonMoveLicense.Size = new System.Drawing.Size(142, 34);
			buttonMoveLicense.TabIndex = 5;
			buttonMoveLicense.Text = "Move License";
			toolTip1.SetToolTip(buttonMoveLicense, "Move License to this computer");
			buttonMoveLicense.UseVisualStyleBackColor = false;
			buttonMoveLicense.FlatStyle = FlatStyle.System;
			buttonMoveLicense.Click += buttonMoveLicense_Click;
			//
			// RegistrationForm
			//
			AcceptButton = buttonGenerateID;
			ShowInTaskbar = false;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = buttonClose;
			ClientSize = new System.Drawing.Size(317, 295);
			Controls.Add(buttonMoveLicense);
			Controls.Add(buttonClose);
			Controls.Add(buttonApplyLicense);
			Controls.Add(groupBox2);
			Controls.Add(groupBox1);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "RegistrationForm";
			Padding = new Padding(4);
			StartPosition = FormStartPosition.CenterScreen;
			Text = "RegistrtionForm";
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			groupBox2.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion

		/// <summary>
		/// Crypto Data.
		/// </summary>
		private static class CryptoData
		{
			/// <summary>
			/// Gets the md5 hash.
			/// </summary>
			/// <param name="input">The input.</param>
			/// <returns>System.String.</returns>
			public static string GetMD5Hash(string input)
			{
				// Null or empty input gives null; other text is hashed as ASCII bytes, so "100"
				// hashes three bytes.
				if (string.IsNullOrEmpty(input)) return null;
				var bytes = Encoding.ASCII.GetBytes(input);
				return GetMD5Hash(bytes);
			}

			/// <summary>
			/// Gets the md5 hash.
			/// </summary>
			/// <param name="bytes">The bytes.</param>
			/// <returns>System.String.</returns>
			private static string GetMD5Hash(byte[] bytes)
			{
				if (bytes == null) return null;
				StringBuilder strBuilder = new StringBuilder();
				using (MD5 md5Hash = new MD5CryptoServiceProvider())
				{
					var data = md5Hash.ComputeHash(bytes);
					foreach (var item in data)
					{
						// Each byte becomes two lowercase hex digits, giving a 32-character string
						// that IsFirstLicenseKey matches against lowercase text.
						strBuilder.Append(item.ToString("x2"));
					}
				}

				return strBuilder.ToString();
			}
		}
	}
}
