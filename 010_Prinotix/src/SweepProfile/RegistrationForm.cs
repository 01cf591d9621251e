/*
 * Implements a Windows Forms dialog for registering a plugin: it gathers machine details, sends
 * them off as an encrypted identification file, and applies or moves license keys. Generate ID and
 * Move License both follow the same path. GetRegistrationInfo collects data, GetRegistrationString
 * serializes it to XML and encrypts it, and WriteRegistrationInfo saves it as a temp ".id" file.
 * Applying a key goes through ApplyLicense, which may first trade a first-stage key for a real one
 * via GetRealLicense, then writes a ".key" file and passes its path to License. ApplyLicenseResult
 * turns the returned code into messages and raises the static CloseManagers and CheckUpdates
 * events.
 */
using System;
using System.Collections.Specialized;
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
using System.Windows.Forms;
using System.Xml.Serialization;
using Prinotix.Manager.SweepProfile.Registration;
using Prinotix.Sweep.Localization.Properties;
using Prinotix.Sweep.Settings;
using Prinotix.SweepProfile.Registration;
using Prinotix.Fusion.Registration;

namespace Prinotix.SweepProfile
{
    public sealed class RegistrationForm : Form
    {
        /// <summary>
        /// Root folder whose "Controls" subfolder ApplyLicense adds to the process PATH; only the
        /// public constructor sets it.
        /// </summary>
        private readonly string _rootPath;
        private readonly Product.Plugin _plugin;
        private readonly string    _version;

        private IContainer components;
        private GroupBox groupBox1;
        private LinkLabel linkLabelSales;
        private LinkLabel linkLabelInfo;
        private Button buttonGenerateID;
        private GroupBox groupBox2;
        private LinkLabel linkLabelSite;
        private LinkLabel linkLabelHomePage;
        private Button buttonApplyLicense;
        private Button buttonClose;
        private LinkLabel linkLabelVideo;
        private Button buttonMoveLicense;
        private ToolTip toolTip1;

        /// <summary>
        /// Public entry point: casts the raw plugin number to Product.Plugin, runs the private
        /// constructor for the UI setup, then stores the root path.
        /// </summary>
        public RegistrationForm(int plugin, string version, string rootPath)
            : this((Product.Plugin)plugin, version)
        {
            _rootPath = rootPath;
        }

        /// <summary>
        /// Static, so one subscription receives the event from every instance of the form;
        /// ApplyLicenseResult raises it when a demo, lease, full or measurement license was
        /// applied.
        /// </summary>
        public static event EventHandler CloseManagers;

        /// <summary>
        /// Raised only after a full or measurement license, and only when the user answers Yes to
        /// the download prompt.
        /// </summary>
        public static event EventHandler CheckUpdates;

        /// <summary>
        /// Encoding without a byte order mark, so the ".id" and ".key" files start directly with
        /// their content.
        /// </summary>
        private readonly UTF8Encoding _utf8WithoutBom = new UTF8Encoding(false);

        /// <summary>
        /// InitializeComponent must run first, because every line after it configures controls it
        /// creates. The title built here replaces the designer's placeholder text.
        /// </summary>
        private RegistrationForm(Product.Plugin plugin, string version)
        {
            InitializeComponent();

            _plugin = plugin;
            _version = version;
            Text = Product.GetName(_plugin) + Resources.Registration_Registration + REGISTRATION_VERSION;
            Icon = Properties.Resources.prinotix_main;
            linkLabelSales.Text = @"sales@vendor.example";
            string mailTo = string.Format("mailto:{0}?subject={1}", @"sales@vendor.example", Product.GetName(_plugin));
            // Each link's LinkData carries the target; LinkLabel_LinkClicked opens whatever string
            // is stored there.
            linkLabelSales.Links.Add(new LinkLabel.Link(0, linkLabelSales.Text.Length, mailTo));
            linkLabelSales.LinkClicked += LinkLabel_LinkClicked;

            string hpLink = WebInfo.GetProductPage((int)_plugin);
            linkLabelHomePage.Links.Add(new LinkLabel.Link(0, linkLabelHomePage.Text.Length, hpLink));
            linkLabelHomePage.LinkClicked += LinkLabel_LinkClicked;

            // The label shows the site address without a trailing slash, while the link itself
            // keeps the full address.
            linkLabelSite.Text = WebInfo.Site.TrimEnd('/');
            linkLabelSite.Links.Add(new LinkLabel.Link(0, linkLabelSite.Text.Length, WebInfo.Site));
            linkLabelSite.LinkClicked += LinkLabel_LinkClicked;

            string video = WebInfo.GetVideo((int)_plugin);
            linkLabelVideo.Links.Add(new LinkLabel.Link(0, linkLabelVideo.Text.Length, video));
            linkLabelVideo.LinkClicked += LinkLabel_LinkClicked;

            string info = string.Format(Resources.Registration_Message_payment,
                                        @"sales@vendor.example");
            linkLabelInfo.Text = info;
            // Link ranges are found by searching the formatted, localized message, so they land
            // wherever those substrings appear in the resource text.
            var dashboardLink = new LinkLabel.Link(info.IndexOf("dashboard"), "dashboard".Length, WebInfo.LoginPage + "/#products");
            linkLabelInfo.Links.Add(dashboardLink);
            var mailToLink    = new LinkLabel.Link(info.IndexOf(@"sales@vendor.example"), @"sales@vendor.example".Length,
                                                @"mailto:sales@vendor.example");
            linkLabelInfo.Links.Add(mailToLink);
            linkLabelInfo.LinkClicked += LinkLabel_LinkClicked;

            // The video tutorials link is hidden only for the SweepProfile plugin.
            linkLabelVideo.Visible = _plugin != Product.Plugin.SweepProfile;
        }

        /// <summary>
        /// Shared handler for every link: it asks the shell to open the stored target. If that
        /// throws, it copies the target to the clipboard and shows the error, so the user can still
        /// paste it by hand.
        /// </summary>
        private void LinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(e.Link.LinkData.ToString());
            }
            catch (Exception ex)
            {
                Clipboard.SetText(e.Link.LinkData.ToString());
                MessageBox.Show(this, ex.Message, Resources.Registration_Open_the_link);
            }
        }

        /// <summary>
        /// Builds the machine description. CD-ROM, network and not-ready drives are filtered out
        /// before the array is sized, so each DrivesInfo slot lines up with one kept drive. Every
        /// network interface is included.
        /// </summary>
        private RegistrationInfo GetRegistrationInfo()
        {
            var nics   = NetworkInterface.GetAllNetworkInterfaces();
            var drives = DriveInfo.GetDrives().Where((drive) => drive.DriveType != DriveType.CDRom && drive.IsReady && drive.DriveType != DriveType.Network).ToArray();

            var regInfo = new RegistrationInfo
                            {
                                Plugin            = _plugin.ToString(),
                                Version           = _version,
                                NetworkInterfaces = new RegistrationInfo.NetworkInterfaceInfo[nics.Length],
                                DrivesInfo        = new RegistrationInfo.DriveInfo[drives.Length]
                            };

            for (int i = 0; i < drives.Length; i++)
            {
                if (drives[i].DriveType != DriveType.CDRom)
                    regInfo.DrivesInfo[i] = new RegistrationInfo.DriveInfo(drives[i], regInfo.AdditionalSystemInfo.WindowsDirectory);
            }

            for (int i = 0; i < nics.Length; i++)
            {
                regInfo.NetworkInterfaces[i] = new RegistrationInfo.NetworkInterfaceInfo(nics[i]);
            }

            return regInfo;
        }

        /// <summary>
        /// Serializing leaves the MemoryStream positioned at its end, so the stream is rewound
        /// before ReadToEnd. The seek happens before any read, so the reader has nothing buffered
        /// yet. The XML is encrypted with Crypto.Encrypt and prefixed with the version marker
        /// constant.
        /// </summary>
        private static string GetRegistrationString(RegistrationInfo regInfo)
        {
            var sr = new StreamReader(SerializeToStream(regInfo));
            sr.BaseStream.Seek(0, SeekOrigin.Begin);
            string regStr = sr.ReadToEnd();
            regStr = Regex.Replace(regStr, "0x1F", "");
            const string key = "<ENCRYPTION_KEY>";
            const string iv = "<ENCRYPTION_IV>";
            string encodedString = Crypto.Encrypt(regStr, key, iv);
            encodedString = START_STRING_VERSION_3_XML + encodedString;
            return encodedString;
        }

        /// <summary>
        /// Uses XmlSerializer for the runtime type of the argument and returns the stream still
        /// open and unrewound; the caller owns it and must seek before reading.
        /// </summary>
        private static MemoryStream SerializeToStream(object objectClass)
        {
            var stream = new MemoryStream();
            var serializer = new XmlSerializer(objectClass.GetType());
            serializer.Serialize(stream, objectClass);
            return stream;
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// After writing the temp ".id" file, it offers to open the dashboard page. Explorer is
        /// opened with the file selected whatever the answer, so the user can find the file to
        /// upload. An empty encrypted string shows an error instead.
        /// </summary>
        private void buttonGenerateID_Click(object sender, EventArgs e)
        {
            var regInfo = GetRegistrationInfo();
            if (regInfo == null) return;

            string title = Product.GetName(_plugin) + " registration";
            string encodedString = GetRegistrationString(regInfo);

            if (!string.IsNullOrEmpty(encodedString))
            {
                WriteRegistrationInfo(encodedString, out var tempFile);

                try
                {
                    string message = $"Please send the identification file \"{Path.GetFileName(tempFile)}\"\n using the dashboard\n\nDo you want to open the dashboard page?";
                    if (MessageBox.Show(this, message, Resources.Registration_Open_the_link, MessageBoxButtons.YesNo) == DialogResult.Yes)
                        Process.Start(WebInfo.LoginPage + "/#products");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, Resources.Registration_Open_the_link);
                }

                ExploreFile(tempFile);
            }
            else
            {
                string message = $@"Error occurred when generating the identification file. Please contact with developer by {"support@vendor.example"}";
                MessageBox.Show(this, message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The parent of the system directory is the Windows folder, which is where explorer.exe is
        /// looked up. "/select" makes Explorer highlight the given file.
        /// </summary>
        private void ExploreFile(string fileName)
        {
            try
            {
                string explorePath = Path.Combine(Path.GetDirectoryName(Environment.SystemDirectory), "explorer.exe");
                string args        = $"/e, /select, \"{fileName}\"";

                Process.Start(new ProcessStartInfo {FileName = explorePath, Arguments = args, UseShellExecute = false});
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Resources.SweepProfile_Error);
            }
        }

        /// <summary>
        /// The file name is built from the machine name, the unpadded day, month and year, and the
        /// plugin. For example, day 5 of month 3 gives "-5-3-". Calls on the same day for the same
        /// plugin overwrite the same temp file, because append is false.
        /// </summary>
        private void WriteRegistrationInfo(string regString, out string fileName)
        {
            var dt = DateTime.Now;

            fileName = $"{Environment.MachineName}-{dt.Day}-{dt.Month}-{dt.Year}_{_plugin}.id";

            fileName = Path.Combine(Path.GetTempPath(), fileName);
            using (var saveReg = new StreamWriter(fileName, false, _utf8WithoutBom))
            {
                saveReg.Write(regString);
            }
        }

        /// <summary>
        /// ApplyLicense returns false when the user cancels or a step fails and has already
        /// reported it, so only a real result code reaches ApplyLicenseResult.
        /// </summary>
        private void buttonApplyLicense_Click(object sender, EventArgs e)
        {
            if (!ApplyLicense(out int licenseResult))
                return;

            ApplyLicenseResult(licenseResult);
        }

        /// <summary>
        /// The base message comes from native memory through License.GetErrorMessage and is read as
        /// a UTF-16 string. Full and measurement results skip the first box and go straight to the
        /// Yes/No download prompt. Demo and lease results get a thank-you line. Each of these four
        /// sets quit, which raises CloseManagers. Expired and wrong-key results only change the
        /// icon. Unknown codes replace the message with a generic text that includes the code.
        /// </summary>
        private void ApplyLicenseResult(int licenseResult)
        {
            string title = Product.GetName(_plugin) + " registration";
            string message = Marshal.PtrToStringUni(License.GetErrorMessage(_plugin, licenseResult));
            var messageBoxIcon = MessageBoxIcon.None;

            bool quit = false, getFull = false;
            switch (licenseResult)
            {
                case RESULT_DEMO:
                case RESULT_LEASE:
                {
                    quit = true;
                    message += "\nThanks for using the " + Product.GetName(_plugin) + "!";
                    break;
                }
                case RESULT_FULL:
                case RESULT_MEASUREMENT:
                {
                    quit = true;
                    getFull = true;
                    break;
                }
                case RESULT_DEMO_EXPIRED:
                {
                    quit = false;
                    messageBoxIcon = MessageBoxIcon.Error;
                    break;
                }
                case RESULT_WRONG_KEY:
                {
                    quit = false;
                    messageBoxIcon = MessageBoxIcon.Warning;
                    break;
                }
                case RESULT_UPDATE: break;
                default:
                {
                    message = "The error occured at applying the license key.\n" +
                              "Please contact with developer by e-mail:support@vendor.example" +
                              "\nError code: " + licenseResult;
                    messageBoxIcon = MessageBoxIcon.Error;
                    break;
                }
            }


            if(!getFull) MessageBox.Show(this, message, title, MessageBoxButtons.OK, messageBoxIcon);


            if (quit)
            {
                CloseManagers?.Invoke(this, EventArgs.Empty);
                title = Resources.Registration_Download_Full_version;
                if (getFull && MessageBox.Show(this, message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    CheckUpdates?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Decides whether a key is a first-stage key. It takes the 9 characters at indices 1 to 9
        /// (SIGNATURE_LENGTH minus one) and checks them against the lowercase MD5 hex of each
        /// number from 100 to 998. Keys that are blank or shorter than 15 characters return false
        /// before any hashing.
        /// </summary>
        private static bool IsFirstLicenseKey(string license)
        {
            if (string.IsNullOrWhiteSpace(license) || license.Length < 15) return false;

            string signature = license.Substring(1, SIGNATURE_LENGTH - 1);

            for (int i = 100; i < 999; i++)
            {
                if (CryptoData.GetMD5Hash(i.ToString()).StartsWith(signature)) return true;
            }

            return false;
        }

        /// <summary>
        /// Trades a first-stage key for the real one. It uploads a fresh ".id" file with the key in
        /// the "temp_license" field. A reply starting with LICENSE_RETURN carries the license up to
        /// LICENSE_END; for example, "-1ABC-DEF|||" yields "ABC-DEF". Other replies longer than 20
        /// characters are shown as a message. Exceptions are written to the console and rethrown.
        /// </summary>
        private bool GetRealLicense(ref string license)
        {
            try
            {
                var regInfo = GetRegistrationInfo();
                if (regInfo == null) return false;

                string encodedString = GetRegistrationString(regInfo);

                if (!string.IsNullOrEmpty(encodedString))
                {
                    // These ServicePointManager settings are process-wide, so they also affect
                    // every later HTTP request the process makes.
                    ServicePointManager.MaxServicePointIdleTime = 50000;
                    ServicePointManager.Expect100Continue       = true;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    string title = Product.GetName(_plugin) + " registration";

                    WriteRegistrationInfo(encodedString, out string tempFile);

                    var keyValues = new NameValueCollection()
                    {
                                    {"product", ((int)_plugin).ToString()},
                                    {"name", Product.GetName(_plugin)},
                                    {"version", _version},
                                    {"license_version", REGISTRATION_VERSION},
                                    {"temp_license", license},
                                    {"return_license", "1"}
                                };

                    byte[] result = Upload.UploadFiles(WebInfo.Registration, keyValues, tempFile);
                    if (result == null || result.Length == 0)
                    {
                        DisplayMessage("Please try again or login and send the request from the dashboard.", title);

                        return false;
                    }

                    if (Encoding.UTF8.GetString(result, 0, LICENSE_RETURN.Length) == LICENSE_RETURN)
                    {
                        license = Encoding.UTF8.GetString(result, LICENSE_RETURN.Length, result.Length - LICENSE_RETURN.Length);
                        int endOfLicense = license.IndexOf(LICENSE_END);
                        license = license.Remove(endOfLicense).Trim();
                        return true;
                    }

                    string text = Encoding.UTF8.GetString(result);
                    if (text.Length > 20)
                    {
                        DisplayMessage(text, title);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            return false;
        }

        /// <summary>
        /// If the caller passes no license text, the user is prompted. A true result only means
        /// License.ApplyLicense ran and produced a code in licenseResult. On any false return, the
        /// code stays RESULT_ERROR.
        /// </summary>
        private bool ApplyLicense(out int licenseResult, string license = null)
        {
            // Extends the process PATH with the Controls folder before License is called.
            AddEnvironmentPaths(Path.Combine(_rootPath, "Controls"));

            licenseResult = RESULT_ERROR;
            string licenseFile = string.Empty;

            license = license ?? GetLIcenseText(ref licenseFile, "Select file");

            if (string.IsNullOrWhiteSpace(license))
                return false;

            // A first-stage key is replaced in place by the real key from the server; if that
            // exchange fails, nothing is written.
            if (IsFirstLicenseKey(license) && !GetRealLicense(ref license))
                return false;

            // GetLicenseDir also deletes any older key file for this plugin under Program Files
            // before returning the per-user folder.
            string licenseDir = GetLicenseDir();
            string title      = Product.GetName(_plugin) + " registration";
            string message    = "Key-file not applied!\n{0}" + "\nPlease run the 3ds Max with Administrative Privileges\nfor applying the license-key!";
            try
            {
                if (!Directory.Exists(licenseDir))
                {
                    Directory.CreateDirectory(licenseDir);
                }
            }
            catch (Exception dirEx)
            {
                message = string.Format(message, dirEx.Message);
                MessageBox.Show(this, message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The key is always saved as "<plugin>.key" in the license folder, overwriting earlier
            // content, and License receives that path rather than the text.
            string tempLicenseFile = Path.Combine(licenseDir, _plugin + ".key");
            try
            {
                using (var saveLicense = new StreamWriter(tempLicenseFile, false, _utf8WithoutBom))
                {
                    saveLicense.Write(license);
                }
            }
            catch (Exception ex)
            {
                message = string.Format(message, ex.Message);

                MessageBox.Show(this, message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

            licenseResult = License.ApplyLicense(_plugin, tempLicenseFile);
            return true;
        }

        /// <summary>
        /// Moves a license to this machine. The selected license and a fresh ".id" file are
        /// uploaded together with the license text in "old_license". A LICENSE_RETURN reply carries
        /// a new license, which is applied with the prompt skipped. Any other reply is shown as a
        /// message.
        /// </summary>
        private void buttonMoveLicense_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            Cursor.Show();

            string licenseFile = string.Empty;
            string license     = GetLIcenseText(ref licenseFile, Resources.Registration_Select_license_for_Deactivation);
            if (string.IsNullOrWhiteSpace(license))
                return;

            string tempFile = string.Empty;
            string title    = Product.GetName(_plugin) + " registration";
            try
            {
                var regInfo = GetRegistrationInfo();
                if (regInfo == null) return;

                string encodedString = GetRegistrationString(regInfo);

                if (!string.IsNullOrEmpty(encodedString))
                {
                    WriteRegistrationInfo(encodedString, out tempFile);
                    // If the user picked an existing key file, that file is uploaded as is.
                    // Otherwise the pasted text is written to a randomly named temp ".key" file.
                    string licenseFile2 = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".key");

                    if (File.Exists(licenseFile))
                    {
                        licenseFile2 = licenseFile;
                    }
                    else
                    {
                        using (var saveLicense = new StreamWriter(licenseFile2, false, _utf8WithoutBom))
                        {
                            saveLicense.Write(license);
                        }
                    }

                    var keyValues = new NameValueCollection()
                                    {
                                        {"product", ((int)_plugin).ToString()},
                                        {"name", Product.GetName(_plugin)},
                                        {"version", _version},
                                        {"old_license", license},
                                        {"license_version", REGISTRATION_VERSION},
                                        {"return_license", "1"}
                                    };

                    byte[] result = Upload.UploadFiles(WebInfo.Registration, keyValues, licenseFile2, tempFile);

                    // Only the temp copy is deleted; a key file the user selected is never removed
                    // here.
                    if (File.Exists(licenseFile2) && licenseFile2 != licenseFile)
                    {
                        File.Delete(licenseFile2);
                    }

                    if (result == null || result.Length == 0)
                    {
                        DisplayMessage("Please try again or login and send the request from the dashboard.", title);
                        return;
                    }

                    if (Encoding.UTF8.GetString(result, 0, LICENSE_RETURN.Length) == LICENSE_RETURN)
                    {
                        license = Encoding.UTF8.GetString(result, LICENSE_RETURN.Length, result.Length - LICENSE_RETURN.Length);
                        int endOfLicense = license.IndexOf(LICENSE_END);
                        license = license.Remove(endOfLicense).Trim();

                        // Passing the license text makes ApplyLicense skip the selection dialog,
                        // and a first-stage key check still applies.
                        if (!ApplyLicense(out int licenseResult, license))
                            return;

                        ApplyLicenseResult(licenseResult);
                    }
                    else
                    {
                        string text = Encoding.UTF8.GetString(result);
                        DisplayMessage(text, title);
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayMessage(ex.Message, title);
            }

            // The ".id" temp file is removed only when the method reaches this point; early
            // returns above leave it in the temp folder.
            if (!string.IsNullOrWhiteSpace(tempFile) && File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Tries to delete this plugin's old key file under Program Files and ignores any failure,
        /// such as missing rights. It returns the per-user local application data subfolder, which
        /// ApplyLicense creates when needed.
        /// </summary>
        private string GetLicenseDir()
        {
            var folderSpecial = Environment.SpecialFolder.ProgramFiles;

            try { 
                string licenseFile = Path.Combine(Path.Combine(Environment.GetFolderPath(folderSpecial), "Prinotix"), _plugin + ".key");

                if (File.Exists(licenseFile)) File.Delete(licenseFile);
            }
            catch { }

            folderSpecial = Environment.SpecialFolder.LocalApplicationData;

            return Path.Combine(Environment.GetFolderPath(folderSpecial), "Prinotix");
        }

        /// <summary>
        /// Shows the modal key dialog. A result other than OK returns null, which callers treat as
        /// a cancel. licenseFile receives the path chosen in the dialog.
        /// </summary>
        private string GetLIcenseText(ref string licenseFile, string title = "Select file")
        {
            var licenseForm = new Prinotix.Manager.SweepProfile.Registration.LicenseKeyForm(title);

            if (licenseForm.ShowDialog(this) != DialogResult.OK) return null;

            licenseFile = licenseForm.LicenseFile;

            return licenseForm.License;
        }

        private void DisplayMessage(string message, string caption)
        {
            MessageBox.Show(this, message, caption);
        }

        /// <summary>
        /// Marker put in front of the encrypted registration text.
        /// </summary>
        private const string START_STRING_VERSION_3_XML = "GgI201502=";
        /// <summary>
        /// Reply prefix that tells the caller a license follows; LICENSE_END marks where that
        /// license stops.
        /// </summary>
        private const string LICENSE_RETURN = "-1";
        private const string LICENSE_END = "|||";
        /// <summary>
        /// Sent as "license_version" to the server and shown in the form title.
        /// </summary>
        private const string REGISTRATION_VERSION = "3.1.0";
        private const string PATH_ENVIRONMENT_VARIABLE = "PATH";

        /// <summary>
        /// Only SIGNATURE_LENGTH - 1 characters are compared, because the signature starts at index
        /// 1.
        /// </summary>
        private const int SIGNATURE_LENGTH = 10;

        /// <summary>
        /// License result codes handled by ApplyLicenseResult; RESULT_ERROR is also the default
        /// before License.ApplyLicense runs.
        /// </summary>
        private const int RESULT_ERROR = -1;
        private const int RESULT_DEMO = 1;
        private const int RESULT_LEASE = 2;
        private const int RESULT_WRONG_KEY = 3;
        private const int RESULT_UPDATE = 7;
        private const int RESULT_FULL = 8;
        private const int RESULT_MEASUREMENT = 9;
        private const int RESULT_DEMO_EXPIRED = 10;

        /// <summary>
        /// Appends the folder to the process PATH unless it already appears there, matched as a
        /// case-insensitive substring. The change affects only this process and is not saved.
        /// </summary>
        private static void AddEnvironmentPaths(string newPath)
        {
            string path = Environment.GetEnvironmentVariable(PATH_ENVIRONMENT_VARIABLE) ?? string.Empty;

            if (path.IndexOf(newPath, StringComparison.OrdinalIgnoreCase) >= 0) return;

            path += Path.PathSeparator + newPath;
            Environment.SetEnvironmentVariable(PATH_ENVIRONMENT_VARIABLE, path);
        }

        /// <summary>
        /// Disposes the designer container, which owns the tooltip, along with the form's controls.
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
        /// Designer layout: the Generate and Move buttons and the links sit in two group boxes and
        /// a bottom row. Enter triggers Generate and Escape triggers Close. The Text set here is
        /// later replaced by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            groupBox1 = new GroupBox();
            buttonGenerateID = new Button();
            linkLabelSales = new LinkLabel();
            linkLabelInfo = new LinkLabel();
            groupBox2 = new GroupBox();
            linkLabelSite = new LinkLabel();
            linkLabelVideo = new LinkLabel();
            linkLabelHomePage = new LinkLabel();
            buttonApplyLicense = new Button();
            buttonClose = new Button();
            buttonMoveLicense = new Button();
            toolTip1 = new ToolTip(components);
            groupBox1.SuspendLayout();
            groupBox2.SuspendLayout();
            SuspendLayout();

            groupBox1.Controls.Add(buttonGenerateID);
            groupBox1.Controls.Add(linkLabelSales);
            groupBox1.Controls.Add(linkLabelInfo);
            groupBox1.Dock = DockStyle.Top;
            groupBox1.Location = new System.Drawing.Point(4, 4);
            groupBox1.Name = "groupBox1";
            groupBox1.Padding = new Padding(4);
            groupBox1.Size = new System.Drawing.Size(366, 187);
            groupBox1.TabIndex = 1;
            groupBox1.TabStop = false;
            groupBox1.Text = "Generate identification file:";

            buttonGenerateID.AutoSize = true;
            buttonGenerateID.Dock = DockStyle.Bottom;
            buttonGenerateID.Location = new System.Drawing.Point(4, 126);
            buttonGenerateID.Name = "buttonGenerateID";
            buttonGenerateID.Size = new System.Drawing.Size(358, 37);
            buttonGenerateID.TabIndex = 2;
            buttonGenerateID.Text = "Generate Identification File";
            buttonGenerateID.UseVisualStyleBackColor = false;
            buttonGenerateID.Click += buttonGenerateID_Click;

            linkLabelSales.Dock = DockStyle.Bottom;
            linkLabelSales.Location = new System.Drawing.Point(4, 163);
            linkLabelSales.Name = "linkLabelSales";
            linkLabelSales.Size = new System.Drawing.Size(358, 20);
            linkLabelSales.TabIndex = 1;
            linkLabelSales.TabStop = true;
            linkLabelSales.Text = "linkLabel1";
            linkLabelSales.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            linkLabelInfo.Dock = DockStyle.Top;
            linkLabelInfo.LinkBehavior = LinkBehavior.HoverUnderline;
            linkLabelInfo.Location = new System.Drawing.Point(4, 17);
            linkLabelInfo.Name = "linkLabelInfo";
            linkLabelInfo.Size = new System.Drawing.Size(358, 96);
            linkLabelInfo.TabIndex = 0;
            linkLabelInfo.TabStop = true;
            linkLabelInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            groupBox2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            groupBox2.Controls.Add(linkLabelSite);
            groupBox2.Controls.Add(linkLabelVideo);
            groupBox2.Controls.Add(linkLabelHomePage);
            groupBox2.Location = new System.Drawing.Point(4, 213);
            groupBox2.Name = "groupBox2";
            groupBox2.Padding = new Padding(4);
            groupBox2.Size = new System.Drawing.Size(366, 84);
            groupBox2.TabIndex = 2;
            groupBox2.TabStop = false;
            groupBox2.Text = "Additional info:";

            linkLabelSite.Dock = DockStyle.Top;
            linkLabelSite.LinkBehavior = LinkBehavior.HoverUnderline;
            linkLabelSite.Location = new System.Drawing.Point(4, 57);
            linkLabelSite.Name = "linkLabelSite";
            linkLabelSite.Size = new System.Drawing.Size(358, 20);
            linkLabelSite.TabIndex = 3;
            linkLabelSite.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            linkLabelVideo.Dock = DockStyle.Top;
            linkLabelVideo.LinkBehavior = LinkBehavior.HoverUnderline;
            linkLabelVideo.Location = new System.Drawing.Point(4, 37);
            linkLabelVideo.Name = "linkLabelVideo";
            linkLabelVideo.Size = new System.Drawing.Size(358, 20);
            linkLabelVideo.TabIndex = 4;
            linkLabelVideo.TabStop = true;
            linkLabelVideo.Text = "Video tutorials";
            linkLabelVideo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            linkLabelHomePage.Dock = DockStyle.Top;
            linkLabelHomePage.LinkBehavior = LinkBehavior.HoverUnderline;
            linkLabelHomePage.Location = new System.Drawing.Point(4, 17);
            linkLabelHomePage.Name = "linkLabelHomePage";
            linkLabelHomePage.Size = new System.Drawing.Size(358, 20);
            linkLabelHomePage.TabIndex = 1;
            linkLabelHomePage.TabStop = true;
            linkLabelHomePage.Text = "Home page";
            linkLabelHomePage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            buttonApplyLicense.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonApplyLicense.AutoSize = true;
            buttonApplyLicense.DialogResult = DialogResult.Cancel;
            buttonApplyLicense.Location = new System.Drawing.Point(4, 318);
            buttonApplyLicense.Name = "buttonApplyLicense";
            buttonApplyLicense.Size = new System.Drawing.Size(182, 34);
            buttonApplyLicense.TabIndex = 3;
            buttonApplyLicense.Text = "Apply License";
            buttonApplyLicense.UseVisualStyleBackColor = false;
            buttonApplyLicense.Click += buttonApplyLicense_Click;

            buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonClose.AutoSize = true;
            buttonClose.DialogResult = DialogResult.Cancel;
            buttonClose.Location = new System.Drawing.Point(188, 352);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new System.Drawing.Size(182, 34);
            buttonClose.TabIndex = 4;
            buttonClose.Text = "Close";
            buttonClose.UseVisualStyleBackColor = false;
            buttonClose.Click += buttonClose_Click;

            buttonMoveLicense.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonMoveLicense.AutoSize = true;
            buttonMoveLicense.DialogResult = DialogResult.Cancel;
            buttonMoveLicense.Location = new System.Drawing.Point(188, 318);
            buttonMoveLicense.Name = "buttonMoveLicense";
            buttonMoveLicense.Size = new System.Drawing.Size(182, 34);
            buttonMoveLicense.TabIndex = 5;
            buttonMoveLicense.Text = "Move License";
            toolTip1.SetToolTip(buttonMoveLicense, "Move License to this computer");
            buttonMoveLicense.UseVisualStyleBackColor = false;
            buttonMoveLicense.Click += buttonMoveLicense_Click;

            AcceptButton = buttonGenerateID;
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonClose;
            ClientSize = new System.Drawing.Size(374, 392);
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

        /// <summary>
        /// Hashing helper used only by IsFirstLicenseKey.
        /// </summary>
        private static class CryptoData
        {
            /// <summary>
            /// Hashes the ASCII bytes of the input; null or empty input returns null rather than a
            /// hash.
            /// </summary>
            public static string GetMD5Hash(string input)
            {
                if (string.IsNullOrEmpty(input))
                    return null;

                return GetMD5Hash(Encoding.ASCII.GetBytes(input));
            }

            /// <summary>
            /// Returns the 16-byte MD5 digest as 32 lowercase hex characters, two per byte.
            /// </summary>
            private static string GetMD5Hash(byte[] bytes)
            {
                if (bytes == null)
                    return null;

                var sb = new StringBuilder();

                using (var md5 = new MD5CryptoServiceProvider())
                {
                    byte[] hash = md5.ComputeHash(bytes);

                    foreach (byte h in hash)
                    {
                        sb.Append(h.ToString("x2"));
                    }
                }

                return sb.ToString();
            }
        }
    }
}
