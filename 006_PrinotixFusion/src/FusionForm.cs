/*
 * Runs a gallery window that lists .max files from user-chosen library folders or from a favorites
 * list, and passes the file the user picks back to the host through events. Each folder's settings
 * are read from a Fusion.xml file into a cached FusionData. FusionData gives the thumbnail,
 * material library, material name and maps paths for any listed file. Window bounds, thumbnail
 * size, folders, the selected folder, favorites and skipped update versions are kept in an ini
 * file. The ini file is read in the constructor and written on close and after file operations. A
 * background worker checks for a newer version once per process, then shows status-bar links.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Prinotix.Fusion;
using Prinotix.Fusion.Gallery.Properties;
using Prinotix.Sweep.IO;
using Prinotix.Sweep.IO.Shell;
using Prinotix.Fusion.MaxLayers;
using Prinotix.Sweep;
using Prinotix.Fusion.Settings;
using Prinotix.Sweep.Settings;
using Prinotix.Sweep.WinApi;
using Prinotix.Fusion.VisualStyles;
using Prinotix.Forms.Fusion;
using static Prinotix.Fusion.XmlUpdate;
using Button = Prinotix.Sweep.Button;
using CheckBox = System.Windows.Forms.CheckBox;
using Label = System.Windows.Forms.Label;
using Finder = Prinotix.Sweep.Finder;

#pragma warning disable 168,169,219

namespace Prinotix.Fusion {
    /// <summary>
    /// The main window. The constructor builds the controls and reads the ini settings. Loading
    /// starts the update check, and Shown fills the folder combo. After that the combo, the toolbar
    /// buttons and the context menu drive AddItems. In every list item, Name holds the full file
    /// path and Text holds the file name without its extension.
    /// </summary>
    public sealed class FusionForm : MetroForm {
        #region Constant Variables
        private const string MAX = "max";
        #endregion

        #region Private Variables
        /// <summary>
        /// Path of the ini settings file. Its directory is also the fallback location for a shared
        /// Fusion.xml when a library folder and its parent have none.
        /// </summary>
        private readonly string _iniFile;
        private readonly string _version;
        private bool _lockHeightWidth;
        /// <summary>
        /// Favorite file paths. This stays null until GetFavoriteItems loads it from the ini
        /// "Favorites" section or AddToFavorities creates it, so code that uses it directly must
        /// first make one of those calls.
        /// </summary>
        private List<string> _favorites;
        /// <summary>
        /// Paths recorded by the Cut menu item and used by Paste. Paste copies these files into the
        /// current folder, and the list is emptied after each paste attempt that gets past the
        /// early returns.
        /// </summary>
        private List<string> _copyFiles;
        /// <summary>
        /// Its string form is used as the window text, the list view's Text and Name, and the
        /// update key file name. Its integer value is passed into the update request.
        /// </summary>
        private readonly Product.Plugin Plugin = Product.Plugin.Fusion;
        private UpdateCheck.UpdateInfo UpdateInfo;
        /// <summary>
        /// Static, so one result is shared by every instance in the process. Once it is set, later
        /// workers skip the network check and reuse it.
        /// </summary>
        private static UpdateVersion NewVersion;

        #endregion

        #region Components
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel ToolStripStatusInfo;
        private ToolStripEx Top_toolStrip;
        /// <summary>
        /// Holds FusionDir items, one per library folder. The selected item is the current folder
        /// that OnDirChanged lists.
        /// </summary>
        private ToolStripCombo CategoryToolStripComboBox;
        private ContextMenuStrip ButtoncontextMenu;
        private Button AddtoLibraryButton;
        private Button AssignButton;
        private Panel BottomPanel;
        private ToolTipAdvanced toolTip1;
        private BackgroundWorker GetInfoThread;
        private ToolStripMenuItem addToFavoritesToolStripMenuItem;
        private ToolStripMenuItem removeFromFavoritesToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem renameToolStripMenuItem;
        private ToolStripMenuItem cutToolStripMenuItem;
        private ToolStripMenuItem pasteToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem updatePreviewToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem mergeToolStripMenuItem;
        private ToolStripMenuItem exploreToolStripMenuItem;
        private ToolStripMenuItem deleteToolStripMenuItem;
        /// <summary>
        /// Owner-drawn list whose items carry a star control for favorites. Thumbnails are supplied
        /// on request through the OnGetImage event.
        /// </summary>
        private ListViewEx mainListView;
        private ToolStripTrackBar trackBarSize;
        private ToolStripButton btnAddFavorities;
        private ToolStripButton btnRemoveDirectory;
        private ToolStripButton btnAddDirectory;
        private ToolStripButton btnFavorities;
        private ToolStripButton btnExplore;
        private ToolStripSeparator separator2;
        private ToolStripStatusLabel toolStripNewFusionVolume;
        private ToolStripStatusLabel toolStripNewVersion;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripDropDownButton sortToolStripItemsButton;
        private ToolStripMenuItem widthToolStripMenuItem;
        private ToolStripMenuItem heightToolStripMenuItem;
        private ToolStripMenuItem aspectRatioToolStripMenuItem;
        private ToolStripMenuItem nameToolStripMenuItem;
        private Label labelVersion;
        private ToolStripSeparator toolStripSeparator5;

    #endregion

        /// <summary>
        /// Combo entry for a library folder. It shows the library's display name when Fusion.xml
        /// has one, and otherwise the folder's own name.
        /// </summary>
        private sealed class FusionDir {
            public FusionDir(string path, string displayText) {
                Path = path;
                DisplayText = displayText;
            }

            public string Path { get; }
            public string DisplayText { get; }

            public string Text {
                get {
                    if (!string.IsNullOrWhiteSpace(DisplayText))
                        return DisplayText;
                    // The trailing separator is trimmed so that GetFileName returns the last
                    // folder name. For example, "C:\lib\Chairs\" becomes "C:\lib\Chairs" and shows
                    // as "Chairs".
                    return Path == null ? string.Empty : System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
                }
            }

            public override string ToString() {
                return Text;
            }
        }

        /// <summary>
        /// Library settings resolved from Fusion.xml for one folder. Relative paths in the XML are
        /// turned into absolute paths against that folder. A default-constructed value has a null
        /// RootDirectory, and GetFusionData uses that as its cache-miss signal.
        /// </summary>
        public struct FusionData {
            private static readonly int currentVersion = 1;

            /// <summary>
            /// Fusion.xml is looked for first in the folder itself, then in its parent folder, then
            /// in rootPath. If a path is empty or does not exist, the first two steps are skipped
            /// because xmlPath stays empty.
            /// </summary>
            public FusionData(string rootPath, string path) {
                var xmlPath = string.Empty;
                RootDirectory = path;
                if (!string.IsNullOrWhiteSpace(path) && Directory.Exists(path)) {
                    xmlPath = System.IO.Path.Combine(path, "Fusion.xml");
                    if (!File.Exists(xmlPath)) {
                        xmlPath = System.IO.Path.GetDirectoryName(path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
                        xmlPath = System.IO.Path.Combine(xmlPath, "Fusion.xml");
                    }
                }

                // When neither the folder nor its parent has a Fusion.xml, the shared file next to
                // the ini is used. A default one is written there on first need, so Load below
                // always has a file to read.
                if (!File.Exists(xmlPath)) {
                    xmlPath = System.IO.Path.Combine(rootPath, "Fusion.xml");
                    if (!File.Exists(xmlPath)) {
                        WriteDefaultXml(xmlPath);
                    }
                }

                xmlFile = xmlPath;
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(xmlFile);
                var xPath = "fusion/library";
                DisplayName = GetChildData(xmlDocument, xPath, "name");
                Description = GetChildData(xmlDocument, xPath, "description");

                xPath = "fusion/models";
                // The models path has three cases. An empty attribute means the folder itself, a
                // rooted value is used as it is, and a relative value is combined with the folder.
                // For example, "models" under "C:\lib" gives "C:\lib\models".
                var modelDir = GetChildData(xmlDocument, xPath);
                if (string.IsNullOrWhiteSpace(modelDir))
                    ModelsPath = System.IO.Path.GetFullPath(path);
                else if (System.IO.Path.IsPathRooted(modelDir))
                    ModelsPath = System.IO.Path.GetFullPath(modelDir);
                else
                    ModelsPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(path, modelDir));

                xPath = "fusion/material";
                // Path.Combine keeps a rooted value and otherwise resolves it against
                // RootDirectory. The default file stores "matlibs/${renderer}", which
                // GetMatlibFile fills in later; without a path it stays empty.
                var matlibFile = GetChildData(xmlDocument, xPath);
                MatlibFile = string.IsNullOrWhiteSpace(matlibFile) ? matlibFile : System.IO.Path.GetFullPath(System.IO.Path.Combine(RootDirectory, matlibFile));
                MatName = GetChildData(xmlDocument, xPath, "name");
                // The ignore attribute is split on commas and spaces with empty entries dropped.
                // For example, "_low, _hi" gives {"_low","_hi"}, and GetMatName later strips these
                // from file names.
                var matexclusion = GetChildData(xmlDocument, xPath, "ignore");
                if (!string.IsNullOrEmpty(matexclusion)) {
                    MatExclusion = matexclusion.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                } else {
                    MatExclusion = new string[0];
                }
                xPath = "fusion/maps";
                // A missing maps element yields an empty string. Combining that with RootDirectory
                // gives the folder itself.
                MapsPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(RootDirectory, GetChildData(xmlDocument, xPath)));
                xPath = "fusion/thumbnails";
                // The default XML stores an empty thumbnails path, so thumbnails then sit beside
                // the .max files. The extension falls back to ".jpg" when the attribute is blank.
                ThumbnailsPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(RootDirectory, GetChildData(xmlDocument, xPath)));
                ThumbnailExtension = GetChildData(xmlDocument, xPath, "extension");
                if (string.IsNullOrWhiteSpace(ThumbnailExtension))
                    ThumbnailExtension = ".jpg";
            }

            /// <summary>
            /// Returns the named attribute of the first node matching xPath. If there is no such
            /// node, it returns an empty string, so callers never receive null.
            /// </summary>
            private static string GetChildData(XmlDocument xmlDoc, string xPath, string attribute = "path") {
                var xmlElement = (XmlElement)xmlDoc.SelectSingleNode(xPath);
                var value = string.Empty;
                if (xmlElement != null)
                    value = xmlElement.GetAttribute(attribute);
                return value;
            }

            /// <summary>
            /// Writes a minimal Fusion.xml with a version attribute plus material, maps and
            /// thumbnails entries. It has no library or models element, so DisplayName is empty and
            /// ModelsPath falls back to the folder.
            /// </summary>
            private static void WriteDefaultXml(string path) {
                var xmlDoc = new XmlDocument();

                var fusion = xmlDoc.CreateElement("fusion");
                fusion.SetAttribute("version", currentVersion.ToString());
                xmlDoc.AppendChild(fusion);

                var child = xmlDoc.CreateElement("material");
                child.SetAttribute("path", "matlibs/${renderer}");
                fusion.AppendChild(child);

                child = xmlDoc.CreateElement("maps");
                child.SetAttribute("path", "maps");
                fusion.AppendChild(child);

                child = xmlDoc.CreateElement("thumbnails");
                child.SetAttribute("path", "");
                child.SetAttribute("extension", ".jpg");
                fusion.AppendChild(child);

                xmlDoc.Save(path);
            }

            public string RootDirectory { get; }
            public string xmlFile { get; }
            public string DisplayName { get; }
            public string Description { get; }
            public string ModelsPath { get; }
            public string MatlibFile { get; }
            public string MatName { get; }
            public string[] MatExclusion { get; }
            public string MapsPath { get; }
            public string ThumbnailsPath { get; }
            public string ThumbnailExtension { get; }
        }
        /// <summary>
        /// Uses the default ini name and version label.
        /// </summary>
        public FusionForm() : this("Fusion.ini", "1.00.00")
        {
        }
        /// <summary>
        /// One FusionData per folder, added the first time any file in that folder is looked up.
        /// Entries are not reloaded while the form lives, so edits to Fusion.xml show up only in a
        /// new form.
        /// </summary>
        private readonly List<FusionData> _cachedData;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The order of steps matters. GetUpdateInfo only needs the ini file, and the control
        /// fields must exist before FusionFormLoad and the label layout run. Creating the list and
        /// cache before InitializeComponent keeps them non-null for every handler.
        /// </summary>
        public FusionForm(string iniFile, string version) {

            _iniFile = iniFile;
            _version = version;

            GetUpdateInfo();
            _copyFiles = new List<string>();
            _lockHeightWidth = true;// always lock it by default.
            _cachedData = new List<FusionData>();

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Hides the window's icon and text.
            ShowIcon = false;
            ShowText = false;
            Text = Plugin.ToString();

            GC.SuppressFinalize(CategoryToolStripComboBox);
            GC.KeepAlive(CategoryToolStripComboBox);

            // ToolStrip Labels
            ToolStripStatusInfo.Text = WebInfo.Site;

            this.AddtoLibraryButton.Click += this.OnClick;
            this.AssignButton.Click += this.OnClick;


            // hide update preview :
            this.toolStripSeparator4.Visible = false;
            this.updatePreviewToolStripMenuItem.Visible = false;

            // Reads the ini preferences and wires the control events in the constructor, so the
            // size and location apply before the form is first shown.
            this.FusionFormLoad();

            // Loading only starts the update worker. The folder combo is filled later, in Shown.
            this.Load += this.FusionForm_Load;

            this.Shown += this.FusionForm_Shown;
            this.Closing += this.FusionForm_Closing;
            this.labelVersion.Text = _version;
            // Places the version label at the right edge, bottom-aligned within its parent. The x
            // position is the summed width of the sibling controls minus the label's own width.
            // For example, siblings totalling 775 and a label 60 wide give x = 715.
            int wd = 0;
            foreach (Control item in labelVersion.Parent.Controls) {
                if (item == labelVersion) continue;
                wd += item.Width;
            }
            labelVersion.Location = new Point(wd - labelVersion.Width, labelVersion.Parent.Height - labelVersion.Height);


            mainListView.Text = Plugin.ToString();
            mainListView.Name = Plugin.ToString();
            HeaderPanel.MouseDown += this.CaptionMessage;
        }
        /// <summary>
        /// Gives the category combo all the toolbar width the other items do not use. Each other
        /// item's bounds, padding and margin are subtracted. For example, a 775-wide strip with 400
        /// used by the others leaves 375 for the combo.
        /// </summary>
        private void FusionForm_SizeChanged(object sender, EventArgs e)
        {
            int comboBoxWidth = 0;
            foreach (ToolStripItem item in this.Top_toolStrip.Items)
            {
                if (item == CategoryToolStripComboBox) continue;
                comboBoxWidth += item.Bounds.Width + item.Padding.Left + item.Padding.Right + item.Margin.Left + item.Margin.Right;
            }
            this.CategoryToolStripComboBox.Width = this.Top_toolStrip.Width - comboBoxWidth;
        }
        /// <summary>
        /// Saves the window bounds, the folders and the favorites each time the form closes.
        /// </summary>
        private void FusionForm_Closing(object sender, CancelEventArgs e) {
            this.SaveIniFile(false);
        }

        /// <summary>
        /// Raised with the full path of the chosen list item, on a double-click or on Assign with
        /// exactly one item selected.
        /// </summary>
        public event EventHandler<FusionFileEventArgs> FusionClick;
        public event EventHandler<FusionPivotAlignmentEventArgs> PivotAlignmentClick;
        /// <summary>
        /// Raised either with the current folder path (Add to Library) or with the selected file
        /// paths (update preview). A handler may fill args.Files, and those files are then added to
        /// the list.
        /// </summary>
        public event EventHandler<FusionFileEventArgs> AddtoLibrary;
        public event EventHandler<FusionActionEventArgs> FusionActionEvent;

        /// <summary>
        /// Looks up the cached settings for the folder that contains file. Callers that pass a
        /// folder add a trailing backslash so that GetDirectoryName returns the folder itself
        /// rather than its parent.
        /// </summary>
        public FusionData GetFusionData(string file) {
            var directory = Path.GetDirectoryName(file);
            var data = _cachedData.FirstOrDefault(item => item.RootDirectory.Equals(directory, StringComparison.OrdinalIgnoreCase));
            // FusionData is a struct, so FirstOrDefault returns a default value instead of null
            // when nothing matches. A null RootDirectory therefore means the folder has not been
            // read yet.
            if (data.RootDirectory == null) {
                data = new FusionData(Path.GetDirectoryName(_iniFile), Path.GetDirectoryName(file));
                _cachedData.Add(data);
            }
            return data;
        }
        /// <summary>
        /// Builds the thumbnail path from the file's name. For example, "C:\lib\Chair.max" with
        /// ThumbnailsPath "C:\lib\thumbs" and extension ".jpg" gives "C:\lib\thumbs\Chair.jpg". The
        /// file may not exist, so callers check for it.
        /// </summary>
        public string GetImageFileName(string file) {
            if (string.IsNullOrWhiteSpace(file)) return string.Empty;
            var data = this.GetFusionData(file);
            if (string.IsNullOrWhiteSpace(data.ThumbnailsPath)) return string.Empty;
            return Path.Combine(data.ThumbnailsPath, Path.GetFileNameWithoutExtension(file)) + data.ThumbnailExtension;
        }
        /// <summary>
        /// Without a material entry, the result is the model path with a .mat extension. Otherwise
        /// ".mat" is appended if it is missing, and ${renderer} and ${filename} are replaced. For
        /// example, "C:\lib\matlibs\${renderer}" with renderer "R1" gives "C:\lib\matlibs\R1.mat".
        /// </summary>
        public string GetMatlibFile(string file, string renderer) {
            if (string.IsNullOrWhiteSpace(file)) return string.Empty;
            var matlib = Path.ChangeExtension(file, ".mat");
            var data = this.GetFusionData(file);
            if (string.IsNullOrWhiteSpace(data.MatlibFile)) return matlib;

            matlib = data.MatlibFile;
            // add extension if necessary
            if (!Path.GetExtension(matlib).Equals(".mat", StringComparison.OrdinalIgnoreCase))
                matlib = data.MatlibFile + ".mat";
                
            var pattern = "${renderer}";
            matlib = Regex.Replace(matlib, Regex.Escape(pattern), renderer);
            pattern = "${filename}";
            matlib = Regex.Replace(matlib, Regex.Escape(pattern), Path.GetFileNameWithoutExtension(file));

            return matlib;
        }
        /// <summary>
        /// Without a material name, the result is the model path with a .mat extension. Otherwise
        /// ${filename} in the pattern is replaced by the file name after the ignore strings are
        /// removed. For example, a pattern "${filename}_mat", ignore "_low" and "Chair_low.max"
        /// give "Chair_mat".
        /// </summary>
        public string GetMatName(string file) {
            if (string.IsNullOrWhiteSpace(file)) return string.Empty;
            var matlib = Path.ChangeExtension(file, ".mat");
            var data = this.GetFusionData(file);
            if (string.IsNullOrWhiteSpace(data.MatName)) return matlib;
            matlib = data.MatName;
            var pattern = "${filename}";
            var filename = Path.GetFileNameWithoutExtension(file);
            if (data.MatExclusion != null && data.MatExclusion.Length > 0) {
                foreach (var ignoredString in data.MatExclusion) {
                    filename = filename.Replace(ignoredString, string.Empty);
                }
            }
            matlib = Regex.Replace(matlib, Regex.Escape(pattern), filename);

            return matlib;
        }

        /// <summary>
        /// Returns the maps folder from the file's library settings, which is the library folder
        /// itself when Fusion.xml names none.
        /// </summary>
        public string GetMapsPath(string file) {
            if (string.IsNullOrWhiteSpace(file)) return string.Empty;
            var data = this.GetFusionData(file);
            return data.MapsPath;
        }
        public bool LockHeightWidth => this._lockHeightWidth;

        /// <summary>
        /// Null when nothing is selected, or when the selected item is not a FusionDir.
        /// </summary>
        private FusionDir CurrentDir => this.CategoryToolStripComboBox.SelectedItem as FusionDir;

        /// <summary>
        /// On first call, loads the favorites from the ini and drops any paths AssetPath rejects.
        /// Every call returns a fresh array copy, so callers can look up indexes in it and then
        /// write to _favorites at the same position.
        /// </summary>
        private string[] GetFavoriteItems() {
            if (_favorites == null) {
                _favorites = new List<string>();
                _favorites.AddRange(IniSettings.GetIniSetting(this._iniFile, "Favorites", true));
                _favorites.RemoveAll(file => !AssetPath.IsLegalPath(file));
            }

            return _favorites.ToArray();
        }

        /// <summary>
        /// Does nothing unless a handler is attached. The sender must be a CheckBox whose Tag is a
        /// FusionAction; its checked state is flipped before the new state is reported.
        /// </summary>
        private void FusionAction_Run(object sender, EventArgs e)
        {
            if (this.FusionActionEvent != null)
            {
                CheckBox checkBox = (CheckBox)sender;
                checkBox.Checked = !checkBox.Checked;
                FusionActionEventArgs args = new FusionActionEventArgs((FusionAction)checkBox.Tag, checkBox.Checked);
                this.FusionActionEvent(this, args);
            }
        }

        /// <summary>
        /// Forces the dark theme for the whole form, then overrides the list, header and status
        /// label colors that differ from the theme defaults.
        /// </summary>
        private void SetFormTheme() {
            UseDarkTheme = true;
            ColorTheme.UseDarkTheme = UseDarkTheme;
            ColorTheme.SetColor(this);

            // inner list
            this.mainListView.ForeColor = Color.Black;
            this.HeaderPanel.BackColor = Color.FromArgb(76, 76, 76);
            this.mainListView.BackColor = ColorTheme.GetOffsetColor(this.BackColor, 20);

            // tool strip
            toolStripNewFusionVolume.ForeColor = Color.Orange;
            toolStripNewVersion.ForeColor = Color.Orange;
            ToolStripStatusInfo.ForeColor = Color.Orange;

        }
        /// <summary>
        /// Toggles the star on each given item. Turning it on adds the path to the favorites and
        /// the ini, and turning it off removes it. The Remove from Favorites menu passes only items
        /// that are already favorites, so it goes through this same toggle.
        /// </summary>
        private void AddToFavorities(params ListItemWithControls[] listItems) {
            foreach (var listItem in listItems) {
                var itemControl = listItem.ItemControls.FirstOrDefault(itm => itm.Type.HasFlag(ItemControlType.Star));
                if (itemControl == null)
                    continue;

                // The assignment both flips the star and returns its new state. AddUnique guards
                // against writing an ini key twice for the same path.
                var isChecked = (itemControl.Checked = !itemControl.Checked);
                if (isChecked) {
                    if (_favorites == null) _favorites = new List<string>();
                    if (_favorites.AddUnique(listItem.Name)) IniSettings.SetIniSetting(_iniFile, "Favorites", listItem.Name, string.Empty);
                } else {
                    this.RemoveFavorites(listItem);
                }
            }

            mainListView.Invalidate();
        }
        /// <summary>
        /// Removes the path from memory and from the ini. In the favorites view the item is also
        /// taken out of the list, because it no longer belongs to that view.
        /// </summary>
        private void RemoveFavorites(ListViewItem listItem) {
            _favorites?.Remove(listItem.Name);
            IniSettings.DelIniSetting(_iniFile, "Favorites", listItem.Name);
            if (btnFavorities.Checked) {
                listItem.Selected = false;
                listItem.Remove();
            }
        }

        private void GetSelectedFusions() {
        }

        /// <summary>
        /// Prepares the request for the update check. A local key file is used if it exists, and
        /// ignored version numbers are read from the ini "SkipVersion" entry.
        /// </summary>
        private void GetUpdateInfo() {
            var localAppPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var localUpdatePath = Path.Combine(localAppPath, "Prinotix");
            var keyFile = Path.Combine(localUpdatePath, Plugin + ".key");

            if (!File.Exists(keyFile))
                keyFile = string.Empty;
            // for ignoring versions
            var ignoredVersions = new List<int>();
            var ignoredVersionsString = File.Exists(_iniFile) ? IniSettings.GetIniSetting(this._iniFile, "Version", "SkipVersion", "") : string.Empty;
            if (!string.IsNullOrEmpty(ignoredVersionsString)) {
                // Strips the list wrapper, then splits on commas and whitespace. For example,
                // "#(10500, 10600)" becomes "10500, 10600" and yields 10500 and 10600. Empty
                // pieces fail TryParse and are dropped.
                ignoredVersionsString = Regex.Replace(ignoredVersionsString, @"\#\(|\)", string.Empty);

                var versionStrCollection = Regex.Split(ignoredVersionsString, ",|\\s");

                foreach (var versionStr in versionStrCollection) {
                    if (int.TryParse(versionStr, out var versionInt))
                        ignoredVersions.Add(versionInt);
                }
            }

            this.UpdateInfo = new UpdateCheck.UpdateInfo((IntPtr)(int)Plugin, 14000, _version, ignoredVersions, keyFile, true, false, false);


        }


        /// <summary>
        /// Runs on the worker thread. It makes at most one network query per process, because
        /// NewVersion is static.
        /// </summary>
        private void GetInfoThread_DoWork(object sender, DoWorkEventArgs e) {
            if (NewVersion != null)
                return;

            UpdateCheck updateCheck = new UpdateCheck(this.UpdateInfo);
            NewVersion = updateCheck.GetUpdateVersion();
        }
        /// <summary>
        /// Runs after the worker finishes. When the check succeeded, it offers a profile volume the
        /// user lacks and, separately, a newer plugin version, each as a status-bar link whose URL
        /// is kept in Tag.
        /// </summary>
        private void GetInfoThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (e.Error == null && NewVersion != null) {
                // check volumes

                // Fusion Profiles
                if (NewVersion.SweepProfileShapes != null && NewVersion.SweepProfileShapes.Length > 0) {
                    // Known volumes come from the ini. If there are none, they are derived from
                    // the names of the folders in the combo.
                    var existingVolumes = IniSettings.GetIniSetting(_iniFile, "FusionProfileVolumes", false).ToList();
                    if (existingVolumes.Count == 0) {
                        foreach (var item in this.CategoryToolStripComboBox.Items) {
                            if (!(item is FusionDir fusionDir))
                                continue;
                            var dir = System.IO.Path.GetFileName(fusionDir.Path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
                            // Reduces the folder name to a volume label with the expression below,
                            // so it can be compared with the server's version strings.
                            var volume = Regex.Replace(dir, @"(Fusion.*Profile.*Shapes.*v.*(?=\d))|Fusion.*Profile\s{1,}(?=.*)|-part", string.Empty, RegexOptions.IgnoreCase);
                            existingVolumes.Add(volume);
                        };
                    }
                    if (existingVolumes.Count > 0) {
                        // Only the first server volume that is missing locally is advertised,
                        // because the loop breaks after setting up the link.
                        foreach (var fusionProfileData in NewVersion.SweepProfileShapes) {
                            if (string.IsNullOrEmpty(fusionProfileData.Version) || existingVolumes.Contains(fusionProfileData.Version, true))
                                continue;
                            this.toolStripNewFusionVolume.Text = Localization.Properties.Resources.Fusion_Get_New_Profiles;
                            this.toolStripNewFusionVolume.Size = new Size(64, 80);
                            this.toolStripNewFusionVolume.Tag = $"{WebInfo.ProductInfo}?product=FusionProfileShapes&volume={fusionProfileData.Version}";
                            this.toolStripNewFusionVolume.ForeColor = ToolStripStatusInfo.LinkColor;
                            this.toolStripNewFusionVolume.Visible = true;
                            this.toolStripNewFusionVolume.ToolTipText = $"Fusion Profile Shapes volume {fusionProfileData.Version}";
                            this.toolStripNewFusionVolume.Invalidate();
                            break;
                        }
                    }
                }

                // The link is shown only when the server's version number is higher than the
                // running one and the user has not chosen to skip it.
                int currentVersion = UpdateVersion.GetVersion(_version);
                if (NewVersion.VersionInteger > currentVersion && !UpdateInfo.SkipVersions.Contains(NewVersion.VersionInteger)) {
                    this.toolStripNewVersion.Size = new Size(64, 80);
                    this.toolStripNewVersion.Tag = $"{WebInfo.ProductInfo}?product={(int)this.Plugin}";
                    toolStripNewVersion.ForeColor = this.ToolStripStatusInfo.LinkColor;
                    this.toolStripNewVersion.Visible = true;
                }
            }

            // With an empty file list and clear set to false, AddItems only empties the list when
            // the list view's Text no longer matches the plugin name, then returns.
            this.InvokeIfNeeded(() => {
                this.AddItems(Array.Empty<string>(), false);
            });

        }

        /// <summary>
        /// Fills the list view with one item per file. Items are replaced when clear is true and
        /// appended otherwise. Each new item gets a star control that is checked for favorites, and
        /// select marks the new items as selected.
        /// </summary>
        private void AddItems(ICollection<string> files, bool clear = true, bool select = false)
        {
            if (clear || this.mainListView.Text != Plugin.ToString())
            {
                if (this.mainListView.Items.Count > 0)
                {
                    this.mainListView.ClearItems();
                }
            }

            // An empty or null list leaves the list view empty after the clear above, which is how
            // OnDirChanged blanks the view for a missing folder.
            if (files == null || files.Count == 0 || this.mainListView.Text != Plugin.ToString()) return;
            List<ListViewItem> listItems = new List<ListViewItem>(files.Count);
            this.mainListView.BeginUpdate();

            int imageIndex = 0;
            foreach (var file in files) {
                // Existing items are matched by their whole display text, the file name without
                // extension. A second file with the same name in another folder only refreshes the
                // first item's image and is not added.
                var existingListItem = this.mainListView.Items.Count == 0 ? null : this.mainListView.FindItemWithText(Path.GetFileNameWithoutExtension(file), false, 0, false);
                if (existingListItem != null) {
                    this.mainListView.UpdateImage(existingListItem);
                    continue;
                } 
                // ImageKey is the form text, which the constructor set to the plugin name.
                // ImageIndex counts only the items added in this call and starts at 0 each time.
                ListItemWithControls listItem = new ListItemWithControls {
                    Text = Path.GetFileNameWithoutExtension(file),
                    Name = file,
                    ImageKey = this.Text,
                    ImageIndex = imageIndex,
                };

                var itemControl = new ListItemControl(Gallery.Properties.Resources.star_white, Gallery.Properties.Resources.star_active, ItemControlType.Star, false) {
                    Checked = GetFavoriteItems().Contains(listItem.Name, StringComparer.OrdinalIgnoreCase)
                };
                listItem.ItemControls.Add(itemControl);
                // Only the favorites view can list paths from other folders, so only there is a
                // file that no longer exists marked as missing.
                if (this.btnFavorities.Checked && !File.Exists(file)) listItem.Missing = true;
                listItems.Add(listItem);
                listItem.Selected = select;
                imageIndex++;
            }

            this.mainListView.Items.AddRange(listItems.ToArray());
            this.mainListView.EndUpdate();
        }

        /// <summary>
        /// Lists every .max file found by searching the current folder. If no folder is selected or
        /// the folder does not exist, AddItems(null) clears the view.
        /// </summary>
        private void OnDirChanged() {
            if (this.CurrentDir == null || !Directory.Exists(this.CurrentDir.Path)) {
                this.AddItems(null);
                return;
            }

            var files = new List<String>();
            Finder.SystemSearch.GetFiles(this.CurrentDir.Path, ref files, 0, "\\.(max)$");
            this.AddItems(files);
        }

        /// <summary>
        /// Choosing a folder while in the favorites view clicks the favorites button. That turns
        /// the favorites view off, saves the change and lists the newly chosen folder.
        /// </summary>
        private void CategoryToolStripComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            this.CategoryToolStripComboBox.ToolTipText = CurrentDir?.Path;
            if (btnFavorities.Checked) {
                btnFavorities.PerformClick();
            } else
                this.OnDirChanged();
        }

        /// <summary>
        /// Fills the folder combo from the ini "Directories" section, using each library's display
        /// name. It then selects the folder marked last used and shows either that folder or the
        /// favorites.
        /// </summary>
        private void FusionForm_Shown(object sender, EventArgs e) {
            IniSettings.IniSection directories = IniSettings.GetSection(this._iniFile, "Directories");
            var categoryDirs = directories.Section.Keys.ToList();
            var selectedPath = GetLastDirectory(categoryDirs, directories);

            int index = 0;
            for (var i = 0; i < categoryDirs.Count; i++) {
                var item = categoryDirs[i];
                var data = this.GetFusionData(item.TrimEnd('\\') + "\\"); // the folder itself, as btnAddDirectory_Click reads it
                var displayText = data.DisplayName;
                this.CategoryToolStripComboBox.Items.Add(new FusionDir(item, displayText));
                if (selectedPath != null && selectedPath.Equals(item, StringComparison.OrdinalIgnoreCase)) index = i;
            }
            this.CategoryToolStripComboBox.SelectedIndex = index;
            if (this.btnFavorities.Checked)
                this.NavigateFavorities();
            else
                this.CategoryToolStripComboBox_SelectedIndexChanged(this.CategoryToolStripComboBox, new EventArgs());

            // The handler is attached only after the initial SelectedIndex is set. That setting
            // therefore does not trigger a load, and the single load is done explicitly just
            // above.
            this.CategoryToolStripComboBox.SelectedIndexChanged += this.CategoryToolStripComboBox_SelectedIndexChanged;
            this.HeaderPanel.BackgroundImage = Gallery.Properties.Resources.Header_Logo;

        }

        /// <summary>
        /// Starts the update check off the UI thread once the form loads. Its completion handler
        /// runs back on the UI thread.
        /// </summary>
        private void FusionForm_Load(object sender, EventArgs e) {
            this.GetInfoThread.RunWorkerAsync();
        }

        /// <summary>
        /// Applies the stored preferences and wires the control events. A missing ini is first
        /// created with create set to true, because the window bounds are not meaningful before the
        /// form is shown.
        /// </summary>
        private void FusionFormLoad() {
            if (!File.Exists(_iniFile)) this.SaveIniFile(true);

            UpdateToolsTrip();

            this.toolTip1.SetToolTip(this.btnFavorities);
            this.toolTip1.SetToolTip(this.btnAddFavorities);
            this.toolTip1.SetToolTip(this.btnRemoveDirectory);
            this.toolTip1.SetToolTip(this.btnAddDirectory);

            this.SizeChanged += FusionForm_SizeChanged;

            // The size defaults to 1150×762. A stored location switches to manual positioning,
            // while an empty one keeps the designer's CenterParent start position.
            this.Size = IniSettings.GetIniSettingType(this._iniFile, "Preferences", "Size", new Size(1150, 762));
            Point location = IniSettings.GetIniSettingType<Point>(this._iniFile, "Preferences", "Location");
            if (location != Point.Empty) {
                this.StartPosition = FormStartPosition.Manual;
                this.Location = location;
            }
            _lockHeightWidth = IniSettings.GetIniSettingType(this._iniFile, "Preferences", "LockHeightWidth", _lockHeightWidth);
            btnFavorities.Checked = IniSettings.GetIniSettingType(this._iniFile, "Preferences", "Favorities", false);
            toolStripNewFusionVolume.Click += this.OnClick;

            // Context Menu for Buttons
            btnAddFavorities.Click += btnAddFavorities_Click;
            this.ButtoncontextMenu.Opened += this.ButtoncontextMenu_Opened;
            this.ButtoncontextMenu.ItemClicked += this.ButtoncontextMenu_ItemClicked;


            trackBarSize.ValueChanged += trackBarSize_ValueCompleteChanged;


            this.mainListView.FullRowSelect = true;
            this.mainListView.GridLines = true;
            this.mainListView.HideSelection = false;
            this.mainListView.ShowItemToolTips = true;
            this.mainListView.View = View.LargeIcon;
            this.mainListView.LabelEdit = true;
            this.mainListView.MouseDoubleClick += mainListView_MouseDoubleClick;
            this.mainListView.BeforeLabelEdit += MainListView_BeforeLabelEdit;
            this.mainListView.AfterLabelEdit += MainListView_AfterLabelEdit;
            System.Diagnostics.Debug.WriteLine(this.mainListView.OwnerDraw);

            this.mainListView.ItemsMenuClick += mainListView_ItemsMenuClick;
            this.mainListView.OnGetImage += MainListView_OnGetImage;

            this.SetFormTheme();


            #region Button_Events
            btnFavorities.Click += this.btnFavorities_Click;
            this.btnAddDirectory.Click += this.btnAddDirectory_Click;
            this.btnRemoveDirectory.Click += this.btnRemoveDirectory_Click;
            this.btnExplore.Click += this.btnExplore_Click;
            this.sortToolStripItemsButton.DropDownItemClicked += this.SortToolStripItemsButton_DropDownItemClicked;
            // The thumbnail size defaults to 256. The track bar set in InitializeComponent runs
            // from 128 to 256 in steps of 16.
            this.trackBarSize.Value = IniSettings.GetIniSettingType(this._iniFile, "Preferences", "ImageSize", 256);
            this.mainListView.ImageSize = this.trackBarSize.Value;
            #endregion
        }

        /// <summary>
        /// Supplies thumbnails on demand. A missing thumbnail file gives a null image.
        /// </summary>
        private void MainListView_OnGetImage(object sender, ItemImageEventArgs e) {

            string filename = this.GetImageFileName(e.Item.Name);
            var bitmap = default(Image);
            if (File.Exists(filename)) {
                using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                using (var image = new Bitmap(fileStream)) {
                    // The copy no longer depends on the stream, so both using blocks can dispose
                    // their objects, and the thumbnail file is not held open afterwards.
                    bitmap = new Bitmap(image);
                }
            }
            e.Image = bitmap;
        }

        /// <summary>
        /// Renaming is refused for items whose file is not on disk, such as missing favorites.
        /// </summary>
        private void MainListView_BeforeLabelEdit(object sender, LabelEditEventArgs e) {
            var listItem = this.mainListView.Items[e.Item];
            if (!FileEx.Exists(listItem.Name))
                e.CancelEdit = true;
        }
        /// <summary>
        /// Renames the .max file to match the edited label, and renames its thumbnail too when one
        /// exists. A null or blank label cancels the edit.
        /// </summary>
        private void MainListView_AfterLabelEdit(object sender, LabelEditEventArgs e) {
            if (e.CancelEdit || string.IsNullOrWhiteSpace(e.Label)) { e.CancelEdit = true; return; }
            var newName = e.Label.Trim();
            var listItem = this.mainListView.Items[e.Item];
            // Labels are edited without an extension, so the original one is added back. For
            // example, "Chair2" becomes "Chair2.max" in the same folder, and its thumbnail moves
            // to whatever GetImageFileName gives for that new path.
            if (!newName.EndsWith(".max", StringComparison.OrdinalIgnoreCase)) {
                newName += Path.GetExtension(listItem.Name);
            }
            var name = Path.Combine(Path.GetDirectoryName(listItem.Name), newName);
            var nameMappingMax = new NameMapping(listItem.Name, name);

            var icon = GetImageFileName(listItem.Name);
            // The new icon name is the one GetImageFileName gives for the new .max path. It is
            // renamed only if the icon file exists.
            var iconName = GetImageFileName(name);
            var nameMappingIcon = new NameMapping(icon, iconName);

            // do operations
            var nameCollection = new List<NameMapping>() { nameMappingMax };

            // check and rename icon
            if (File.Exists(icon))
                nameCollection.Add(nameMappingIcon);

            var action = new FileOperation(nameCollection.ToArray());

            // The .max mapping is the first in the collection, so OperationResult[0] is the file's
            // new path. Only that path is written back to the item's Name.
            var success = action.DoOperation(FileOperationType.Rename, false);
            if (success) {
                listItem.Name = action.OperationResult[0].NewPath;
            }
        }
        /// <summary>
        /// Each click reverses the sort order and sorts by the criterion stored in the clicked menu
        /// item's Tag.
        /// </summary>
        private void SortToolStripItemsButton_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            if (this.mainListView.Sorting == SortOrder.Descending) this.mainListView.Sorting = SortOrder.Ascending; else this.mainListView.Sorting = SortOrder.Descending;

            ListViewComparer lvwColumnSorter = new ListViewComparer((ItemCompare)e.ClickedItem.Tag, this.mainListView.Sorting);
            this.sortToolStripItemsButton.DropDown.Close();
            this.mainListView.BeginUpdate();

            this.mainListView.ListViewItemSorter = lvwColumnSorter;
            // The size goes up by one and back down, so its value is unchanged after the update
            // block. Each assignment still passes through the ImageSize setter.
            this.mainListView.ImageSize = ++this.mainListView.ImageSize;
            this.mainListView.ImageSize = --this.mainListView.ImageSize;
            this.mainListView.EndUpdate();

        }

        private void trackBarSize_ValueCompleteChanged(object sender, EventArgs e) {
            this.mainListView.ImageSize =this.trackBarSize.Value ;
        }

        /// <summary>
        /// GetItemAt returns null when the click is not on an item, and ApplyObjectFromGallery
        /// ignores null.
        /// </summary>
        private void mainListView_MouseDoubleClick(object sender, MouseEventArgs e) {
            var listView = (ListView)sender;
            var selectedItem = listView.GetItemAt(e.X, e.Y);
            this.ApplyObjectFromGallery(selectedItem);
        }
        /// <summary>
        /// Raises FusionClick with the item's full path. Nothing happens when no handler is
        /// attached or the item is null.
        /// </summary>
        private void ApplyObjectFromGallery(ListViewItem item) {
            if (this.FusionClick != null) {
                if (item != null) this.FusionClick(mainListView, new FusionFileEventArgs(item.Name));
                return;
            }
        }

        /// <summary>
        /// Only clicks on an item's star toggle its favorite state.
        /// </summary>
        private void mainListView_ItemsMenuClick(object sender, ItemControlEventArgs e) {
            if (e.ListItemControl != null && e.ListItemControl.Type == ItemControlType.Star)
                this.AddToFavorities(e.Item as ListItemWithControls);
        }

        /// <summary>
        /// Toggles the favorite state of every selected item, so items that are already favorites
        /// are removed.
        /// </summary>
        private void btnAddFavorities_Click(object sender, EventArgs e) {
            var selectedItems = this.mainListView.SelectedItems.Cast<ListItemWithControls>().ToArray();
            this.AddToFavorities(selectedItems);
        }
        /// <summary>
        /// Sets which menu entries are enabled for the current selection and view. Without an
        /// existing current folder, every menu item is disabled.
        /// </summary>
        private void ButtoncontextMenu_Opened(object sender, EventArgs e) {
            if (string.IsNullOrEmpty(this.CurrentDir?.Path) || !Directory.Exists(this.CurrentDir.Path)) {
                foreach (var item in ButtoncontextMenu.Items) {
                    ToolStripMenuItem toolStripMenuItem = item as ToolStripMenuItem;
                    if (toolStripMenuItem != null) toolStripMenuItem.Enabled = false;
                }
                return;
            }
            this.cutToolStripMenuItem.Enabled = this.mainListView.SelectedItems.Count > 0;
            this.pasteToolStripMenuItem.Enabled = false;
            this.renameToolStripMenuItem.Enabled = this.mainListView.FocusedItem != null && File.Exists(this.mainListView.FocusedItem.Name);
            // Paste is offered only in the folder view, and only when at least one cut path is a
            // .max file that is not already listed.
            if (!btnFavorities.Checked && _copyFiles.Count > 0) {
                var canPaste = _copyFiles.Any(file => !mainListView.Items.ContainsKey(file) && file.EndsWith(".max", StringComparison.OrdinalIgnoreCase));
                this.pasteToolStripMenuItem.Enabled = canPaste;
            }

            // Add is offered outside the favorites view when some selected item is not a favorite.
            // Remove is offered when some selected item is one.
            var hasNoFavorites = !btnFavorities.Checked && this.mainListView.SelectedItems.Cast<ListItemWithControls>().Any(item => !this.GetFavoriteItems().Contains(item.Name, StringComparer.OrdinalIgnoreCase));
            var hasFavorites = this.mainListView.SelectedItems.Cast<ListItemWithControls>().Any(item => this.GetFavoriteItems().Contains(item.Name, StringComparer.OrdinalIgnoreCase));
            this.updatePreviewToolStripMenuItem.Enabled = this.mainListView.SelectedItems.Count > 0;
            this.addToFavoritesToolStripMenuItem.Enabled = hasNoFavorites;
            this.removeFromFavoritesToolStripMenuItem.Enabled = hasFavorites;
            this.mergeToolStripMenuItem.Enabled = this.mainListView.SelectedItems.Count == 1;
            this.deleteToolStripMenuItem.Enabled = this.mainListView.SelectedItems.Count > 0;
            if (btnFavorities.Checked)
                this.exploreToolStripMenuItem.Enabled = this.mainListView.SelectedItems.Count > 0;
            else
                this.exploreToolStripMenuItem.Enabled = true;
        }
        /// <summary>
        /// Dispatches context-menu commands by comparing the clicked item with each menu field.
        /// Each block acts only when its item matches.
        /// </summary>
        private void ButtoncontextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {

            #region copy
            // Cut only records the selected paths. Files are copied when Paste is chosen.
            if (e.ClickedItem == this.cutToolStripMenuItem) {
                _copyFiles = new List<string>();
                foreach (ListViewItem item in this.mainListView.SelectedItems) {
                    _copyFiles.Add(item.Name);
                }
            }
            #endregion
            #region rename
            if (e.ClickedItem == this.renameToolStripMenuItem) {
                this.mainListView.FocusedItem?.BeginEdit();
            }
            #endregion
            #region paste
            // Copies the recorded files into the current folder, skipping any already listed under
            // the same path or the same path with a .max extension. Their thumbnails are then
            // copied and the new files are appended to the list.
            if (e.ClickedItem == this.pasteToolStripMenuItem) {
                if (_copyFiles.Count == 0) return;
                var files = new List<string>();
                foreach (var item in _copyFiles) {
                    if (this.mainListView.Items.ContainsKey(item) ||
                        this.mainListView.Items.ContainsKey(Path.ChangeExtension(item, ".max"))) continue;
                    files.Add(item);
                }

                if (files.Count == 0) return;


                var action = new FileOperation(files.ToArray(), this.CurrentDir.Path);
                var success = action.DoOperation(FileOperationType.Copy);
                if (success) {
                    var maxFiles = new List<string>();
                    var iconOperation = new List<NameMapping>();
                    foreach (var item in action.OperationResult) {
                        maxFiles.Add(item.NewPath);
                        // A favorite that points to the source file is redirected to the copy. The
                        // ini is then rewritten so that change is stored.
                        var indexOfFound = Array.IndexOf(GetFavoriteItems(), item.OldPath);
                        if (indexOfFound >= 0) {
                            _favorites[indexOfFound] = item.NewPath;
                        }
                        this.SaveIniFile(false);
                        var iconPathOld = this.GetImageFileName(item.OldPath);
                        var iconPathNew = this.GetImageFileName(item.NewPath);
                        // Each thumbnail is copied to the name GetImageFileName gives for the new
                        // path, which may be in a different library's thumbnail folder.
                        iconOperation.Add(new NameMapping(iconPathOld, iconPathNew));
                    }
                    if (iconOperation.Count > 0) {
                        action = new FileOperation(iconOperation.ToArray());
                        action.DoOperation(FileOperationType.Copy);
                    }
                    this.AddItems(maxFiles, false);
                }
                _copyFiles.Clear();
            }

            #endregion

            #region add to favorites

            if (e.ClickedItem == this.addToFavoritesToolStripMenuItem) {
                var favorites = this.mainListView.SelectedItems
                    .Cast<ListItemWithControls>()
                    .Where(item => !this.GetFavoriteItems().Contains(item.Name, StringComparer.OrdinalIgnoreCase))
                    .ToArray();
                this.AddToFavorities(favorites);
            }
            #endregion
            #region remove from favourites
            if (e.ClickedItem == this.removeFromFavoritesToolStripMenuItem) {
                var favorites = this.mainListView.SelectedItems
                    .Cast<ListItemWithControls>()
                    .Where(item => this.GetFavoriteItems().Contains(item.Name, StringComparer.OrdinalIgnoreCase))
                    .ToArray();
                this.AddToFavorities(favorites);
            }
            #endregion

            #region explore
            if (e.ClickedItem == this.exploreToolStripMenuItem) {
                this.OpenInWinExplorer();
            }
            #endregion
            #region merge
            if (e.ClickedItem == this.mergeToolStripMenuItem) {
                this.MergeShape();
            }
            #endregion
            #region update preview
            // Sends the selected paths to AddtoLibrary with the flag set, then clears the list
            // view's image lists. Errors from clearing are written to trace, debug and console
            // output.
            if (e.ClickedItem == this.updatePreviewToolStripMenuItem) {
                if (this.mainListView.SelectedItems.Count <= 0 || this.AddtoLibrary == null) return;
                this.ButtoncontextMenu.Close();
                this.mainListView.BeginUpdate();

                var selectedItems = mainListView.SelectedItems.Cast<ListItemWithControls>().Select(item => item.Name).ToArray();
                var args = new FusionFileEventArgs(true, selectedItems);
                this.AddtoLibrary(sender, args);
                try {
                    this.mainListView.LargeImageList.Images.Clear();
                    this.mainListView.ImageList.Images.Clear();
                } catch (Exception ex) {
                    Trace.WriteLine(ex);
                    Debug.WriteLine(ex);
                    Console.WriteLine(ex);

                }

                this.mainListView.EndUpdate();
                this.mainListView.Invalidate();
            }

            #endregion
            #region delete
            // Deletes the selected files that exist, then removes their thumbnails, their favorite
            // entries and their list items. If none of the selected files exist, the items are
            // only removed from the favorites.
            if (e.ClickedItem == this.deleteToolStripMenuItem) {
                var files = mainListView.SelectedItems
                    .Cast<ListItemWithControls>().Where(item => File.Exists(item.Name))
                    .Select(item => item.Name)
                    .ToArray();
                if (files.Length == 0) {
                    foreach (ListItemWithControls listItem in this.mainListView.SelectedItems)
                        RemoveFavorites(listItem);
                    return;
                }
                var action = new FileOperation();
                action.Delete(files, false);
                var thumbnails = new List<string>();
                // The result is not used here, but the call ensures _favorites is loaded, so the
                // Remove below never runs on null.
                var favorites = GetFavoriteItems();
                foreach (ListItemWithControls item in this.mainListView.Items) {
                    // Only selected items whose file is now gone are removed, so items whose
                    // deletion did not go through stay in the list.
                    if (!item.Selected || File.Exists(item.Name))
                        continue;
                    thumbnails.Add(GetImageFileName(item.Name));
                    _favorites.Remove(item.Name);
                    item.Selected = false;
                    item.Remove();
                }
                action.Delete(thumbnails, true);
                this.SaveIniFile(false);
                this.mainListView.Invalidate(true);
            }
            #endregion
        }
        /// <summary>
        /// Starts explorer.exe from the folder above the system directory. With exactly one item
        /// selected, it opens that file's folder with the file selected. Otherwise it opens the
        /// current folder, except in the favorites view.
        /// </summary>
        private void OpenInWinExplorer() {
            var fileExplorer = Path.Combine(Path.GetDirectoryName(Environment.SystemDirectory), "explorer.exe");
            if (this.mainListView.SelectedItems.Count == 1) {
                var info = new ProcessStartInfo {
                    FileName = fileExplorer,
                    Arguments = $"/e, /select, \"{this.mainListView.SelectedItems[0].Name}\"",
                };
                Process.Start(info);
                return;
            }
            if (this.btnFavorities.Checked) return;
            try {
                Process.Start(fileExplorer, this.CurrentDir.Path);
            } catch (Exception e) {
                MessageBox.Show(this, e.Message, Localization.Properties.Resources.Fusion_Error);
            }
        }

        /// <summary>
        /// Merges the single selected file into the open scene through a script command. It does
        /// nothing unless exactly one item is selected.
        /// </summary>
        private void MergeShape() {
            if (this.mainListView.SelectedItems.Count != 1) return;
            // Backslashes are doubled so the path survives as a quoted script string. For example,
            // "C:\a\b.max" becomes "C:\\a\\b.max".
            var file = this.mainListView.SelectedItems[0].Name.Replace("\\","\\\\");
            var q = $"mergeMAXFile \"{file}\" #useSceneMtlDups #mergeDups #select #noRedraw quiet:true;";
            Maxscript.ExecuteBooleanMaxscriptQuery(q);
        }
        /// <summary>
        /// Shared click handler for the volume link and the bottom buttons, chosen by comparing
        /// sender.
        /// </summary>
        private void OnClick(object sender, EventArgs e) {
            if (sender.Equals(toolStripNewFusionVolume)) {
                if (toolStripNewFusionVolume.Tag == null)
                    toolStripNewFusionVolume.Tag = $"{WebInfo.Site}product/Fusion-profile-shapes/";
                this.Start(toolStripNewFusionVolume.Tag.ToString());
                return;
            }
            // The current folder path goes to the AddtoLibrary handler. Files it reports back are
            // appended and selected, but only in the folder view.
            if (sender.Equals(this.AddtoLibraryButton)) {
                if (this.AddtoLibrary == null || this.CurrentDir == null) return;
                var args = new FusionFileEventArgs(this.CurrentDir.Path);
                this.AddtoLibrary(sender, args);
                if (!btnFavorities.Checked)
                    this.AddItems(args.Files, false, true);
                return;
            }
            if (sender.Equals(this.AssignButton)) {
                if (this.mainListView.SelectedItems.Count != 1) {
                    MessageBox.Show(this, "Select one item in the list to assign", "Assign", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                var item = this.mainListView.SelectedItems[0];
                this.ApplyObjectFromGallery(item);

            }
        }

        private void btnExplore_Click(object sender, EventArgs e) {
            this.OpenInWinExplorer();
        }

        /// <summary>
        /// Forgets the selected folder in the ini and the combo, then selects the first remaining
        /// folder, which loads it. When the combo becomes empty, the list is left as it was.
        /// </summary>
        private void btnRemoveDirectory_Click(object sender, EventArgs e) {
            var category = this.CategoryToolStripComboBox.SelectedItem as FusionDir;
            if (category == null) return;
            IniSettings.DelIniSetting(this._iniFile, "Directories", category.Path);
            this.CategoryToolStripComboBox.Items.Remove(this.CategoryToolStripComboBox.SelectedItem);
            if (this.CategoryToolStripComboBox.Items.Count > 0)
                this.CategoryToolStripComboBox.SelectedItem = this.CategoryToolStripComboBox.Items[0];
        }

        /// <summary>
        /// Asks for a folder, adds it to the ini and the combo, and selects it, which loads its
        /// files.
        /// </summary>
        private void btnAddDirectory_Click(object sender, EventArgs e) {
            FolderBrowserDialog folder = new FolderBrowserDialog();
            if (!string.IsNullOrWhiteSpace(CurrentDir?.Path))
                folder.SelectedPath = CurrentDir.Path;
            DialogResult result = folder.ShowDialog(this);
            if (result != DialogResult.OK) return;
            var selectedPath = folder.SelectedPath;

            if (string.IsNullOrWhiteSpace(selectedPath)) return;
            var data = this.GetFusionData(selectedPath + "\\");
            // If the folder's Fusion.xml points to a different models folder, that folder is
            // stored instead. For example, choosing "C:\lib" with models "models" stores
            // "C:\lib\models\".
            if (!AssetPath.IsPathEquals(data.ModelsPath, selectedPath)) {
                selectedPath = data.ModelsPath + "\\";
                data = this.GetFusionData(selectedPath);
            }

            IniSettings.SetIniSetting(this._iniFile, "Directories", selectedPath, String.Empty);


            var displayText = data.DisplayName;

            this.CategoryToolStripComboBox.Items.Add(new FusionDir(selectedPath, displayText));
            this.CategoryToolStripComboBox.SelectedIndex = this.CategoryToolStripComboBox.Items.Count - 1;

            Debug.WriteLine(selectedPath);
        }

        /// <summary>
        /// The button's checked state is flipped here and saved, so the view survives a restart.
        /// </summary>
        private void btnFavorities_Click(object sender, EventArgs e) {
            this.btnFavorities.Checked = !this.btnFavorities.Checked;
            IniSettings.SetIniSetting(this._iniFile, "Preferences", "Favorities", this.btnFavorities.Checked);
            this.NavigateFavorities();
        }
        /// <summary>
        /// Switches the list between the favorites, with the active star icon, and the current
        /// folder.
        /// </summary>
        private void NavigateFavorities() {
            if (this.btnFavorities.Checked) {
                this.btnFavorities.Image = Gallery.Properties.Resources.star_active;
                this.AddItems(this.GetFavoriteItems());
            } else {
                this.btnFavorities.Image = Gallery.Properties.Resources.star;
                this.OnDirChanged();
            }
        }

        /// <summary>
        /// Writes the preferences, folders and favorites to the ini. create skips the window
        /// bounds, for the first run before the form has real bounds.
        /// </summary>
        private void SaveIniFile(bool create) {
            if (!create) {
                // When the window is maximized or minimized, RestoreBounds holds the normal
                // bounds, so those are saved instead.
                var location = WindowState != FormWindowState.Normal ? RestoreBounds.Location : Location;
                var size = WindowState != FormWindowState.Normal ? RestoreBounds.Size : Size;
                IniSettings.SetIniSetting(this._iniFile, "Preferences", "Size", size);
                IniSettings.SetIniSetting(this._iniFile, "Preferences", "Location", location);
            }
            IniSettings.SetIniSetting(this._iniFile, "Preferences", "LockHeightWidth", _lockHeightWidth);
            IniSettings.SetIniSetting(this._iniFile, "Preferences", "ImageSize", this.trackBarSize.Value);
            // The Directories section is rebuilt only when a folder is selected. Each folder is
            // written with a flag that is true just for the current one, and GetLastDirectory uses
            // that flag to reselect it.
            if (CurrentDir != null) {
                IniSettings.DelIniSetting(this._iniFile, "Directories");
                foreach (FusionDir dir in CategoryToolStripComboBox.Items) {
                    IniSettings.SetIniSetting(this._iniFile, "Directories", dir.Path, dir.Equals(CurrentDir));
                }
            }
            // Loads the favorites if they were never read, so the rewrite below does not replace
            // the stored list with nothing.
            this.GetFavoriteItems();
            IniSettings.DelIniSetting(this._iniFile, "Favorites");
            IniSettings.SetIniSettings(this._iniFile, "Favorites", _favorites, true);
        }

        private void Start(string link) {
            try {
                Process.Start(link);
            } catch (Exception e) {
                MessageBox.Show(this, e.Message, Localization.Properties.Resources.Fusion_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Picks the folder to select at startup. With no folders stored, the default data folder
        /// is added, created if needed, along with its matching subfolders, and it is selected.
        /// Otherwise the folder flagged "true" is selected, or the first folder if none is flagged.
        /// </summary>
        private static string GetLastDirectory(IList<string> categoryDirs, IniSettings.IniSection dirs) {
            string selectedPath = null;

            // first use
            if (categoryDirs.Count == 0) {
                var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                var directory = Path.Combine(appDataPath, "Prinotix\\data\\Section\\");
                var subDirectories = new string[] { };
                if (!Directory.Exists(directory)) {
                    try {
                        Directory.CreateDirectory(directory);
                    } catch { }
                } else {
                    subDirectories = Directory.GetDirectories(directory, "Fusion-Profile Shapes*", SearchOption.AllDirectories);
                }
                // categoryDirs is the caller's list, so these additions also become combo entries
                // in FusionForm_Shown.
                categoryDirs.Add(directory);
                foreach (var subDirectory in subDirectories) {
                    categoryDirs.Add(subDirectory);
                }
                selectedPath = directory;
            } else {
                foreach (string key in dirs.Section.Keys) {
                    if (!dirs.Section[key].Equals("true")) continue;
                    selectedPath = key;
                    break;
                }
                if (string.IsNullOrEmpty(selectedPath)) selectedPath = categoryDirs[0];
            }

            return selectedPath;
        }
        private void ToolStripStatusInfo_Click(object sender, EventArgs e) {
            var link = ToolStripStatusInfo.Text;
            this.Start(link);
        }

        private void toolStripNewVersion_Click(object sender, EventArgs e) {
            var link = toolStripNewVersion.Tag?.ToString();
            this.Start(link);
        }

        private void UpdateToolsTrip() {
            ToolStripStatusInfo.Text = WebInfo.Site.TrimEnd('/');
        }
        /// <summary>
        /// Lets a left-button drag on the header move the window. Mouse capture is released and a
        /// caption click is sent to the window. This is skipped when the window is maximized or the
        /// click is a double-click.
        /// </summary>
        private void CaptionMessage(object sender, MouseEventArgs e) {
            if (e.Button != MouseButtons.Left) return;
            User32.ReleaseCapture();
            if (e.Clicks == 1 && WindowState != FormWindowState.Maximized)
                User32.SendMessage(Handle, User32.WM_NCLBUTTONDOWN, User32.HTCAPTION, 0);
        }

        #region Required Methods
        /// <summary>
        /// Disposes the designer container, which owns the context menu and the tooltip.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Creates and lays out all the controls. Each sort menu item's Tag holds the ItemCompare
        /// used by the sort handler. The worker's handlers are wired here. The SetChildIndex calls
        /// leave the list view at index 0, so docking lays it out last and it fills the space left
        /// between the top strip, status strip and bottom panel.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.ToolStripStatusInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripNewVersion = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripNewFusionVolume = new System.Windows.Forms.ToolStripStatusLabel();
            this.Top_toolStrip = new Prinotix.Fusion.ToolStripEx();
            this.btnExplore = new System.Windows.Forms.ToolStripButton();
            this.CategoryToolStripComboBox = new Prinotix.Fusion.ToolStripCombo();
            this.sortToolStripItemsButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.nameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.widthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.heightToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aspectRatioToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.trackBarSize = new Prinotix.Fusion.ToolStripTrackBar();
            this.separator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAddFavorities = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnFavorities = new System.Windows.Forms.ToolStripButton();
            this.btnAddDirectory = new System.Windows.Forms.ToolStripButton();
            this.btnRemoveDirectory = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.ButtoncontextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.addToFavoritesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeFromFavoritesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.updatePreviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mergeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exploreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AddtoLibraryButton = new Prinotix.Sweep.Button();
            this.AssignButton = new Prinotix.Sweep.Button();
            this.BottomPanel = new System.Windows.Forms.Panel();
            this.toolTip1 = new Prinotix.Sweep.ToolTipAdvanced(this.components);
            this.GetInfoThread = new System.ComponentModel.BackgroundWorker();
            this.mainListView = new Prinotix.Forms.Fusion.ListViewEx();
            this.labelVersion = new Label();
            this.HeaderPanel.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.Top_toolStrip.SuspendLayout();
            this.ButtoncontextMenu.SuspendLayout();
            this.BottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // HeaderPanel
            //
            this.HeaderPanel.Padding = new Padding(0, 0, 0, 4);
            this.HeaderPanel.Size = new System.Drawing.Size(775, 95);
            this.HeaderPanel.Controls.Add(this.labelVersion);
            //
            // statusStrip1
            //
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolStripStatusInfo,
            this.toolStripNewVersion,this.toolStripNewFusionVolume});
            this.statusStrip1.Location = new System.Drawing.Point(0, 378);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(775, 22);
            this.statusStrip1.TabIndex = 0;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // ToolStripStatusInfo
            // 
            this.ToolStripStatusInfo.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.ToolStripStatusInfo.LinkColor = System.Drawing.Color.Orange;
            this.ToolStripStatusInfo.Name = "ToolStripStatusInfo";
            this.ToolStripStatusInfo.Size = new System.Drawing.Size(760, 17);
            this.ToolStripStatusInfo.Spring = true;
            this.ToolStripStatusInfo.Text = "toolStripStatusLabel1";
            this.ToolStripStatusInfo.Click += new System.EventHandler(this.ToolStripStatusInfo_Click);
            // 
            // toolStripNewVersion
            // 
            this.toolStripNewVersion.LinkColor = System.Drawing.Color.Orange;
            this.toolStripNewVersion.Name = "toolStripNewVersion";
            this.toolStripNewVersion.Size = new System.Drawing.Size(253, 17);
            this.toolStripNewVersion.Spring = true;
            this.toolStripNewVersion.Text = "New Version Available";
            this.toolStripNewVersion.Visible = false;
            this.toolStripNewVersion.Click += new EventHandler(toolStripNewVersion_Click);
            // 
            // toolStripNewFusionVolume
            // 
            this.toolStripNewFusionVolume.LinkColor = System.Drawing.Color.Orange;
            this.toolStripNewFusionVolume.Name = "toolStripNewFusionVolume";
            this.toolStripNewFusionVolume.Size = new System.Drawing.Size(380, 17);
            this.toolStripNewFusionVolume.Spring = true;
            this.toolStripNewFusionVolume.Text = "Fusion Profile v.2";
            this.toolStripNewFusionVolume.Visible = false;
            // 
            // Top_toolStrip
            // 
            this.Top_toolStrip.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.Top_toolStrip.CanOverflow = false;
            this.Top_toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            this.Top_toolStrip.Items.AddRange(new ToolStripItem[] {
            this.btnExplore,
            this.CategoryToolStripComboBox,
            this.sortToolStripItemsButton,
            this.trackBarSize,
            this.separator2,
            this.btnAddFavorities,
            this.toolStripSeparator3,
            this.btnFavorities,
            this.btnAddDirectory,
            this.btnRemoveDirectory,
            this.toolStripSeparator5});
            this.Top_toolStrip.Location = new System.Drawing.Point(0, 95);
            this.Top_toolStrip.MinimumSize = new System.Drawing.Size(0, 28);
            this.Top_toolStrip.Name = "Top_toolStrip";
            this.Top_toolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.Top_toolStrip.Size = new System.Drawing.Size(775, 28);
            this.Top_toolStrip.Stretch = true;
            this.Top_toolStrip.TabIndex = 0;
            this.Top_toolStrip.Text = "toolStrip1";
            // 
            // btnExplore
            // 
            this.btnExplore.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnExplore.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.btnExplore.Image = global::Prinotix.Fusion.Gallery.Properties.Resources.directory;
            this.btnExplore.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnExplore.Margin = new Padding(1, 1, 2, 2);
            this.btnExplore.Name = "btnExplore";
            this.btnExplore.Size = new System.Drawing.Size(23, 25);
            this.btnExplore.Text = "Explore";
            // 
            // CategoryToolStripComboBox
            // 
            this.CategoryToolStripComboBox.AutoSize = false;
            this.CategoryToolStripComboBox.BackColor = System.Drawing.Color.FromArgb(120, 120, 120);
            this.CategoryToolStripComboBox.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.CategoryToolStripComboBox.Name = "CategoryToolStripComboBox";
            this.CategoryToolStripComboBox.Overflow = ToolStripItemOverflow.Never;
            this.CategoryToolStripComboBox.SelectedIndex = -1;
            this.CategoryToolStripComboBox.SelectedItem = null;
            this.CategoryToolStripComboBox.Size = new System.Drawing.Size(438, 24);
            this.CategoryToolStripComboBox.TabIndex = 0;
            // 
            // sortToolStripItemsButton
            // 
            this.sortToolStripItemsButton.Alignment = ToolStripItemAlignment.Right;
            this.sortToolStripItemsButton.AutoToolTip = false;
            this.sortToolStripItemsButton.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.sortToolStripItemsButton.DropDownItems.AddRange(new ToolStripItem[] {
            this.nameToolStripMenuItem,
            this.widthToolStripMenuItem,
            this.heightToolStripMenuItem,
            this.aspectRatioToolStripMenuItem});
            this.sortToolStripItemsButton.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.sortToolStripItemsButton.Image = Prinotix.Fusion.Gallery.Properties.Resources._04_x_sort;
            this.sortToolStripItemsButton.ImageScaling = ToolStripItemImageScaling.None;
            this.sortToolStripItemsButton.Name = "sortToolStripItemsButton";
            this.sortToolStripItemsButton.Padding = new Padding(2, 0, 2, 0);
            this.sortToolStripItemsButton.Size = new System.Drawing.Size(33, 25);
            // 
            // nameToolStripMenuItem
            // 
            this.nameToolStripMenuItem.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.nameToolStripMenuItem.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.nameToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.nameToolStripMenuItem.Name = "nameToolStripMenuItem";
            this.nameToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
            this.nameToolStripMenuItem.Tag = ItemCompare.Name;
            this.nameToolStripMenuItem.Text = "Name";
            // 
            // widthToolStripMenuItem
            // 
            this.widthToolStripMenuItem.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.widthToolStripMenuItem.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.widthToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.widthToolStripMenuItem.Name = "widthToolStripMenuItem";
            this.widthToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
            this.widthToolStripMenuItem.Tag = ItemCompare.Width;
            this.widthToolStripMenuItem.Text = "Width";
            // 
            // heightToolStripMenuItem
            // 
            this.heightToolStripMenuItem.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.heightToolStripMenuItem.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.heightToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.heightToolStripMenuItem.Name = "heightToolStripMenuItem";
            this.heightToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
            this.heightToolStripMenuItem.Tag = ItemCompare.Height;
            this.heightToolStripMenuItem.Text = "Height";
            // 
            // aspectRatioToolStripMenuItem
            // 
            this.aspectRatioToolStripMenuItem.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.aspectRatioToolStripMenuItem.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.aspectRatioToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.aspectRatioToolStripMenuItem.Name = "aspectRatioToolStripMenuItem";
            this.aspectRatioToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
            this.aspectRatioToolStripMenuItem.Tag = ItemCompare.Aspect;
            this.aspectRatioToolStripMenuItem.Text = "Aspect Ratio";
            // 
            // trackBarSize
            // 
            this.trackBarSize.Alignment = ToolStripItemAlignment.Right;
            this.trackBarSize.AutoSize = false;
            this.trackBarSize.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.trackBarSize.LargeChange = 16;
            this.trackBarSize.Maximum = 256;
            this.trackBarSize.Minimum = 128;
            this.trackBarSize.Name = "trackBarSize";
            this.trackBarSize.Size = new System.Drawing.Size(120, 20);
            this.trackBarSize.SmallChange = 16;
            this.trackBarSize.TabIndex = 0;
            this.trackBarSize.TickFrequency = 16;
            this.trackBarSize.TickStyle = TickStyle.BottomRight;
            this.trackBarSize.Value = 128;
            // 
            // separator2
            // 
            this.separator2.Alignment = ToolStripItemAlignment.Right;
            this.separator2.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.separator2.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.separator2.Margin = new Padding(0, 0, 8, 0);
            this.separator2.Name = "separator2";
            this.separator2.Size = new System.Drawing.Size(6, 28);
            // 
            // btnAddFavorities
            // 
            this.btnAddFavorities.Alignment = ToolStripItemAlignment.Right;
            this.btnAddFavorities.AutoToolTip = false;
            this.btnAddFavorities.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnAddFavorities.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnAddFavorities.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.btnAddFavorities.Image = Prinotix.Fusion.Gallery.Properties.Resources.star_add;
            this.btnAddFavorities.ImageScaling = ToolStripItemImageScaling.None;
            this.btnAddFavorities.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddFavorities.Margin = new Padding(1, 1, 1, 2);
            this.btnAddFavorities.Name = "btnAddFavorities";
            this.btnAddFavorities.Padding = new Padding(2, 0, 2, 0);
            this.btnAddFavorities.Size = new System.Drawing.Size(28, 25);
            this.btnAddFavorities.Text = "Add to Favorites";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Alignment = ToolStripItemAlignment.Right;
            this.toolStripSeparator3.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.toolStripSeparator3.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 28);
            // 
            // btnFavorities
            // 
            this.btnFavorities.Alignment = ToolStripItemAlignment.Right;
            this.btnFavorities.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnFavorities.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnFavorities.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.btnFavorities.Image = Prinotix.Fusion.Gallery.Properties.Resources.star;
            this.btnFavorities.ImageScaling = ToolStripItemImageScaling.None;
            this.btnFavorities.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFavorities.Margin = new Padding(15, 1, 2, 2);
            this.btnFavorities.Name = "btnFavorities";
            this.btnFavorities.Size = new System.Drawing.Size(25, 25);
            this.btnFavorities.Text = "Display Favorites";
            // 
            // btnAddDirectory
            // 
            this.btnAddDirectory.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnAddDirectory.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.btnAddDirectory.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnAddDirectory.Image = Prinotix.Fusion.Gallery.Properties.Resources.add;
            this.btnAddDirectory.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddDirectory.Margin = new Padding(5, 1, 0, 2);
            this.btnAddDirectory.Name = "btnAddDirectory";
            this.btnAddDirectory.Size = new System.Drawing.Size(23, 25);
            this.btnAddDirectory.Text = "Add directory";
            // 
            // btnRemoveDirectory
            // 
            this.btnRemoveDirectory.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnRemoveDirectory.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnRemoveDirectory.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.btnRemoveDirectory.Image = Prinotix.Fusion.Gallery.Properties.Resources.remove;
            this.btnRemoveDirectory.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRemoveDirectory.Margin = new Padding(5, 1, 0, 2);
            this.btnRemoveDirectory.Name = "btnRemoveDirectory";
            this.btnRemoveDirectory.Size = new System.Drawing.Size(23, 25);
            this.btnRemoveDirectory.Text = "Remove directory";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.toolStripSeparator5.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.toolStripSeparator5.Margin = new Padding(2, 0, 0, 0);
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 28);
            // 
            // ButtoncontextMenu
            // 
            this.ButtoncontextMenu.Items.AddRange(new ToolStripItem[] {
            this.addToFavoritesToolStripMenuItem,
            this.removeFromFavoritesToolStripMenuItem,
            this.toolStripSeparator2,
            this.renameToolStripMenuItem,
            this.cutToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.toolStripSeparator4,
            this.updatePreviewToolStripMenuItem,
            this.toolStripSeparator1,
            this.mergeToolStripMenuItem,
            this.exploreToolStripMenuItem,
            this.deleteToolStripMenuItem});
            this.ButtoncontextMenu.Name = "ButtoncontextMenu";
            this.ButtoncontextMenu.ShowImageMargin = false;
            this.ButtoncontextMenu.Size = new System.Drawing.Size(174, 220);
            // 
            // addToFavoritesToolStripMenuItem
            // 
            this.addToFavoritesToolStripMenuItem.Name = "addToFavoritesToolStripMenuItem";
            this.addToFavoritesToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.addToFavoritesToolStripMenuItem.Text = "Add to Favorites";
            // 
            // removeFromFavoritesToolStripMenuItem
            // 
            this.removeFromFavoritesToolStripMenuItem.Name = "removeFromFavoritesToolStripMenuItem";
            this.removeFromFavoritesToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.removeFromFavoritesToolStripMenuItem.Text = "Remove from Favorites";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(170, 6);
            // 
            // renameToolStripMenuItem
            // 
            this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
            this.renameToolStripMenuItem.ShortcutKeys = ((Keys)(Keys.F2));
            this.renameToolStripMenuItem.ShowShortcutKeys = false;
            this.renameToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.renameToolStripMenuItem.Text = "Rename";
            // 
            // cutToolStripMenuItem
            // 
            this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            this.cutToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.cutToolStripMenuItem.Text = "Cut";
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.pasteToolStripMenuItem.Text = "Paste";
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(170, 6);
            // 
            // updatePreviewToolStripMenuItem
            // 
            this.updatePreviewToolStripMenuItem.Name = "updatePreviewToolStripMenuItem";
            this.updatePreviewToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.updatePreviewToolStripMenuItem.Text = "Render/Update Preview";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(170, 6);
            // 
            // mergeToolStripMenuItem
            // 
            this.mergeToolStripMenuItem.Name = "mergeToolStripMenuItem";
            this.mergeToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.mergeToolStripMenuItem.Text = "Merge";
            // 
            // exploreToolStripMenuItem
            // 
            this.exploreToolStripMenuItem.Name = "exploreToolStripMenuItem";
            this.exploreToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.exploreToolStripMenuItem.Text = "Explore";
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
            this.deleteToolStripMenuItem.Text = "Delete";
            // 
            // AddtoLibraryButton
            // 
            this.AddtoLibraryButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            this.AddtoLibraryButton.Location = new System.Drawing.Point(493, 6);
            this.AddtoLibraryButton.Name = "AddtoLibraryButton";
            this.AddtoLibraryButton.Size = new System.Drawing.Size(132, 24);
            this.AddtoLibraryButton.TabIndex = 1;
            this.AddtoLibraryButton.Text = "Add to Library";
            // 
            // AssignButton
            // 
            this.AssignButton.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            this.AssignButton.Location = new System.Drawing.Point(631, 6);
            this.AssignButton.Name = "AssignButton";
            this.AssignButton.Size = new System.Drawing.Size(132, 24);
            this.AssignButton.TabIndex = 2;
            this.AssignButton.Text = "ASSIGN";
            // 
            // BottomPanel
            // 
            this.BottomPanel.Controls.Add(this.AssignButton);
            this.BottomPanel.Controls.Add(this.AddtoLibraryButton);
            this.BottomPanel.Dock = DockStyle.Bottom;
            this.BottomPanel.Location = new System.Drawing.Point(0, 345);
            this.BottomPanel.Name = "BottomPanel";
            this.BottomPanel.Padding = new Padding(0, 10, 10, 0);
            this.BottomPanel.Size = new System.Drawing.Size(775, 38);
            this.BottomPanel.TabIndex = 4;
            // 
            // toolTip1
            // 
            this.toolTip1.BackColor = System.Drawing.Color.FromArgb(220, 220, 220);
            this.toolTip1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.toolTip1.OwnerDraw = true;
            this.toolTip1.UserDraw = false;
            // 
            // GetInfoThread
            // 
            this.GetInfoThread.WorkerSupportsCancellation = true;
            this.GetInfoThread.DoWork += this.GetInfoThread_DoWork;
            this.GetInfoThread.RunWorkerCompleted += this.GetInfoThread_RunWorkerCompleted;
            // 
            // mainListView
            // 
            this.mainListView.BackgroundImageLayout = ImageLayout.Center;
            this.mainListView.BorderStyle = BorderStyle.None;
            this.mainListView.ContextMenuStrip = this.ButtoncontextMenu;
            this.mainListView.Dock = DockStyle.Fill;
            this.mainListView.FullRowSelect = true;
            this.mainListView.GridLines = true;
            this.mainListView.HideSelection = false;
            this.mainListView.LabelEdit = true;
            this.mainListView.Location = new System.Drawing.Point(0, 123);
            this.mainListView.Name = "mainListView";
            this.mainListView.OwnerDraw = true;
            this.mainListView.Size = new System.Drawing.Size(775, 222);
            this.mainListView.Sorting = SortOrder.Ascending;
            this.mainListView.TabIndex = 3;
            this.mainListView.UseCompatibleStateImageBehavior = false;
            // 
            // labelVersion
            //
            this.labelVersion.AutoSize = true;
            this.labelVersion.Dock = DockStyle.Right;
            this.labelVersion.Location = new Point(0, 50);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(920, 15);
            this.labelVersion.TabIndex = 10;
            this.labelVersion.Text = "";
            this.labelVersion.TextAlign = ContentAlignment.BottomRight;
            this.labelVersion.Padding = new Padding(0, 0, 0, 4);

            // 
            // FusionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.ClientSize = new System.Drawing.Size(775, 400);
            this.Controls.Add(this.mainListView);
            this.Controls.Add(this.BottomPanel);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.Top_toolStrip);
            this.ForeColor = System.Drawing.SystemColors.ControlLight;
            this.HeaderPanel.Height = 95;
            this.HeaderPanel.Padding = new Padding(0, 0, 0, 4);
            this.MinimumSize = new System.Drawing.Size(775, 397);
            this.Name = "FusionForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Controls.SetChildIndex(this.Top_toolStrip, 0);
            this.Controls.SetChildIndex(this.statusStrip1, 0);
            this.Controls.SetChildIndex(this.BottomPanel, 0);
            this.Controls.SetChildIndex(this.mainListView, 0);
            this.HeaderPanel.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.Top_toolStrip.ResumeLayout(false);
            this.Top_toolStrip.PerformLayout();
            this.ButtoncontextMenu.ResumeLayout(false);
            this.BottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
