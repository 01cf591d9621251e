/*
 * Checks whether a newer Fusion build is available by comparing the file version of
 * PrinotixFusion.dlo with the version that UpdateCheck reports, and offers to open the product
 * page if one is found. GetUpdateInfo reads Update.ini and the installed version, then starts a
 * BackgroundWorker. Its DoWork handler runs the network query, and its completion handler compares
 * the versions and shows the dialogs. These three stages pass data only through the static fields,
 * so the completion handler depends on the values GetUpdateInfo stored just before starting the
 * worker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Prinotix.Fusion.Settings;
using Prinotix.Sweep;
using Prinotix.Sweep.Settings;
using Microsoft.Win32;
using BackgroundWorker = System.ComponentModel.BackgroundWorker;

namespace Prinotix.Fusion
{
    public static class CheckUpdate
    {
        private static readonly Product.Plugin Plugin = Product.Plugin.Fusion;
        private static UpdateCheck.UpdateInfo UpdateInfo;
        private static XmlUpdate.UpdateVersion NewVersion;
        private static string fusionVersion;
        /// <summary>
        /// Set on the first call and never reset in this class, so later automatic calls return at
        /// once for the life of the process, while manual calls still run.
        /// </summary>
        private static volatile bool _isCheckUpdate = false;
        /// <summary>
        /// Remembers whether the latest check was manual, so the completion handler knows to say
        /// that the installed version is already the newest.
        /// </summary>
        private static bool _manualCheckUpdate;

        public static void GetUpdateInfo(int maxVersion = 14000, bool manualCheckUpdate = false)
        {
            if (_isCheckUpdate && !manualCheckUpdate) return;
            _isCheckUpdate = true;
            _manualCheckUpdate = manualCheckUpdate;
            string prinotixDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prinotix");
            string updateKeyPath = Path.Combine(prinotixDir, $"{Plugin.ToString()}.key");
            // Update.ini and PrinotixFusion.dlo are looked up in the parent of this assembly's
            // folder.
            string curDir = AssemblyDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string outDir = Path.GetDirectoryName(curDir);

            string updateIniPath = Path.Combine(outDir, "Update.ini");
            // The check runs if it is manual, if Update.ini is missing, or if its [Update] Update
            // key is true (true when the key is absent). For example, an automatic call with
            // Update=false returns here, and the busy flag above stays set.
            bool updateCheck = manualCheckUpdate || !File.Exists(updateIniPath) || IniSettings.GetIniSettingType<bool>(updateIniPath, "Update", "Update", true);
            if (!updateCheck) return;

            string fusionPath = Path.Combine(outDir, "PrinotixFusion.dlo");
            // GetVersionInfo throws FileNotFoundException if the .dlo file is absent.
            FileVersionInfo fusionInfo = FileVersionInfo.GetVersionInfo(fusionPath);

            fusionVersion = fusionInfo.FileVersion;

            // An empty path is passed on when no key file exists.
            if (!File.Exists(updateKeyPath)) updateKeyPath = string.Empty;
            var skipVersions = new List<int>();
            UpdateInfo = new UpdateCheck.UpdateInfo((IntPtr)Plugin, maxVersion, fusionVersion, skipVersions, updateKeyPath, true, false, false);
            BackgroundWorker getInfoThread = new BackgroundWorker();
            getInfoThread.DoWork += GetInfoThread_DoWork;
            getInfoThread.RunWorkerCompleted += GetInfoThread_RunWorkerCompleted;
            // When started from a UI thread, RunWorkerCompleted is raised back on that thread,
            // which is where the message boxes are shown.
            getInfoThread.RunWorkerAsync();
        }

        /// <summary>
        /// Parses up to four dot-separated integer parts. Missing or non-numeric parts become 0 and
        /// any parts beyond four are ignored, so "1.2.x" reads as 1.2.0.0.
        /// </summary>
        readonly struct FileInfo
        {
            private readonly int FileMajorPart;
            private readonly int FileMinorPart;
            private readonly int FileBuildPart;
            private readonly int FilePrivatePart;

            public FileInfo(string version)
            {
                string[] parts = version.Split('.');
                FileMajorPart = 0;
                FileMinorPart = 0;
                FileBuildPart = 0;
                FilePrivatePart = 0;

                int index = 0;
                if (parts.Length > index)
                {
                    int.TryParse(parts[index], out FileMajorPart);
                }

                index++;

                if (parts.Length > index)
                {
                    int.TryParse(parts[index], out FileMinorPart);
                }

                index++;

                if (parts.Length > index)
                {
                    int.TryParse(parts[index], out FileBuildPart);
                }

                index++;

                if (parts.Length > index)
                {
                    int.TryParse(parts[index], out FilePrivatePart);
                }
            }

            public static int Compare(FileInfo info1, FileInfo info2)
            {
                if (info1.FileMajorPart > info2.FileMajorPart)
                {
                    return 1;
                }

                if (info1.FileMajorPart < info2.FileMajorPart)
                {
                    return -1;
                }

                if (info1.FileMinorPart > info2.FileMinorPart)
                {
                    return 1;
                }

                if (info1.FileMinorPart < info2.FileMinorPart)
                {
                    return -1;
                }

                if (info1.FileBuildPart > info2.FileBuildPart)
                {
                    return 1;
                }

                if (info1.FileBuildPart < info2.FileBuildPart)
                {
                    return -1;
                }

                if (info1.FilePrivatePart > info2.FilePrivatePart)
                {
                    return 1;
                }

                if (info1.FilePrivatePart < info2.FilePrivatePart)
                {
                    return -1;
                }

                return 0;
            }

            public override string ToString()
            {
                return $"{FileMajorPart}.{FileMinorPart}.{FileBuildPart}.{FilePrivatePart}";
            }
        }

        /// <summary>
        /// Runs on the worker thread. An exception thrown here reaches the completion handler as
        /// e.Error.
        /// </summary>
        private static void GetInfoThread_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            UpdateCheck updateCheck = new UpdateCheck(UpdateInfo);
            NewVersion = updateCheck.GetUpdateVersion();
        }

        private static void GetInfoThread_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A failed query or a null result shows nothing, even for a manual check.
            if (e.Error == null && NewVersion != null)
            {
                string siteVersion = NewVersion.VersionString;
                if (IsNewest(fusionVersion, siteVersion))
                {
                    MessageBoxEx msg = new MessageBoxEx(MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    msg.CheckBoxText = "Check for Updates";
                    msg.Checked = true;

                    msg.Caption = $"Fusion new version";
                    msg.Message =
                        $"The new version of Fusion is available\nCurrent version: {fusionVersion}\nNew version: {siteVersion}\nUpdate to new version?\n(You should be logged in to download the full version!)";
                    DialogResult dlgRes = msg.ShowDialog((IWin32Window)null);
                    // Unticking the checkbox writes Update=false whichever button was pressed, so
                    // later automatic checks stop at the Update.ini test in GetUpdateInfo.
                    if (!msg.Checked)
                    {
                        string curDir = AssemblyDirectory.TrimEnd(Path.DirectorySeparatorChar);
                        string outDir = Path.GetDirectoryName(curDir);

                        string updateIniPath = Path.Combine(outDir, "Update.ini");
                        IniSettings.SetIniSetting(updateIniPath, "Update", "Update", false);
                    }

                    if (dlgRes == DialogResult.Yes)
                    {
                        string productPage = WebInfo.GetProductPage((int)Plugin);
                        Process.Start(productPage);
                    }
                }

                else if (_manualCheckUpdate)
                {
                    MessageBox.Show($"You already have the latest version ({fusionVersion}) installed", @"Check for Updates");
                }
            }

        }

        /// <summary>
        /// Returns true only when the site version is strictly greater. An equal or older site
        /// version gives false.
        /// </summary>
        private static bool IsNewest(string userVersion, string siteVersion)
        {
            FileInfo userFileInfo = new FileInfo(userVersion);
            FileInfo siteFileInfo = new FileInfo(siteVersion);
            if (FileInfo.Compare(userFileInfo, siteFileInfo) >= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// CodeBase is a file URI. UriBuilder.Path plus unescaping turns escapes such as %20 back
        /// into characters before the folder is taken.
        /// </summary>
        private static string AssemblyDirectory
        {
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }
    }
}
