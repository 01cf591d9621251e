/*
 * Tests the example form and single controls and helpers of the library: spinner, track bar, tabs,
 * label painting, split container arrows, pan-zoom wheel steps, zip packing and cancelling, the
 * cached existence check, new folder names, message box settings, registry lookups, share mapping,
 * tool strip items and a combo box. Each test instance makes its own temporary folder in the
 * constructor, and xUnit's call to Dispose deletes it with everything in it. Reflection reaches
 * non-public members such as WndProc, private fields of Zip and FileEx, a private method of Shares
 * and an internal type, so the code runs without a real user.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Ionic.Zip;
using Microsoft.Win32;
using Prinotix.Fusion;
using Prinotix.Host;
using Prinotix.Sweep;
using Prinotix.Sweep.IO;
using Xunit;
using ToolStripCombo = Prinotix.Sweep.ToolStripCombo;
using ToolStripTrackBar = Prinotix.Sweep.ToolStripTrackBar;

namespace Prinotix.Tests
{
    public class ControlsTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance keeps the folders of different tests and runs apart.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "prx-controls-" + Guid.NewGuid().ToString("N"));

        public ControlsTests() => Directory.CreateDirectory(_dir);

        /// <summary>
        /// The recursive delete removes everything a test made, and it throws if a file there is
        /// still open.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);


        [Fact]
        public void ExampleFormBuildsShowsItsControlsAndCloses()
        {
            // The example is built over the test's temporary folder.
            var form = ControlsExample.Build(_dir);
            form.Show();
            Application.DoEvents();
            // MetroForm switches the shared icon set; other tests expect the light one.
            Prinotix.Sweep.Resources.Images.UseDarkIcons = false;
            Assert.IsAssignableFrom<MetroForm>(form);
            // These counts pin the example's layout: three tab pages, one split container, one
            // pan-zoom box and three items on the first tool strip.
            Assert.Equal(3, form.All().OfType<FlatTabControl>().Single().TabPages.Count);
            Assert.Single(form.All().OfType<SplitContainerAdvanced>());
            Assert.Single(form.All().OfType<PanZoomPictureBox>());
            Assert.Equal(3, form.All().OfType<ToolStrip>().First().Items.Count);
            form.Close();
            // Closing a shown modeless form disposes it.
            Assert.True(form.IsDisposed);
        }

        // A left click as the window system sends it: the pointer moves there, the button goes down and up.
        static void Click(Control control, Point point)
        {
            // The real pointer is placed on the point first, so the cursor agrees with where the
            // messages say the click is.
            Cursor.Position = control.PointToScreen(point);
            Application.DoEvents();
            // WndProc is protected, so it is found by reflection on Control. Invoking a virtual
            // method through reflection still runs the control's own override.
            var wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (int msg in new[] { 0x201, 0x202 })
                wndProc.Invoke(control, new object[] { Message.Create(control.Handle, msg, (IntPtr)(msg == 0x201 ? 1 : 0), (IntPtr)(point.Y << 16 | point.X)) });
        }

        // The example's controls that Mono's Windows Forms tripped up: each is used once as a user would.
        [Fact]
        public void ExampleSpinnerStepsTrackBarAndTabsTakeClicksGridPaintsAndPresetsKeepTheirWidth()
        {
            // The form is built outside the error check so that finally can close it even if the
            // block fails.
            var form = ControlsExample.Build(_dir);
            try
            {
                Assert.Empty(Dialogs.ThreadErrors(() =>
                {
                    form.Show();
                    Application.DoEvents();
                    // The shared icon set goes back to light right after showing, as in the test
                    // above.
                    Prinotix.Sweep.Resources.Images.UseDarkIcons = false;
                    var spinner = form.All().OfType<DotnetMaxSpinner>().First();
                    spinner.UpButton();
                    // The test expects the value 26 after one step up from the example's setting.
                    Assert.Equal(26, spinner.Value);

                    // Several track bars exist, and the one with Maximum 100 is picked.
                    var track = form.All().OfType<Prinotix.Sweep.TrackBar>().Single(t => t.Maximum == 100);
                    int changed = -1;
                    track.ValueChanged += (s, e) => changed = track.Value;
                    // x lies 80% of the way across the track, less 8 pixels at each end: with a
                    // width of 216 it is 8 + 200 * 8 / 10 = 168. The range check allows two units
                    // either way around 80.
                    Click(track, new Point(8 + (track.Width - 16) * 8 / 10, track.Height / 2));
                    Assert.InRange(track.Value, 78, 82);
                    // ValueChanged must have fired and carried the final value.
                    Assert.Equal(track.Value, changed);
                    // One wheel notch over the focused track bar moves it one small step.
                    int before = track.Value;
                    track.Focus();
                    // The high word of wParam carries the wheel delta of 120 and lParam is zero.
                    typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(track, new object[] { Message.Create(track.Handle, 0x20A, (IntPtr)(120 << 16), IntPtr.Zero) });
                    Assert.Equal(before + track.SmallChange, track.Value);

                    var tabs = form.All().OfType<FlatTabControl>().Single();
                    // The test expects a click five sixths of the way across, 5 pixels down, to
                    // select index 2, the last of the three pages.
                    Click(tabs, new Point(tabs.Width * 5 / 6, 5));
                    Assert.Equal(2, tabs.SelectedIndex);
                    // The grid is repainted and messages are pumped, so a failure while painting
                    // would show up as a collected error.
                    form.All().OfType<Prinotix.Sweep.ScrollControls.ScrollDataGridView>().Single().Refresh();
                    Dialogs.Pump(100);

                    // The first tool strip holds exactly one split button, which opens the
                    // presets.
                    var presets = form.All().OfType<ToolStrip>().First().Items.OfType<Prinotix.Sweep.ToolStripSplitButtonEx>().Single();
                    int resizes = 0;
                    // A width that never settles is stopped by closing the drop-down; else the pump never ends.
                    presets.DropDown.SizeChanged += (s, e) => { if (++resizes == 100) presets.DropDown.Close(); };
                    presets.PerformClick();
                    Dialogs.Pump(300);
                    // After opening, the drop-down must be visible and have resized at most ten
                    // times, which shows its width settled.
                    Assert.True(presets.DropDown.Visible);
                    Assert.InRange(resizes, 0, 10);
                    presets.DropDown.Close();
                }));
            }
            finally
            {
                // The form is closed even when the block fails, so no window outlives the test.
                form.Close();
            }
        }

        /// <summary>
        /// Exposes OnPaint so the label can be drawn into a bitmap without a window.
        /// </summary>
        sealed class PaintedLabel : Prinotix.Sweep.Label
        {
            public void PaintOn(Graphics g) => OnPaint(new PaintEventArgs(g, ClientRectangle));
        }

        [Theory]
        [InlineData(ContentAlignment.TopRight)]
        [InlineData(ContentAlignment.MiddleRight)]
        [InlineData(ContentAlignment.BottomRight)]
        public void LabelTextAlignedRightWithItsImageEndsJustLeftOfTheImage(ContentAlignment align)
        {
            // The text and the 40-pixel image share one right-side alignment, so both compete for
            // the right edge.
            using (var label = new PaintedLabel { Size = new Size(300, 30), Text = "Units", Image = new Bitmap(40, 16),
                TextAlign = align, ImageAlign = align, BackColor = Color.White, ForeColor = Color.Black })
            using (var bitmap = new Bitmap(300, 30))
            {
                using (var g = Graphics.FromImage(bitmap))
                    label.PaintOn(g);
                // right is the largest column holding a pixel whose red part is below 128, taken
                // as the end of the black text.
                int right = Enumerable.Range(0, 300).Where(x => Enumerable.Range(0, 30).Any(y => bitmap.GetPixel(x, y).R < 128)).Max();
                // The text must end within 12 pixels to the left of the image at the right edge,
                // between 248 and 260.
                Assert.InRange(right, 300 - 40 - 12, 300 - 40);
            }
        }

        sealed class Split : SplitContainerAdvanced
        {
            // Comes in from outside onto the arrow (the hover sets the hit flag), then clicks it.
            public void ClickArrow()
            {
                // The point 9 pixels in from the right end and halfway down the splitter bar is
                // where the arrow is clicked.
                var r = SplitterRectangle;
                OnMouseLeave(EventArgs.Empty);
                var e = new MouseEventArgs(MouseButtons.Left, 1, r.Right - 9, r.Top + r.Height / 2, 0);
                OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, e.X, e.Y, 0));
                OnMouseClick(e);
                // Refresh paints at once, so the next step sees the new state.
                Refresh();
            }
        }

        [Fact]
        public void SplitContainerArrowClosesTheFixedPanelAndReopensItWhereItWas()
        {
            // Horizontal orientation stacks the panels. The bar sits at 200 of 300, Panel2 is
            // fixed and the arrow is on Panel1's side.
            var split = new Split { Orientation = Orientation.Horizontal, Size = new Size(400, 300), SplitterDistance = 200, FixedPanel = FixedPanel.Panel2, ButtonsStyle = SplitContainerAdvanced.SplitStyle.Panel1Button };
            var states = new List<State>();
            // Each close and open is recorded in order.
            split.ChangeState += (s, e) => states.Add(e.State);
            using (var form = new Form { ClientSize = new Size(400, 300) })
            {
                form.Controls.Add(split);
                form.Show();
                split.Refresh();
                split.ClickArrow();
                Assert.True(split.Panel2Closed);
                split.ClickArrow();
                Assert.False(split.Panel2Closed);
                Assert.Equal(200, split.SplitterDistance);
                // The first arrow click closes Panel2 and the second reopens it with the bar back
                // at 200, and exactly one Close and one Open were raised.
                Assert.Equal("Close Open", string.Join(" ", states));
                // Unfixed, and with Panel2 fixed but Panel1 closed by its own arrow, the bar comes back where it was too.
                split.FixedPanel = FixedPanel.None;
                split.ClickArrow();
                Assert.True(split.Panel2Closed);
                split.ClickArrow();
                Assert.Equal(200, split.SplitterDistance);
                form.Controls.Remove(split);
                // A new container with the arrow on Panel2's side, so its first click closes
                // Panel1 instead.
                split = new Split { Orientation = Orientation.Horizontal, Size = new Size(400, 300), SplitterDistance = 200, FixedPanel = FixedPanel.Panel2, ButtonsStyle = SplitContainerAdvanced.SplitStyle.Panel2Button };
                form.Controls.Add(split);
                split.Refresh();
                split.ClickArrow();
                Assert.True(split.Panel1Closed);
                split.ClickArrow();
                // Reopening Panel1 also restores the bar to 200.
                Assert.Equal(200, split.SplitterDistance);
            }
        }

        [Fact]
        public void SplitContainerPaintsADarkStandardBarAndAFixedVerticalCaption()
        {
            // A dark back color with the standard style is painted first.
            var split = new SplitContainerAdvanced { Size = new Size(400, 300), FlatStyle = FlatStyle.Standard, BackColor = Color.FromArgb(40, 40, 40) };
            Assert.Empty(Dialogs.ThreadErrors(() =>
            {
                using (var form = new Form { ClientSize = new Size(400, 300) })
                {
                    form.Controls.Add(split);
                    form.Show();
                    split.Refresh();
                    // The switch to flat, the fixed splitter and the caption make the second paint
                    // draw the caption, and no error may be collected from either paint.
                    split.FlatStyle = FlatStyle.Flat;
                    split.IsSplitterFixed = true;
                    split.Text = "Details";
                    split.Refresh();
                }
            }));
        }

        [Fact]
        public void FusionScrollControlTakesAnEnabledChangeBeforeItsListHasAParent()
        {
            using (var list = new ListView())
            {
                // The type is looked up by name in the same assembly as SplitContainerAdvanced and
                // built through its non-public constructor with the list and a border style.
                var type = typeof(SplitContainerAdvanced).Assembly.GetType("Prinotix.Fusion.ScrollControls.ScrollControl");
                Activator.CreateInstance(type, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { list, BorderStyle.None }, null);
                // The list still has no parent when it is disabled, and the change must stick.
                list.Enabled = false;
                Assert.False(list.Enabled);
            }
        }

        sealed class Box : PanZoomPictureBox
        {
            /// <summary>
            /// Exposes OnMouseWheel so wheel deltas can be fed directly.
            /// </summary>
            public void Wheel(int delta) => OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta));
        }

        [Fact]
        public void PanZoomWheelStepsTheZoomFinerBelowOneAndNeverBelowZero()
        {
            var box = new Box { Size = new Size(200, 100), Image = new Bitmap(20, 20) };
            var zooms = new List<double>();
            // Zooms are rounded to three decimals so the expected list can hold exact literals.
            box.ZoomChanged += (s, e) => zooms.Add(Math.Round(e.Zoom, 3));
            using (var form = new Form())
            {
                form.Controls.Add(box);
                form.Show();
                // Trace: from 1 one notch up gives 1.15. UpdateZoom(1) records nothing and resets
                // to 1. Down gives 0.85, then below one the step is 0.025: 0.825, then back up to
                // 0.85.
                box.Wheel(120);
                box.UpdateZoom(1);
                box.Wheel(-120);
                box.Wheel(-120);
                box.Wheel(120);
                // Twice the height the handle was made with doubles the step.
                box.Height = 200;
                // At double height the finer step is 0.05: 0.85 + 0.05 = 0.9.
                box.Wheel(120);
                box.UpdateZoom(0.01);
                // From 0.01 a 0.05 step would go below zero, so the zoom stops at 0.
                box.Wheel(-120);

                // A picture loaded from a file location repaints the box.
                string file = Path.Combine(_dir, "picture.png");
                using (var picture = new Bitmap(30, 30)) picture.Save(file);
                int invalidated = 0;
                box.Invalidated += (s, e) => invalidated++;
                // A file URI is given as the location, and the test expects exactly one
                // invalidation from it by the next line.
                box.ImageLocation = new Uri(file).AbsoluteUri;
                Assert.Equal(1, invalidated);
            }
            Assert.Equal(new[] { 1.15, 0.85, 0.825, 0.85, 0.9, 0 }, zooms);
            // Closing the form releases the box as well.
            Assert.True(box.IsDisposed);
        }

        [Fact]
        public void ZipPacksTheFolderWithItsSubfoldersShowingProgressAndLeavesOutExcludedFiles()
        {
            string src = Path.Combine(_dir, "src"), zipFile = Path.Combine(_dir, "out.zip");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "a.txt"), "a");
            File.WriteAllText(Path.Combine(src, "sub", "b.txt"), "b");
            File.WriteAllText(Path.Combine(src, "c.tmp"), "c");
            var zip = new Zip(zipFile, true);
            int reports = 0;
            zip.ReportProgress += (s, e) => reports++;
            // The exclusion is a regular expression: \.tmp$ drops only c.tmp.
            zip.CompressFolder(src, false, @"\.tmp$");
            Assert.Equal(DialogResult.OK, zip.Result);
            Assert.True(reports > 0);
            // No progress form may be left open after packing.
            Assert.Empty(Application.OpenForms.OfType<ZipProgressForm>());
            using (var archive = ZipFile.Read(zipFile))
                Assert.Equal(new[] { "a.txt", "sub/b.txt" }, archive.EntryFileNames.OrderBy(n => n));

            // An empty (or wholly excluded) folder and a missing one make no archive.
            var empty = new Zip(zipFile);
            // "." matches every name, so every file is excluded.
            empty.CompressFolder(src, false, ".");
            Assert.Equal(DialogResult.Abort, empty.Result);
            // out.zip from the first run is gone afterwards, so no archive is left at that path.
            Assert.False(File.Exists(zipFile));
        }

        [Fact]
        public void ZipCancelledOnItsProgressFormKeepsTheSourceFolderItWasToDelete()
        {
            string src = Path.Combine(_dir, "src"), zipFile = Path.Combine(_dir, "out.zip");
            Directory.CreateDirectory(src);
            File.WriteAllText(Path.Combine(src, "a.txt"), "a");
            File.WriteAllText(Path.Combine(src, "b.txt"), "b");
            var zip = new Zip(zipFile, true);
            // The progress form and the worker are private fields read by reflection, so the test
            // can press the form's button and wait on the worker.
            var form = (Form)typeof(Zip).GetField("zipForm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(zip);
            var worker = (System.ComponentModel.BackgroundWorker)typeof(Zip).GetField("ZipWorker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(zip);
            // The user presses Cancel while the first file is reported.
            zip.ReportProgress += (s, e) => { if (e.Complete == 1) form.Invoke((Action)(() => form.Find<System.Windows.Forms.Button>("button1").PerformClick())); };
            // The second argument is true, and the test checks that the folder survives the
            // cancel.
            zip.CompressFolder(src, true);
            Dialogs.Pump(5000, () => !worker.IsBusy);
            Assert.False(worker.IsBusy);
            Assert.False(File.Exists(zipFile));
            // b.txt is still in the source folder after the cancel.
            Assert.True(File.Exists(Path.Combine(src, "b.txt")));
        }

        [Fact]
        public void FileExistsSeesAFolderMadeAfterItWasFoundMissingOnceFiveSecondsHavePassed()
        {
            string later = Path.Combine(_dir, "later", "a.txt"), other = Path.Combine(_dir, "b.txt");
            File.WriteAllText(other, "b");
            // A static int timestamp. Subtracting ms from it makes the last check look that many
            // milliseconds older without sleeping.
            var stamp = typeof(FileEx).GetField("lastLocalDirectoryCheckTime", BindingFlags.NonPublic | BindingFlags.Static);
            Action<int> pass = ms => stamp.SetValue(null, (int)stamp.GetValue(null) - ms);
            // The first check finds the folder of later missing.
            Assert.False(FileEx.Exists(later));
            // Other paths are checked meanwhile: 4 s pass, then 2 s more.
            pass(4000);
            // The check of another path must not restart the wait. After 4000 + 2000 = 6000 ms,
            // more than five seconds, the folder is looked at again.
            Assert.True(FileEx.Exists(other));
            Directory.CreateDirectory(Path.GetDirectoryName(later));
            // The folder and the file are made only after the miss.
            File.WriteAllText(later, "a");
            pass(2000);
            Assert.True(FileEx.Exists(later));
        }

        [Fact]
        public void MakeNewFolderTakesTheNextFreeName()
        {
            // The first call takes "New folder". With that folder now present, the second call
            // takes "New folder(1)", with no space before the number.
            Assert.Equal(Path.Combine(_dir, "New folder"), DirectoryEx.MakeNewFolder(_dir));
            Assert.Equal(Path.Combine(_dir, "New folder(1)"), DirectoryEx.MakeNewFolder(_dir));
            Assert.True(Directory.Exists(Path.Combine(_dir, "New folder(1)")));
        }

        [Fact]
        public void MessageBoxTimeoutTextTakesAOneArgumentFormatAndKeepsTheOldOneOnABadFormat()
        {
            using (var box = new MessageBoxEx(MessageBoxButtons.OKCancel, 5))
            {
                box.TimeoutTextFormat = "Closes in {0} s.";
                // The format must take exactly one argument. A format with {1} throws and leaves
                // the earlier value in place.
                Assert.Throws<FormatException>(() => box.TimeoutTextFormat = "{0} of {1}");
                Assert.Equal("Closes in {0} s.", box.TimeoutTextFormat);
                // A negative timeout is rejected.
                Assert.Throws<ArgumentOutOfRangeException>(() => box.Timeout = -1);
            }
        }

        [Fact]
        public void MessageBoxKeepsItsCaptionsAndButtonFittingWhenAnotherIsMadeAndItsOwnerWithOptions()
        {
            using (var first = new MessageBoxEx { Yes = "Keep", FitButtons = true })
            using (new MessageBoxEx(MessageBoxButtons.OK, 0))
            {
                // Making a second box must not reset the first box's caption or FitButtons, so
                // these settings are kept per instance.
                Assert.Equal("Keep", first.Yes);
                Assert.True(first.FitButtons);
            }
            using (var owner = new Form())
            using (var box = new MessageBoxEx(MessageBoxButtons.OKCancel, 0) { Message = "Keep these settings?", Options = MessageBoxOptions.RightAlign })
            {
                owner.Show();
                Application.DoEvents();
                Form boxOwner = null;
                // The callback gets the shown box, reads its Owner and closes it so that
                // ShowDialog can return.
                Dialogs.Answer(() => box.ShowDialog(owner), f => { boxOwner = f.Owner; f.Close(); });
                Assert.Same(owner, boxOwner);
            }
        }

        [Fact]
        public void AssociatedProgramIsReadFromTheRegistryWithoutItsArguments()
        {
            // A random extension and ProgID keep the keys apart from real associations and from
            // other runs.
            string ext = ".prx" + Guid.NewGuid().ToString("N").Substring(0, 6), progId = "Prinotix.Test" + ext;
            // The extension key's default value names the ProgID, and the ProgID's
            // shell\open\command holds the command line.
            Registry.ClassesRoot.CreateSubKey(ext).SetValue("", progId);
            var command = Registry.ClassesRoot.CreateSubKey(progId + @"\shell\open\command");
            try
            {
                command.SetValue("", "\"/opt/Prinotix/app.exe\" \"%1\"");
                // A quoted command loses its quotes and the %1 argument, and a file name with that
                // extension is accepted.
                Assert.Equal("/opt/Prinotix/app.exe", ApplicationInfo.GetAssociated("scene" + ext));
                command.SetValue("", "/opt/Prinotix/app.exe %1");
                // An unquoted command ends at the first space, and the bare extension works as
                // input too.
                Assert.Equal("/opt/Prinotix/app.exe", ApplicationInfo.GetAssociated(ext));
                Assert.Equal(string.Empty, ApplicationInfo.GetAssociated("scene.prxnone"));
                // An extension with no key and a name with no extension both give an empty string.
                Assert.Equal(string.Empty, ApplicationInfo.GetAssociated("scene"));
            }
            finally
            {
                // The command key is closed before the trees are deleted.
                command.Close();
                Registry.ClassesRoot.DeleteSubKeyTree(ext);
                Registry.ClassesRoot.DeleteSubKeyTree(progId);
            }
        }

        [Fact]
        public void EnumDescriptionOfACombinedOrUndefinedValueIsItsName()
        {
            // A combined flags value gives its names joined by a comma and a space.
            Assert.Equal("ReadOnly, Hidden", (FileAttributes.ReadOnly | FileAttributes.Hidden).GetDescription());
            // 64 is no DayOfWeek member, so its number comes back.
            Assert.Equal("64", ((DayOfWeek)64).GetDescription());
        }

        [Fact]
        public void InstalledProgramIsFoundByItsLiteralNameWithPlusSignsParenthesesOrExe()
        {
            // A random id under the Uninstall key makes the entry unique.
            string id = Guid.NewGuid().ToString("N"), uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + id;
            using (var key = Registry.LocalMachine.CreateSubKey(uninstall))
            {
                // The display name holds plus signs and parentheses, and each query must match
                // them as plain text.
                key.SetValue("DisplayName", "Prx++ Vexed " + id + " (x64)");
                key.SetValue("InstallLocation", _dir);
            }
            // Another program, whose name holds "d " + id but not "Vexed".
            using (var key = Registry.LocalMachine.CreateSubKey(uninstall + "b"))
            {
                key.SetValue("DisplayName", "Prx Toold " + id);
                key.SetValue("InstallLocation", Path.GetTempPath());
            }
            try
            {
                // The full name, the tail with the parenthesis and a partial name with .exe must
                // each find only _dir and never the other entry's temporary path.
                foreach (string name in new[] { "Prx++ Vexed " + id, id + " (x64)", "Vexed " + id + ".exe" })
                {
                    var paths = new List<string>();
                    var names = new List<string>();
                    // Both lists are passed by ref and filled by the call.
                    ApplicationInfo.FindExecutableRegistry(name, ref paths, ref names);
                    Assert.Equal(new[] { _dir }, paths);
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(uninstall);
                Registry.LocalMachine.DeleteSubKeyTree(uninstall + "b");
            }
        }

        [Fact]
        public void ShareOfAPathIsTheLongestThatHoldsItUpToAFolderBoundary()
        {
            // GetKeyValue is private and static, so it is invoked by reflection with the share map
            // and a path.
            var getKeyValue = typeof(Shares).GetMethod("GetKeyValue", BindingFlags.NonPublic | BindingFlags.Static);
            // Keys are share names and values are local folders. \\Srv\Sub maps to a folder inside
            // \\Srv\Data's folder.
            var shares = new Dictionary<string, string> { [@"\\Srv\Data"] = @"D:\Data", [@"\\Srv\Sub"] = @"D:\Data\Sub", [@"\\Srv\Root"] = @"E:\" };
            Func<string, string> share = path => ((KeyValuePair<string, string>)getKeyValue.Invoke(null, new object[] { shares, path })).Key;
            Assert.Equal(@"\\Srv\Data", share(@"D:\Data\a.max"));
            // D:\Data\Sub\a.max lies under both folders, and the longer one wins.
            Assert.Equal(@"\\Srv\Sub", share(@"D:\Data\Sub\a.max"));
            // D:\Data2 starts with D:\Data but not at a folder boundary, so it matches nothing. No
            // match gives the default pair, whose Key is null.
            Assert.Null(share(@"D:\Data2\a.max"));
            // A drive root that already ends in a backslash still matches the files directly on
            // it.
            Assert.Equal(@"\\Srv\Root", share(@"E:\a.max"));
            Assert.Equal(@"\\Srv\Data", share(@"\\Srv\Data\a.max"));
            // A path given by share name maps to that share, but \\Srv\Database only shares a
            // prefix with \\Srv\Data.
            Assert.Null(share(@"\\Srv\Database\a.max"));
        }

        [Fact]
        public void ToolStripItemsClampAndPassOnTheirControlsEventsAndTheTooltipFollowsItsItems()
        {
            var track = new ToolStripTrackBar { Minimum = 0, Maximum = 10 };
            var combo = new ToolStripCombo();
            combo.Items.AddRange(new object[] { "a", "b" });
            object sender = null;
            int changes = 0;
            track.ValueChanged += (s, e) => changes++;
            combo.SelectedIndexChanged += (s, e) => sender = s;
            track.Value = 15;
            Assert.Equal(10, track.Value);
            track.Value = -3;
            Assert.Equal(0, track.Value);
            // Values outside 0..10 are clamped: 15 becomes 10 and -3 becomes 0. Each is one
            // change, so two events fire.
            Assert.Equal(2, changes);
            combo.SelectedIndex = 1;
            // The combo's event comes with the hosted control as sender, not the tool strip item.
            Assert.Same(combo.Control, sender);

            using (var tip = new ToolTipAdvanced())
            {
                var item = new ToolStripButton("Open") { ToolTipText = "Open a file" };
                tip.SetToolTip(item);
                Assert.Equal("Open a file", tip.GetToolTip(item));
                // Setting the tip from the item alone takes its ToolTipText and turns the item's
                // own AutoToolTip off.
                Assert.False(item.AutoToolTip);
                tip.SetToolTip(item, " ");
                // A text of only whitespace clears the tip to an empty string.
                Assert.Equal(string.Empty, tip.GetToolTip(item));
            }
        }

        [Fact]
        public void ComboBoxExGoesBackFromADisabledItemAndLetsGoOfAParentItLeft()
        {
            var combo = new ComboBoxEx();
            combo.Items.AddRange(new object[] { "a", "b", "c" });
            combo.ItemDisable(1);
            combo.SelectedIndex = 0;
            combo.SelectedIndex = 1;
            // Item 1 is disabled, so selecting it after 0 puts the selection back to 0.
            Assert.Equal(0, combo.SelectedIndex);

            // The combo joins the form and leaves it before the form is shown, and no error may be
            // collected while the form shows and is disposed without it.
            var errors = Dialogs.ThreadErrors(() =>
            {
                using (var form = new Form())
                {
                    form.Controls.Add(combo);
                    form.Controls.Remove(combo);
                    form.Show();
                }
            });
            combo.Dispose();
            Assert.Empty(errors);
        }
    }
}
