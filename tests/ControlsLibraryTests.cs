/*
 * xUnit tests for the library's shell file operations, the Win32 find wrapper, delayed
 * invalidation, form centering, list items with embedded controls, and the metro form header. Each
 * test drives a real object, often shown on a real form with messages pumped, and then checks the
 * disk, the returned mappings or the control state. Folder-based tests make fresh folders per
 * instance, because xUnit builds a new instance of a test class for every test. Tests that show a
 * metro form save the static UseDarkIcons setting first and restore it in finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Prinotix.Sweep;
using Prinotix.Sweep.IO.Shell;
using Prinotix.Sweep.IO.WinApi;
using Xunit;

namespace Prinotix.Tests
{
    /// <summary>
    /// Drives FileOperation through copy, rename, move and delete, and checks both the files on
    /// disk and the old-to-new mappings in OperationResult.
    /// </summary>
    public class FileOperationTests
    {
        /// <summary>
        /// _dir holds the source files and _lib is the destination. Both are new for each test, so
        /// a name such as chair.max never meets a file left by another test.
        /// </summary>
        readonly string _dir = Dialogs.NewFolder(), _lib = Dialogs.NewFolder();

        /// <summary>
        /// Writes the given text into a file in the source folder and returns its full path. A file
        /// of the same name is overwritten.
        /// </summary>
        string File1(string name, string text = "x")
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void CopiesIntoAFolderRenamingOnCollisionAndHandsBackTheNewNames()
        {
            // chair gets its own content so that its renamed copy can be told apart from the
            // library's chair.max, which is written next.
            string chair = File1("chair.max", "chair"), table = File1("table.max");
            // The library already holds a chair.max, which forces a collision. table.max meets
            // nothing, so only the chair copy should get a new name.
            File.WriteAllText(Path.Combine(_lib, "chair.max"), "other");
            var action = new FileOperation(new[] { chair, table }, _lib) { RenameOnCollision = true };

            Assert.True(action.DoOperation(FileOperationType.Copy));

            // The suffix goes before the extension: chair.max becomes "chair - Copy.max".
            string renamed = Path.Combine(_lib, "chair - Copy.max");
            // Each mapping is joined as old>new and compared in input order, so one check pins the
            // order, the source paths and the chosen targets.
            Assert.Equal(new[] { chair + ">" + renamed, table + ">" + Path.Combine(_lib, "table.max") },
                action.OperationResult.Select(m => m.OldPath + ">" + m.NewPath));
            // The copy carries the source's text, the library's own chair.max keeps "other", and
            // the source stays in place because this was a copy.
            Assert.Equal("chair", File.ReadAllText(renamed));
            Assert.Equal("other", File.ReadAllText(Path.Combine(_lib, "chair.max")));
            Assert.True(File.Exists(chair));

            // A folder renamed on collision is handed back too.
            string maps = Directory.CreateDirectory(Path.Combine(_dir, "maps")).FullName;
            // An existing maps folder in the library is the collision for the folder copy.
            Directory.CreateDirectory(Path.Combine(_lib, "maps"));
            var folder = new FileOperation(new[] { maps }, _lib) { RenameOnCollision = true };
            Assert.True(folder.DoOperation(FileOperationType.Copy, true));
            // A folder has no extension, so the suffix goes on the end of its name.
            Assert.Equal(Path.Combine(_lib, "maps - Copy"), folder.OperationResult.Single().NewPath);
            // This second source is also named maps but sits under another parent, so it collides
            // with the library's maps and with "maps - Copy", which now exists too.
            string other = Directory.CreateDirectory(Path.Combine(_dir, "other", "maps")).FullName;
            var two = new FileOperation(new[] { maps, other }, _lib) { RenameOnCollision = true };
            Assert.True(two.DoOperation(FileOperationType.Copy, true));
            // Two distinct new paths that both exist show that each colliding folder got its own
            // name rather than both mapping to the same target.
            Assert.Equal(2, two.OperationResult.Select(m => m.NewPath).Distinct().Count(Directory.Exists));
        }

        [Fact]
        public void RenamesAMaxFileWithItsIconAsTheLabelEditDoes()
        {
            string max = File1("table.max"), icon = File1("table.jpg");
            string newMax = Path.Combine(_dir, "desk.max"), newIcon = Path.Combine(_dir, "desk.jpg");
            // Rename takes explicit old/new pairs instead of a destination folder, so the max file
            // and its icon are renamed in one operation.
            var action = new FileOperation(new[] { new NameMapping(max, newMax), new NameMapping(icon, newIcon) });

            Assert.True(action.DoOperation(FileOperationType.Rename, false));

            // Index 0 is the max file's mapping, in the order the pairs were given.
            Assert.Equal(newMax, action.OperationResult[0].NewPath);
            Assert.True(File.Exists(newMax) && File.Exists(newIcon));
            Assert.False(File.Exists(max) || File.Exists(icon));
        }

        [Fact]
        public void MovesAndDeletesFilesAndReportsAMissingSource()
        {
            string lamp = File1("lamp.max");
            // Move(true) sends lamp.max into the library under its own name, since nothing
            // collides there.
            Assert.True(new FileOperation(new[] { lamp }, _lib).Move(true));
            string moved = Path.Combine(_lib, "lamp.max");
            Assert.True(File.Exists(moved) && !File.Exists(lamp));

            // Delete takes its paths as an argument, so a FileOperation built with no sources is
            // enough.
            Assert.True(new FileOperation().Delete(new[] { moved }));
            Assert.False(File.Exists(moved));

            // lamp.max was moved away above, so this copy's source no longer exists.
            var missing = new FileOperation(new[] { lamp }, _lib);
            Assert.False(missing.DoOperation(FileOperationType.Copy));
            // The failure leaves no mappings at all rather than a partial result.
            Assert.Empty(missing.OperationResult);
        }
    }

    /// <summary>
    /// Lists a fresh folder that holds one five-byte file and one subfolder through the
    /// FindFirstFile and FindNextFile wrappers.
    /// </summary>
    public class LibWrapTests
    {
        [Fact]
        public void ListsAFolderWithAttributesAndLengthsAndAFailedFindIsNoValidHandle()
        {
            string dir = Dialogs.NewFolder();
            File.WriteAllText(Path.Combine(dir, "a.max"), "12345");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            var found = new Dictionary<string, LibWrap.WIN32_FIND_DATA>();

            // The pattern dir\* lists everything directly inside the folder, and the first entry
            // comes back in data together with the search handle.
            IntPtr handle = LibWrap.FindFirstFile(dir + @"\*", out var data);
            Assert.True(LibWrap.IsValidHandle(handle));
            // The do-while stores the entry from FindFirstFile before asking for the next one.
            // FindNextFile returns false once the entries run out. Keying by name makes the file
            // system's order irrelevant.
            do found[data.cFileName] = data; while (LibWrap.FindNextFile(handle, out data));
            // The search handle has to be closed once the enumeration ends.
            LibWrap.FindClose(handle);

            // A non-root folder also reports the "." and ".." entries. Ordinal order puts them
            // before the letters, so the expected order is fixed.
            Assert.Equal(new[] { ".", "..", "a.max", "sub" }, found.Keys.OrderBy(k => k, StringComparer.Ordinal));
            // The file holds the five characters "12345", so its length from the find data must be
            // 5.
            Assert.Equal(5, LibWrap.FileLength(found["a.max"]));
            Assert.True(found["sub"].dwFileAttributes.HasFlag(FileAttributes.Directory));
            Assert.False(found["a.max"].dwFileAttributes.HasFlag(FileAttributes.Directory));
            // The times are compared in the sortable "s" format, so parts of a second are ignored.
            // Matching File.GetLastWriteTime also requires ToDateTime to give local time.
            Assert.Equal(File.GetLastWriteTime(Path.Combine(dir, "a.max")).ToString("s"), LibWrap.ToDateTime(found["a.max"].ftLastWriteTime).ToString("s"));

            // A pattern under a folder that does not exist makes the find fail, and IsValidHandle
            // must reject the handle it returns.
            Assert.False(LibWrap.IsValidHandle(LibWrap.FindFirstFile(dir + @"\missing\*", out data)));
        }
    }

    public class ControlExtensionsTests
    {
        [Fact]
        public void InvalidateDelayInvalidatesEachLiveControlWholeAndDropsADisposedOne()
        {
            using (var form = new Form())
            {
                var live = new Panel { Bounds = new Rectangle(50, 40, 30, 20) };
                var gone = new Panel();
                form.Controls.AddRange(new Control[] { live, gone });
                // Showing the form creates the handles, and invalidation is raised only once they
                // exist.
                form.Show();
                var invalidated = new List<Rectangle>();
                live.Invalidated += (s, e) => invalidated.Add(e.InvalidRect);
                live.InvalidateDelay();
                gone.InvalidateDelay();
                // gone is disposed after its call is queued, so the delayed work meets a disposed
                // control.
                gone.Dispose();
                // Pumping is given a limit of 2000 and a condition that turns true at the first
                // recorded rectangle.
                Dialogs.Pump(2000, () => invalidated.Count > 0);
                // Exactly one rectangle, equal to the panel's client rectangle (0, 0, 30, 20 for
                // this borderless 30x20 panel), means a single full invalidation.
                Assert.Equal(new[] { live.ClientRectangle }, invalidated);
            }
        }
    }

    public class WrapperFormTests
    {
        [Fact]
        public void CenterScreenStaysCenteredOnTheScreenWithAnOwner()
        {
            // The owner sits at (0, 0) with size 300x200. Centering over it would put the 200x100
            // form at (50, 50), which differs from the screen center on any larger screen.
            using (var owner = new Form { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 0, 300, 200) })
            using (var form = new WrapperForm { StartPosition = FormStartPosition.CenterScreen, Size = new Size(200, 100) })
            {
                owner.Show();
                // Putting the pointer inside the owner makes Screen.FromPoint pick the screen the
                // owner is on.
                Cursor.Position = new Point(10, 10);
                form.Show(owner);
                Application.DoEvents();
                Rectangle screen = Screen.FromPoint(Cursor.Position).Bounds;
                // Integer division, as in the layout. On a 1920x1080 screen at the origin this is
                // ((1920 - 200) / 2, (1080 - 100) / 2) = (860, 490).
                Assert.Equal(new Point(screen.X + (screen.Width - form.Width) / 2, screen.Y + (screen.Height - form.Height) / 2), form.Location);
            }
        }
    }

    public class ListViewExtendedTests
    {
        [Fact]
        public void ShowsItemsWithTheirControlsAndFindsTheControlUnderTheMouse()
        {
            using (var form = new Form { ClientSize = new Size(500, 400) })
            {
                // Owner-drawn large icons with a 96-pixel image list give each item room to lay
                // out its controls.
                var list = new ListViewExtended { Dock = DockStyle.Fill, OwnerDraw = true, View = View.LargeIcon,
                    LargeImageList = new ImageList { ImageSize = new Size(96, 96) } };
                // DrawDefault lets the list paint the items itself while OwnerDraw stays on.
                list.DrawItem += (s, e) => e.DrawDefault = true;
                form.Controls.Add(list);
                var items = Enumerable.Range(0, 3).Select(i => new ListItemWithControls("item" + i)).ToArray();
                foreach (var item in items)
                    item.ItemControls.Add(new ListItemControl(new Bitmap(14, 14), ItemControlType.Star));
                list.Items.AddRange(items);
                form.Show();
                list.ImageSize = 96;
                Application.DoEvents();

                var star = items[1].ItemControls[0];
                // Adding a control to ItemControls makes that item its parent. After layout the
                // star has non-empty bounds inside its item, and the message prints both
                // rectangles if that check fails.
                Assert.Same(items[1], star.Parent);
                Assert.False(star.Bounds.IsEmpty);
                Assert.True(items[1].Bounds.Contains(star.Bounds), items[1].Bounds + " " + star.Bounds);
                // (7, 7) is half of the 14-pixel bitmap, so center is the middle of the star, and
                // hit-testing there must find item 1.
                Point center = star.Bounds.Location + new Size(7, 7);
                Assert.Same(items[1], list.HitTest(center).Item);

                // The real pointer is moved over the star and messages are pumped, so the list can
                // track the hover.
                Cursor.Position = list.PointToScreen(center);
                Application.DoEvents();
                // The star under the pointer is item 1's active control. Item 0 has no active
                // control because the pointer is not over it.
                Assert.Same(star, items[1].ItemControls.GetActiveControl(true));
                Assert.Null(items[0].ItemControls.GetActiveControl());

                // Two pixels inside the top-right corner of the item is on the item but off the
                // star, so nothing is active.
                Cursor.Position = list.PointToScreen(new Point(items[1].Bounds.Right - 2, items[1].Bounds.Top + 2));
                Application.DoEvents();
                Assert.Null(items[1].ItemControls.GetActiveControl());
            }
        }

        [Fact]
        public void AControlRemovedOrMovedToAnotherRowLeavesItsRow()
        {
            var first = new ListItemWithControls("first");
            var second = new ListItemWithControls("second");
            var star = new ListItemControl(new Bitmap(14, 14), ItemControlType.Star);
            var other = new ListItemControl(new Bitmap(14, 14), ItemControlType.Star);
            first.ItemControls.AddRange(new[] { star, other });
            // With no list or form involved, ItemControls alone keeps the parent links. Adding
            // star to second takes it out of first and leaves only other there.
            second.ItemControls.Add(star);
            Assert.Equal(new[] { other }, first.ItemControls);
            Assert.Same(second, star.Parent);
            first.ItemControls.Remove(other);
            Assert.Empty(first.ItemControls);
            // Removing a control clears its Parent.
            Assert.Null(other.Parent);
        }

        [Fact]
        public void ScrollBarsFollowTheListsEnabledStateAndGoWithIt()
        {
            // A list that never had a parent is disabled and then disposed on its own, and neither
            // step may throw.
            var alone = new ListViewExtended();
            alone.Enabled = false;
            alone.Dispose();

            using (var form = new Form { ClientSize = new Size(300, 200) })
            {
                var list = new ListViewExtended { Dock = DockStyle.Fill, View = View.LargeIcon };
                form.Controls.Add(list);
                // Adding one list leaves three controls on the form, so the list brings two
                // companion controls with it.
                Assert.Equal(3, form.Controls.Count);
                form.Show();
                Application.DoEvents();
                list.Dispose();
                // Disposing the list also takes its companions off the form.
                Assert.Empty(form.Controls);
            }
        }
    }

    public class MetroFormTests
    {
        class Window : MetroForm { }

        [Fact]
        public void OpensAndClosesWithoutAnError()
        {
            // The static icon setting is saved here and put back in finally, whatever the test
            // does to it.
            bool darkIcons = Prinotix.Sweep.Resources.Images.UseDarkIcons;
            try
            {
                Assert.Empty(Dialogs.ThreadErrors(() =>
                {
                    using (var form = new Window { Text = "Metro" })
                    {
                        form.Show();
                        Application.DoEvents();
                        Assert.True(form.IsHandleCreated && form.Visible);
                        // Closing a shown modeless form disposes it, which the check after pumping
                        // confirms.
                        form.Close();
                        Application.DoEvents();
                        Assert.True(form.IsDisposed);
                    }
                }));
            }
            finally
            {
                Prinotix.Sweep.Resources.Images.UseDarkIcons = darkIcons;
            }
        }

        /// <summary>
        /// Exposes the protected WndProc and a header-point helper, so the test can feed messages
        /// straight to the form.
        /// </summary>
        class Header : MetroForm
        {
            public void Send(int msg)
            {
                // Both parameters are zero, so the form must take the position from the cursor
                // that the test placed beforehand.
                var m = Message.Create(Handle, msg, IntPtr.Zero, IntPtr.Zero);
                WndProc(ref m);
            }

            // A point in the header, x pixels from the left (or the right when negative), in screen coordinates.
            public Point OnHeader(int x) => PointToScreen(new Point(x < 0 ? ClientSize.Width + x : x, -5));
        }

        [Fact]
        public void HeaderClicksHitTheMenuItemUnderThePointerAndNoHiddenButton()
        {
            bool darkIcons = Prinotix.Sweep.Resources.Images.UseDarkIcons;
            try
            {
                // The control box starts off, so the header shows no close button.
                using (var form = new Header { Text = "Metro", ControlBox = false })
                {
                    var clicked = new List<string>();
                    form.HeaderMenu = new HeaderMenu(form);
                    foreach (string text in new[] { "File", "Edit", "View" })
                        form.HeaderMenu.AddItem(text).Click += (s, e) => clicked.Add(((HeaderMenuItem)s).Text);
                    form.Show();
                    Application.DoEvents();
                    // The offset is File's text width plus 8 plus Edit's width, minus 3. For
                    // example 20 + 8 + 22 - 3 = 47, three pixels short of where Edit ends if the
                    // items start at the left edge and File takes 8 pixels beyond its text.
                    int edit = TextRenderer.MeasureText("File", form.Font).Width + 8 + TextRenderer.MeasureText("Edit", form.Font).Width - 3;
                    Cursor.Position = form.OnHeader(edit);
                    Application.DoEvents();
                    form.Send(0x202);
                    // Only Edit may be recorded; File and View stay unclicked.
                    Assert.Equal(new[] { "Edit" }, clicked);

                    // This point is eight pixels in from the right end of the header.
                    Cursor.Position = form.OnHeader(-8);
                    Application.DoEvents();
                    form.Send(0xA2);
                    Application.DoEvents();
                    // With ControlBox off, the message at the right end must leave the form open.
                    Assert.False(form.IsDisposed);
                    // Once the control box is on, the same message at the same point closes and
                    // disposes the form, with no pumping in between.
                    form.ControlBox = true;
                    form.Send(0xA2);
                    Assert.True(form.IsDisposed);
                }
            }
            finally
            {
                Prinotix.Sweep.Resources.Images.UseDarkIcons = darkIcons;
            }
        }
    }
}
