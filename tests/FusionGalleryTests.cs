/*
 * Tests the Fusion gallery form as the host opens it through Program.OpenGallery, driving it with
 * clicks, private handlers reached by reflection, and direct calls to its public lookup methods.
 * xUnit builds a new instance for each test, so the constructor gives every test its own library
 * tree under a fresh temp root and resets the form's static update result. A test writes the ini
 * with WriteIni before calling Open, or calls OpenGallery itself when it only needs the lookups.
 * Answer and Thumbnail read back dialogs and drawn items, and Dispose closes the form, restores
 * the shared icon flag and deletes the root.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ManagedServices;
using Prinotix.Forms.Fusion;
using Prinotix.Fusion;
using Prinotix.Fusion.Settings;
using Prinotix.Sweep;
using Prinotix.Sweep.Settings;
using Xunit;
using ToolStripCombo = Prinotix.Fusion.ToolStripCombo;
using ToolStripTrackBar = Prinotix.Fusion.ToolStripTrackBar;
using XmlUpdate = Prinotix.Fusion.XmlUpdate;

namespace Prinotix.Tests
{
    // The gallery as Program.OpenGallery joins it, driven through its controls and, where no public path
    // exists, its own private handlers. Each test gets a library: Chairs (a, b10, b2; thumbnails a.jpg,
    // b2.jpg), Tables (t1; Fusion.xml: name "My Tables", thumbnails thumbs/*.png), Pack (Fusion.xml: models
    // in Pack/models, p1).
    public class FusionGalleryTests : IDisposable
    {
        /// <summary>
        /// Private instance members, used by F, Call and the reflective OnDrawItem, OnPaint and
        /// OnKeyDown calls.
        /// </summary>
        const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Guid "N" gives 32 hex digits with no dashes, so each instance has its own root holding
        /// the library, the ini and the redirected data folder, all removed by Dispose.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "gallery" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read before any form exists, so Dispose can put this static flag back for the next test.
        /// </summary>
        readonly bool darkIcons = Prinotix.Sweep.Resources.Images.UseDarkIcons; // each MetroForm sets it
        /// <summary>
        /// Null until Open or a test's own OpenGallery; reopening replaces it with the new form.
        /// </summary>
        FusionForm form;

        /// <summary>
        /// The last segment may hold forward slashes, such as "Pack/models", and is combined as
        /// given.
        /// </summary>
        string Lib(string path = "") => Path.Combine(root, "lib", path);
        /// <summary>
        /// Not written until WriteIni or the form's first start; a default Fusion.xml may also be
        /// written in this ini folder.
        /// </summary>
        string Ini => Path.Combine(root, "ini", "Fusion.ini");

        public FusionGalleryTests()
        {
            // Creating "Tables/thumbs" and "Pack/models" creates Tables and Pack as well; "Other"
            // gets no Fusion.xml.
            foreach (var dir in new[] { "Chairs", "Tables/thumbs", "Pack/models", "Other" }) Directory.CreateDirectory(Lib(dir));
            // The models only need to exist; b10 gets no picture, so it is drawn without a
            // thumbnail.
            foreach (var file in new[] { "Chairs/a.max", "Chairs/b10.max", "Chairs/b2.max", "Tables/t1.max", "Pack/models/p1.max" }) File.WriteAllText(Lib(file), "x");
            // Clearly different colours let Thumbnail checks tell the items apart; JPEG is lossy,
            // so tests compare against thresholds rather than exact values.
            Picture("Chairs/a.jpg", Color.Red);
            Picture("Chairs/b2.jpg", Color.Blue);
            Picture("Tables/thumbs/t1.png", Color.Lime);
            // The library name is shown in the combo instead of the folder name, and thumbnails
            // are looked for in thumbs with a .png extension.
            File.WriteAllText(Lib("Tables/Fusion.xml"), "<fusion><library name=\"My Tables\"/><thumbnails path=\"thumbs\" extension=\".png\"/></fusion>");
            // The relative models path makes the Pack entry list the files of Pack/models.
            File.WriteAllText(Lib("Pack/Fusion.xml"), "<fusion><library name=\"Pack\"/><models path=\"models\"/></fusion>");
            // As if the update check had found nothing: the worker then asks no server (job 8's test clears it).
            NewVersion = new XmlUpdate.UpdateVersion();
        }

        /// <summary>
        /// Runs after every test, including those that closed and reopened the form.
        /// </summary>
        public void Dispose()
        {
            // The form is closed before it is disposed, so its close handling, which saves
            // settings to the ini, still runs.
            if (form != null && !form.IsDisposed) form.Close();
            form?.Dispose();
            // Lets the messages queued by closing be handled before the tree they may touch is
            // deleted.
            Dialogs.Pump(50);
            Prinotix.Sweep.Resources.Images.UseDarkIcons = darkIcons;
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Writes a 16×16 picture of one colour, saved as PNG for a .png name and as JPEG
        /// otherwise.
        /// </summary>
        void Picture(string file, Color color)
        {
            using (var bitmap = new Bitmap(16, 16))
            {
                // The Graphics is disposed before Save, so the fill is finished in the bitmap.
                using (var g = Graphics.FromImage(bitmap)) g.Clear(color);
                bitmap.Save(Lib(file), file.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Jpeg);
            }
        }

        // Chairs, Tables and the plain Pack folder, the current one marked "true" as SaveIniFile writes it.
        void WriteIni(string current, params string[] favorites)
        {
            // Only this helper creates the ini folder; the first-start test runs without it.
            Directory.CreateDirectory(Path.GetDirectoryName(Ini));
            // For current "Chairs" and one favourite, this writes "[Directories]", the Chairs path
            // "=true", Tables and Pack "=false", "[Favorites]", then the favourite path followed
            // by "=". The Pack entry is the plain folder, not Pack/models.
            File.WriteAllLines(Ini, new[] { "[Directories]" }.Concat(new[] { "Chairs", "Tables", "Pack" }.Select(d => Lib(d) + "=" + (d == current ? "true" : "false")))
                .Concat(new[] { "[Favorites]" }).Concat(favorites.Select(f => f + "=")));
        }

        /// <summary>
        /// Opens the gallery through the host's own entry point and shows it. The 300 ms pump lets
        /// the load handlers fill the combo and the list before any assertion runs.
        /// </summary>
        void Open()
        {
            form = Prinotix.Host.Program.OpenGallery(Ini, "1.00.00");
            form.Show();
            Dialogs.Pump(300);
        }

        /// <summary>
        /// Setter only; because the field is static, a value set here carries over to later forms
        /// until it is set again.
        /// </summary>
        static XmlUpdate.UpdateVersion NewVersion
        {
            // The null target reaches the static field.
            set => typeof(FusionForm).GetField("NewVersion", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        /// <summary>
        /// GetField returns null for a misspelt name, so a wrong name fails here with a
        /// NullReferenceException.
        /// </summary>
        T F<T>(string field) => (T)typeof(FusionForm).GetField(field, Any).GetValue(form);
        /// <summary>
        /// Calls the private handler directly; anything it throws arrives wrapped in a
        /// TargetInvocationException.
        /// </summary>
        object Call(string method, params object[] args) => typeof(FusionForm).GetMethod(method, Any).Invoke(form, args);
        /// <summary>
        /// Looked up on each use, so after a reopen it follows the new form.
        /// </summary>
        ListViewEx List => F<ListViewEx>("mainListView");
        ToolStripCombo Combo => F<ToolStripCombo>("CategoryToolStripComboBox");
        /// <summary>
        /// Texts in the list's current order, which the sort test depends on.
        /// </summary>
        string[] Names => List.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        /// <summary>
        /// Single fails when no item, or more than one item, has the text.
        /// </summary>
        ListItemWithControls Item(string text) => List.Items.Cast<ListItemWithControls>().Single(i => i.Text == text);
        /// <summary>
        /// Selects exactly the given texts and clears every other item; no arguments clears the
        /// selection.
        /// </summary>
        void Select(params string[] texts) { foreach (ListViewItem item in List.Items) item.Selected = texts.Contains(item.Text); }
        /// <summary>
        /// Hands the handler the context menu as sender and the named item as the clicked one, as a
        /// click on that command would.
        /// </summary>
        void Menu(string item) => Call("ButtoncontextMenu_ItemClicked", F<ContextMenuStrip>("ButtoncontextMenu"), new ToolStripItemClickedEventArgs(F<ToolStripItem>(item)));
        void Click(string button) => F<ToolStripItem>(button).PerformClick();
        /// <summary>
        /// Read from the ini file itself, so it shows what was saved rather than what the form
        /// holds.
        /// </summary>
        string[] Favorites => IniSettings.GetIniSetting(Ini, "Favorites", true);

        // Runs act and answers every dialog it opens, with the button named (else by closing it); gives their captions.
        List<string> Answer(Action act, string button = null)
        {
            // Captions in the order their dialogs were found.
            var captions = new List<string>();
            // A Windows Forms timer ticks through the message queue, so ticks only arrive while
            // act, or a modal dialog it opens, is handling messages.
            using (var timer = new System.Windows.Forms.Timer { Interval = 300 })
            {
                timer.Tick += (s, e) =>
                {
                    // Any visible form other than the gallery counts as the dialog.
                    var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible);
                    if (dialog == null) return;
                    captions.Add(dialog.Text);
                    // Buttons are searched through every nested control; with no name given, or no
                    // button of that text, the dialog is closed instead.
                    var ok = dialog.All().OfType<System.Windows.Forms.Button>().FirstOrDefault(b => b.Text == button);
                    if (ok != null) ok.PerformClick(); else dialog.Close();
                };
                timer.Start();
                // Returns once act is done, by which time every dialog it opened has been
                // answered.
                act();
            }
            return captions;
        }

        // The item as the list draws it: the colour at the middle of its thumbnail.
        Color Thumbnail(string text)
        {
            var item = Item(text);
            // A bitmap the size of the whole list has room for the item at any position within it.
            using (var bitmap = new Bitmap(List.Width, List.Height))
            using (var g = Graphics.FromImage(bitmap))
            {
                // Draws the item with the list's own OnDrawItem onto the offscreen Graphics.
                typeof(ListViewEx).GetMethod("OnDrawItem", Any).Invoke(List, new object[] { new DrawListViewItemEventArgs(g, item, item.Bounds, item.Index, 0) });
                // Reads the middle of the thumbnail, taken as starting 10 px into the item: with
                // ImageSize 128 and bounds at (5, 5), the pixel is (79, 69).
                return bitmap.GetPixel(item.Bounds.X + 10 + List.ImageSize / 2, item.Bounds.Y + List.ImageSize / 2);
            }
        }

        /// <summary>
        /// No WriteIni here, so the gallery starts with neither an ini file nor a library folder.
        /// </summary>
        [Fact]
        public void FirstStartCreatesTheIniAndTheDefaultFolderAndOpensThemedWithEveryPart()
        {
            // The old value is kept so that finally can restore it even if Open throws.
            string share = Path.Combine(root, "share"), before = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", share);
            try { Open(); }
            finally { Environment.SetEnvironmentVariable("XDG_DATA_HOME", before); }

            Assert.True(File.Exists(Ini));
            // The expected folder is written with backslashes and compared as text with the
            // combo's tooltip.
            string folder = Path.Combine(share, "Prinotix\\data\\Section\\");
            Assert.True(Directory.Exists(folder));
            Assert.Equal(folder, Combo.ToolTipText);
            Assert.Equal(Color.FromArgb(76, 76, 76), F<Panel>("HeaderPanel").BackColor);
            Assert.NotNull(F<Panel>("HeaderPanel").BackgroundImage);
            Assert.Equal("1.00.00", F<System.Windows.Forms.Label>("labelVersion").Text);
            Assert.Equal(WebInfo.Site.TrimEnd('/'), F<ToolStripStatusLabel>("ToolStripStatusInfo").Text);
            // Every tool button finds room on the bar beside the combo, which takes the rest.
            Assert.All(F<ToolStrip>("Top_toolStrip").Items.Cast<ToolStripItem>(), i => Assert.Equal(ToolStripItemPlacement.Main, i.Placement));
        }

        [Fact]
        public void LibraryFoldersAreListedWithThumbnailsAddedSwitchedAndRemoved()
        {
            WriteIni("Chairs");
            Open();
            // Tables shows its Fusion.xml name; the other folders show their folder names.
            Assert.Equal(new[] { "Chairs", "My Tables", "Pack" }, Combo.Items.Cast<object>().Select(d => d.ToString()));
            Assert.Equal(new[] { "a", "b10", "b2" }, Names);
            Assert.True(Thumbnail("b2").B > 200 && Thumbnail("b2").R < 60);
            // b10 has no picture, so the middle of its thumbnail area is the list's background
            // colour.
            Assert.Equal(List.BackColor.ToArgb(), Thumbnail("b10").ToArgb());

            Combo.SelectedIndex = 1;
            Assert.Equal(new[] { "t1" }, Names);
            Assert.True(Thumbnail("t1").G > 200);

            // The folder dialog opens on the current folder (plain Pack); its Fusion.xml puts Pack/models in its place.
            Combo.SelectedIndex = 2;
            // Exactly one dialog opens, answered with OK on the folder it starts in.
            Assert.Equal(new[] { "Browse For Folder" }, Answer(() => Click("btnAddDirectory"), "OK"));
            string models = Lib("Pack/models") + "\\";
            // The new entry is appended and selected, so the list now holds four entries, with two
            // of them showing "Pack".
            Assert.Equal(new[] { 3, 4 }, new[] { Combo.SelectedIndex, Combo.Items.Count });
            Assert.Equal("Pack", Combo.Items[3].ToString());
            Assert.Equal(new[] { "p1" }, Names);
            Assert.Contains(models, IniSettings.GetIniSetting(Ini, "Directories", true));

            // Removes the selected new entry; the list then shows Chairs again.
            Click("btnRemoveDirectory");
            Assert.Equal(3, Combo.Items.Count);
            Assert.Equal(new[] { "a", "b10", "b2" }, Names);
            Assert.DoesNotContain(models, IniSettings.GetIniSetting(Ini, "Directories", true));

            // With every folder removed, Add to Library has no folder to add to and does nothing.
            for (int i = 0; i < 3; i++) Click("btnRemoveDirectory");
            // Nothing may be added or listed once the combo is empty.
            F<System.Windows.Forms.Button>("AddtoLibraryButton").PerformClick();
            Assert.Empty(Names);
        }

        [Fact]
        public void FavouritesComeFromStarToolbarAndMenuAndAreShownAndKeptAcrossStarts()
        {
            // Never created, so this favourite refers to a model that is missing.
            string gone = Lib("Chairs") + "\\gone.max";
            WriteIni("Chairs", gone);
            Open();
            var a = Item("a");
            // The first item control is the star, as the Checked assertions below show.
            Call("mainListView_ItemsMenuClick", List, new ItemControlEventArgs(a, a.ItemControls[0]));
            Select("b2");
            Click("btnAddFavorities");
            Select("b10");
            Menu("addToFavoritesToolStripMenuItem");
            Select("a");
            Menu("removeFromFavoritesToolStripMenuItem");
            Assert.Equal(new[] { false, true, true }, new[] { "a", "b10", "b2" }.Select(t => Item(t).ItemControls[0].Checked));
            // The missing entry stays first and the added models follow in the order they were
            // added; a, starred and then removed, is gone.
            Assert.Equal(new[] { gone, Item("b2").Name, Item("b10").Name }, Favorites);
            // The menu draws each of its commands (not only the last one).
            var menu = F<ContextMenuStrip>("ButtoncontextMenu");
            // Showing the menu gives it a layout and a size to paint into.
            menu.Show(List, Point.Empty);
            using (var bitmap = new Bitmap(menu.Width, menu.Height))
            {
                using (var g = Graphics.FromImage(bitmap)) typeof(Control).GetMethod("OnPaint", Any).Invoke(menu, new object[] { new PaintEventArgs(g, menu.ClientRectangle) });
                var row = menu.Items[1].Bounds;
                // More than two distinct colours across the middle of the second command's row
                // shows that more than its background was painted there.
                Assert.True(Enumerable.Range(row.Left, row.Width).Select(x => bitmap.GetPixel(x, row.Y + row.Height / 2)).Distinct().Count() > 2);
            }
            menu.Close();

            Click("btnFavorities");
            Assert.Equal(new[] { "b10", "b2", "gone" }, Names);
            // Only the favourite without a file on disk is marked Missing.
            Assert.Equal(new[] { false, false, true }, Names.Select(t => Item(t).Missing));

            form.Close();
            Open();
            // The favourites view itself is restored from the ini on the next start.
            Assert.True(F<ToolStripButton>("btnFavorities").Checked);
            Assert.Equal(new[] { "b10", "b2", "gone" }, Names);
        }

        [Fact]
        public void SortByNameIsNaturalAndEachClickReversesAndTheSliderSizesTheThumbnails()
        {
            WriteIni("Chairs");
            Open();
            void SortByName() => Call("SortToolStripItemsButton_DropDownItemClicked", F<ToolStripItem>("sortToolStripItemsButton"), new ToolStripItemClickedEventArgs(F<ToolStripItem>("nameToolStripMenuItem")));
            SortByName();
            // The first click sorts descending and the second ascending; natural order puts b2
            // before b10.
            Assert.Equal(new[] { "b10", "b2", "a" }, Names);
            SortByName();
            Assert.Equal(new[] { "a", "b2", "b10" }, Names);
            // An item, and items of one name or size, compare as equal in every column.
            var same = new[] { new ListItemWithControls { Text = "c", Width = 4, Height = 2 }, new ListItemWithControls { Text = "c", Width = 4, Height = 2 } };
            foreach (Prinotix.Fusion.ItemCompare column in Enum.GetValues(typeof(Prinotix.Fusion.ItemCompare)))
            {
                var comparer = new Prinotix.Fusion.ListViewComparer(column, SortOrder.Ascending);
                // Comparing an item with itself, and two items of equal text and size, must give 0
                // for every column.
                Assert.Equal(new[] { 0, 0 }, new[] { comparer.Compare(Item("a"), Item("a")), comparer.Compare(same[0], same[1]) });
            }

            F<ToolStripTrackBar>("trackBarSize").Value = 192;
            Assert.Equal(192, List.ImageSize);
            form.Close();
            // Closing saves the slider value; 0 is only the fallback used when the key is missing.
            Assert.Equal(192, IniSettings.GetIniSettingType(Ini, "Preferences", "ImageSize", 0));
        }

        // Renames as the user does: the list's edit box (inside Mono's item area), the typed label, Enter.
        void Rename(string text, string label)
        {
            Item(text).BeginEdit();
            // The edit box belongs to this private Mono control, not to the ListView itself.
            var items = (Control)typeof(ListView).GetField("item_control", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(List);
            var box = items.Controls.OfType<TextBox>().Single(b => b.Visible);
            box.Text = label;
            // Enter through the box's own OnKeyDown commits the label as a user would.
            typeof(Control).GetMethod("OnKeyDown", Any).Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
        }

        [Fact]
        public void RenameCutPasteAndDeleteWorkOnTheFilesTheirThumbnailsAndFavourites()
        {
            WriteIni("Chairs");
            Open();
            Rename("a", "seat");
            // Renaming moves the thumbnail together with the model.
            Assert.True(File.Exists(Lib("Chairs/seat.max")) && File.Exists(Lib("Chairs/seat.jpg")));
            Assert.False(File.Exists(Lib("Chairs/a.max")) || File.Exists(Lib("Chairs/a.jpg")));
            Rename("b2", "  ");
            // A blank label is refused and b2 keeps its name; the names are sorted because the
            // list order may change after a rename.
            Assert.Equal(new[] { "b10", "b2", "seat" }, Names.OrderBy(n => n));

            Select("b2");
            Menu("cutToolStripMenuItem");
            Combo.SelectedIndex = 1;
            Menu("pasteToolStripMenuItem");
            // The cut model appears in the Tables folder it was pasted into.
            Assert.Equal(new[] { "b2", "t1" }, Names);
            // Copied, with the thumbnail named as the Tables folder's Fusion.xml says.
            Assert.True(File.Exists(Lib("Chairs/b2.max")) && File.Exists(Lib("Tables/b2.max")) && File.Exists(Lib("Tables/thumbs/b2.png")));

            Select("b2");
            Click("btnAddFavorities");
            Menu("deleteToolStripMenuItem");
            Assert.Equal(new[] { "t1" }, Names);
            // Deleting removes the model, its thumbnail and its favourite entry.
            Assert.False(File.Exists(Lib("Tables/b2.max")) || File.Exists(Lib("Tables/thumbs/b2.png")));
            Assert.Empty(Favorites);

            // Tables keeps its thumbnails in thumbs/ (Fusion.xml): the renamed model's picture stays there.
            Rename("t1", "desk");
            Assert.True(File.Exists(Lib("Tables/thumbs/desk.png")) && !File.Exists(Lib("Tables/desk.png")));
            // The renamed item still draws its green thumbnail.
            Assert.True(Thumbnail("desk").G > 200);

            // A pasted model whose name begins another's ("seat" of "seat2") is listed beside it.
            Rename("desk", "seat2");
            // Back in Chairs, seat is cut and pasted into Tables, which now holds seat2.
            Combo.SelectedIndex = 0;
            Select("seat");
            Menu("cutToolStripMenuItem");
            Combo.SelectedIndex = 1;
            Menu("pasteToolStripMenuItem");
            Assert.Equal(new[] { "seat", "seat2" }, Names.OrderBy(n => n));
        }

        [Fact]
        public void MergeAssignDoubleClickAndAddToLibraryReachTheHost()
        {
            WriteIni("Chairs");
            Open();
            var clicked = new List<string>();
            // Each host request is recorded with the path of its model.
            form.FusionClick += (s, e) => clicked.Add(e.Path);
            Select("b2");
            Menu("mergeToolStripMenuItem");
            // The model path is quoted in the script with each backslash doubled.
            Assert.Equal("mergeMAXFile \"" + Item("b2").Name.Replace("\\", "\\\\") + "\" #useSceneMtlDups #mergeDups #select #noRedraw quiet:true;", MaxscriptSDK.Scripts.Last());

            Select();
            // With nothing selected, Assign shows a dialog captioned "Assign" and does not raise
            // FusionClick.
            Assert.Equal(new[] { "Assign" }, Answer(() => F<System.Windows.Forms.Button>("AssignButton").PerformClick()));
            Assert.Empty(clicked);
            Select("b2");
            F<System.Windows.Forms.Button>("AssignButton").PerformClick();
            var bounds = Item("a").Bounds;
            // A double-click 30 px inside a's bounds lands on a, so its path follows b2's.
            Call("mainListView_MouseDoubleClick", List, new MouseEventArgs(MouseButtons.Left, 2, bounds.X + 30, bounds.Y + 30, 0));
            Assert.Equal(new[] { Item("b2").Name, Item("a").Name }, clicked);

            Select();
            F<System.Windows.Forms.Button>("AddtoLibraryButton").PerformClick();
            // The new model is the only selected item, its name is the new file, and the list
            // grows from three items to four.
            var added = List.SelectedItems.Cast<ListViewItem>().Single();
            Assert.StartsWith("Object_", added.Text);
            Assert.True(File.Exists(added.Name));
            Assert.Equal(4, List.Items.Count);
        }

        [Fact]
        public void SizePositionFolderAndPreferencesAreSavedOnCloseAndRestored()
        {
            WriteIni("Chairs");
            Open();
            // The size, position, folder and slider are all saved when the form closes and read
            // back on the next Open.
            form.Size = new Size(900, 600);
            form.Location = new Point(40, 50);
            Combo.SelectedIndex = 1;
            F<ToolStripTrackBar>("trackBarSize").Value = 160;
            form.Close();

            Open();
            Assert.Equal(new Size(900, 600), form.Size);
            Assert.Equal(new Point(40, 50), form.Location);
            Assert.Equal("My Tables", Combo.SelectedItem.ToString());
            Assert.Equal(new[] { "t1" }, Names);
            Assert.Equal(160, List.ImageSize);
        }

        [Fact]
        public void OnLoadTheUpdateWorkerShowsANewVersionAndNewProfilesFromTheServer()
        {
            WriteIni("Chairs");
            // Protocol is static, so the finally block restores it for later tests.
            string protocol = WebInfo.Protocol;
            using (var web = WebStandIn.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/WebServer/updates")))
            try
            {
                WebInfo.Protocol = "http";
                // With null, the update worker queries the server instead of keeping the empty
                // result set by the constructor.
                NewVersion = null;
                Open();
                // Waits up to 20 s for the worker to finish and the new-version item to appear.
                Dialogs.Pump(20000, () => !F<BackgroundWorker>("GetInfoThread").IsBusy && F<ToolStripItem>("toolStripNewVersion").Visible);
                Assert.Contains(web.Lines, line => line.StartsWith("POST http://vendor.example/content/plugins/download/check-updates-2021.php"));
            }
            finally
            {
                WebInfo.Protocol = protocol;
            }
            var version = F<ToolStripItem>("toolStripNewVersion");
            var volume = F<ToolStripItem>("toolStripNewFusionVolume");
            Assert.True(version.Visible && volume.Visible);
            Assert.Equal("http://vendor.example/content/product-info.php?product=89", version.Tag);
            Assert.Equal("Get new profiles", volume.Text);
            Assert.Equal("http://vendor.example/content/product-info.php?product=FusionProfileShapes&volume=2", volume.Tag);
        }

        [Fact]
        public void TheHostsCallsForAModelFollowItsFusionXml()
        {
            Directory.CreateDirectory(Lib("Set"));
            // Absolute models path, a material template built from the renderer and file name, an
            // ignore list, and maps and thumbnails folders.
            File.WriteAllText(Lib("Set/Fusion.xml"), "<fusion><library name=\"Set\" description=\"Desc\"/><models path=\"" + Lib("Abs") +
                "\"/><material path=\"mat/${renderer}_${filename}\" name=\"${filename}_mtl\" ignore=\"_v2, _hi\"/><maps path=\"maps2\"/><thumbnails path=\"thumbs\" extension=\".png\"/></fusion>");
            // Never shown; only the public lookups are called.
            form = Prinotix.Host.Program.OpenGallery(Ini, "1.00.00");
            string file = Lib("Set/chair_v2_hi.max");
            var data = form.GetFusionData(file);
            Assert.Equal(new[] { "Set", "Desc", Lib("Abs") }, new[] { data.DisplayName, data.Description, data.ModelsPath });
            Assert.Equal(Lib("Set/thumbs/chair_v2_hi.png"), form.GetImageFileName(file));
            Assert.Equal(Lib("Set/mat/VRay_chair_v2_hi.mat"), form.GetMatlibFile(file, "VRay"));
            // "_v2" and "_hi" from the ignore list are removed from "chair_v2_hi" before "_mtl" is
            // appended, whereas the matlib path keeps the full name.
            Assert.Equal("chair_mtl", form.GetMatName(file));
            Assert.Equal(Lib("Set/maps2"), form.GetMapsPath(file));
            // Without a material element the .mat beside the model is used.
            Assert.Equal(Lib("Tables/t1.mat"), form.GetMatlibFile(Lib("Tables/t1.max"), "VRay"));
        }

        [Fact]
        public void FusionXmlIsTheFoldersOrItsParentsElseADefaultWrittenBesideTheIni()
        {
            Directory.CreateDirectory(Lib("Pack/Sub"));
            form = Prinotix.Host.Program.OpenGallery(Ini, "1.00.00");
            Assert.Equal(Lib("Pack/Fusion.xml"), form.GetFusionData(Lib("Pack/x.max")).xmlFile);
            var parent = form.GetFusionData(Lib("Pack/Sub/x.max"));
            // Sub has no Fusion.xml of its own, so Pack's file is used and its relative models
            // path is resolved from Sub.
            Assert.Equal(new[] { Lib("Pack/Fusion.xml"), Lib("Pack/Sub/models") }, new[] { parent.xmlFile, parent.ModelsPath });

            string file = Lib("Other/z.max"), xml = Path.Combine(root, "ini", "Fusion.xml");
            var data = form.GetFusionData(file);
            Assert.True(File.Exists(xml));
            // Other and its parents hold no Fusion.xml, so a default one is written beside the
            // ini, with an empty name and the model's own folder as models path.
            Assert.Equal(new[] { xml, "", Lib("Other") }, new[] { data.xmlFile, data.DisplayName, data.ModelsPath });
            Assert.Equal(Lib("Other/matlibs/Corona.mat"), form.GetMatlibFile(file, "Corona"));
            Assert.Equal(Lib("Other/z.mat"), form.GetMatName(file));
            Assert.Equal(Lib("Other/maps"), form.GetMapsPath(file));
            Assert.Equal(Lib("Other/z.jpg"), form.GetImageFileName(file));
        }

        [Fact]
        public void IniSettingsWritesABoolAsTheFormReadsIt()
        {
            IniSettings.SetIniSetting(Ini, "Preferences", "Favorities", true);
            IniSettings.SetIniSetting(Ini, "Directories", Lib("Chairs"), false);
            // A bool is stored as lowercase "true", which the typed reader turns back into true.
            Assert.Contains("Favorities=true", File.ReadAllLines(Ini));
            Assert.True(IniSettings.GetIniSettingType(Ini, "Preferences", "Favorities", false));
            Assert.Equal("false", IniSettings.GetSection(Ini, "Directories").Section[Lib("Chairs")]);
        }

        [Fact]
        public void ALinkThatCannotBeOpenedShowsTheErrorInsteadOfEndingTheGallery()
        {
            WriteIni("Chairs");
            Open();
            var captions = Answer(() => Click("ToolStripStatusInfo"));
            // At least one dialog must appear, and each must carry the error caption, while the
            // gallery stays open for Dispose.
            Assert.NotEmpty(captions);
            Assert.All(captions, c => Assert.Equal(Prinotix.Fusion.Localization.Properties.Resources.Fusion_Error, c));
        }

        [Fact]
        public void AMissingFavouriteCannotBeRenamedAndDeletingItOnlyDropsTheFavourite()
        {
            string gone = Lib("Chairs") + "\\gone.max";
            WriteIni("Chairs", gone);
            Open();
            Click("btnFavorities");
            var edit = new LabelEditEventArgs(0);
            Call("MainListView_BeforeLabelEdit", List, edit);
            // The first item in the favourites view is the missing file, and its label edit is
            // cancelled.
            Assert.True(edit.CancelEdit);
            Select("gone");
            Menu("deleteToolStripMenuItem");
            Assert.Empty(Names);
            Assert.Empty(Favorites);
            // Only the favourite entry is dropped; all three models in Chairs remain on disk.
            Assert.Equal(3, Directory.GetFiles(Lib("Chairs"), "*.max").Length);
        }
    }
}
