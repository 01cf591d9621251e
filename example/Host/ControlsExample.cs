// The "--controls" start: one MetroForm holding the controls of the library (009, the 005 split
// container, the 010 spinner) that no other start shows, each set up as a calling program would.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SplitContainerAdvanced = Prinotix.Fusion.SplitContainerAdvanced;
using Prinotix.Sweep;
using Prinotix.Sweep.Controls;
using Prinotix.Sweep.IO;
using Prinotix.Sweep.ScrollControls;
using Button = Prinotix.Sweep.Button;
using CheckBox = Prinotix.Sweep.CheckBox;
using GroupBox = Prinotix.Sweep.GroupBox;
using Label = Prinotix.Sweep.Label;
using RadioButton = Prinotix.Sweep.RadioButton;
using TrackBar = Prinotix.Sweep.TrackBar;

namespace Prinotix.Host
{
    public static class ControlsExample
    {
        sealed class ExampleForm : MetroForm { }

        // The folder the Zip, New folder and New directory buttons work on (the text box beside them).
        public static Form Build(string folder)
        {
            var form = new ExampleForm { Text = "Prinotix controls", ClientSize = new Size(900, 640), StartPosition = FormStartPosition.CenterScreen };
            var tip = new ToolTipAdvanced();
            // One label is the status line for the tool strip and for all three pages. Their
            // handlers all write to it, but it sits only in the last row of the Controls page.
            var status = new Label { Dock = DockStyle.Fill, AutoSize = false };

            var combo = new ToolStripCombo { Width = 120 };
            combo.Items.AddRange(new object[] { "Small", "Medium", "Large" });
            // Set before the SelectedIndexChanged handler is attached below, so the starting value
            // writes nothing to the status line. The slider's Value of 5 works the same way.
            combo.SelectedIndex = 1;
            var slider = new ToolStripTrackBar { Width = 120, Minimum = 0, Maximum = 10, Value = 5 };
            var presets = new ToolStripSplitButtonEx { Text = "Presets", AdditionalArrowMode = true, CloseByItemClick = false };
            for (int i = 1; i <= 3; i++)
            {
                var item = new ToolStripButtonsMenuItem("Preset " + i);
                // Each handler takes the item from the sender rather than from the loop, so each
                // preset reports or removes only itself.
                item.EditClick += (s, e) => status.Text = "Edit " + ((ToolStripItem)s).Text;
                item.RemoveClick += (s, e) => presets.DropDownItems.Remove((ToolStripItem)s);
                item.Click += (s, e) => status.Text = "Load " + ((ToolStripItem)s).Text;
                presets.DropDownItems.Add(item);
            }
            presets.DropDown.Renderer = new ToolStripSystemRendererEx();
            var tools = new ToolStripEx { Renderer = new ToolStripSystemRendererEx(), Dock = DockStyle.Top };
            tools.Items.AddRange(new ToolStripItem[] { combo, slider, presets });
            tip.SetToolTip(combo, "Size of the preview");
            tip.SetToolTip(slider, "Quality");
            tip.SetToolTip(presets, "Saved presets");
            combo.SelectedIndexChanged += (s, e) => status.Text = "Size: " + combo.SelectedItem;
            slider.ValueChanged += (s, e) => status.Text = "Quality: " + slider.Value;

            var path = new ToolStripElipsisLabel { Spring = true, Text = folder };
            var statusStrip = new StatusStripEx();
            statusStrip.Items.Add(path);

            var tabs = new FlatTabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(ControlsPage(folder, status, tip));
            tabs.TabPages.Add(PicturePage(status));
            tabs.TabPages.Add(ListsPage());

            // Docking is laid out from the last-added control backwards. The status strip takes
            // the bottom and the tool strip the top, and the Fill-docked tabs get what is left.
            // Adding the tabs last would put them under both strips.
            form.Controls.Add(tabs);
            form.Controls.Add(tools);
            form.Controls.Add(statusStrip);
            // The tooltip is in no container of the form, so it is disposed here when the form
            // closes.
            form.FormClosed += (s, e) => tip.Dispose();
            return form;
        }

        /// <summary>
        /// Builds a two-column table with one caption and one control per row, and returns it on a
        /// page. The shared status label becomes its last row.
        /// </summary>
        static TabPage ControlsPage(string folder, Label status, ToolTipAdvanced tip)
        {
            // Captions get a fixed 200 pixels; the second column takes all remaining width.
            var table = new TableLayoutPanelEx { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // Each call adds exactly two controls, so one row is filled. Later, Controls.Count / 2
            // equals the number of rows.
            void Row(string label, Control control)
            {
                control.Dock = DockStyle.Fill;
                table.Controls.Add(new Label { Text = label, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft });
                table.Controls.Add(control);
            }

            var folderBox = new TextBoxEx { Text = folder, Placeholder = "Folder" };
            Row("Folder", folderBox);
            var buttons = new FlowLayoutPanel { Height = 34 };
            var zip = new Button { Text = "Zip folder", AutoSize = true };
            zip.Click += (s, e) =>
            {
                // Trailing separators are trimmed so the archive lands beside the folder:
                // "C:\data\" gives "C:\data.zip", not "C:\data\.zip".
                var z = new Zip(folderBox.Text.TrimEnd('/', '\\') + ".zip", true);
                z.CompressFolder(folderBox.Text, false);
                status.Text = "Zip: " + z.Result;
            };
            var newFolder = new Button { Text = "New folder", AutoSize = true };
            newFolder.Click += (s, e) => status.Text = "Made: " + DirectoryEx.MakeNewFolder(folderBox.Text);
            var newDirectory = new Button { Text = "New directory…", AutoSize = true };
            newDirectory.Click += (s, e) =>
            {
                // NewPath is read only when the dialog returns OK. The using disposes the dialog
                // after that.
                using (var dialog = new Prinotix.SweepProfile.NewDirectoryForm(folderBox.Text))
                    if (dialog.ShowDialog(table.FindForm()) == DialogResult.OK) status.Text = "Made: " + dialog.NewPath;
            };
            var message = new Button { Text = "Message", AutoSize = true };
            message.Click += (s, e) =>
            {
                // The status line shows the name of the DialogResult that ShowDialog returns, such
                // as OK or Cancel.
                using (var box = new MessageBoxEx(MessageBoxButtons.OKCancel, MessageBoxIcon.Information, 10) { Message = "Keep these settings?", TimeoutTextFormat = "Closes in {0} s." })
                    status.Text = "Answer: " + box.ShowDialog(table.FindForm());
            };
            buttons.Controls.AddRange(new Control[] { zip, newFolder, newDirectory, message });
            tip.SetToolTip(zip, "Packs the folder into a .zip beside it");
            Row("Files", buttons);

            var check = new CheckBox { Text = "Show grid", Checked = true };
            Row("Check box", check);
            var group = new GroupBox { Text = "Units", Height = 60 };
            var generic = new RadioButton { Text = "Generic", Checked = true, Location = new Point(10, 22), AutoSize = true };
            var world = new RadioButton { Text = "World", Location = new Point(110, 22), AutoSize = true };
            group.Controls.AddRange(new Control[] { generic, world });
            Row("Group box", group);
            var comboBox = new ComboBoxEx { DropDownStyle = ComboBoxStyle.DropDownList };
            comboBox.AddItem("Box", 1);
            comboBox.AddItem("Cylinder", 2);
            comboBox.AddItem("Sphere", 3);
            // The argument 2 is Cylinder's value but Sphere's index.
            comboBox.ItemDisable(2);
            comboBox.SelectedIndex = 0;
            Row("Combo box", comboBox);
            var track = new TrackBar { AutoSize = false, Minimum = 0, Maximum = 100, TickFrequency = 10, Value = 30 };
            track.ValueChanged += (s, e) => status.Text = "Track: " + track.Value;
            Row("Track bar", track);
            var flat = new FlatNumericUpDown { Minimum = 0, Maximum = 100, Value = 12 };
            Row("Flat numeric", flat);
            Row("Max spinner", new DotnetMaxSpinner { Value = 25 });
            Row("Spinner, units", new DotnetMaxSpinnerExtended { UseWorldUnits = true, FloatValue = 2.5f });
            // DefaultIfEmpty turns an empty result into "3ds Max: not found". Two locations are
            // shown joined by "; ".
            Row("Application", new Label { Text = "3ds Max: " + string.Join("; ", ApplicationInfo.Get3DsMaxLocations().DefaultIfEmpty("not found")), Height = 30 });
            Row("Status", status);
            // Eleven Row calls give 22 controls and so 11 row styles. Index 3 is the fourth row,
            // the group box, which gets 66 pixels to hold its 60-pixel height. A row added above
            // it would move that index.
            for (int i = 0; i < table.Controls.Count / 2; i++)
                table.RowStyles.Add(new RowStyle(SizeType.Absolute, i == 3 ? 66 : 30));
            var page = new TabPage("Controls");
            page.Controls.Add(table);
            return page;
        }

        /// <summary>
        /// Puts a pan-and-zoom picture in the top panel of a split container, with a text panel
        /// below. The picture box only reports zoom and pan; the handlers here rescale the image
        /// and update the status line.
        /// </summary>
        static TabPage PicturePage(Label status)
        {
            // The unscaled source stays in memory, and every zoom is scaled from it rather than
            // from the image last shown, so repeated zooms don't compound scaling loss.
            var source = new Bitmap(240, 160);
            using (var g = Graphics.FromImage(source))
            {
                g.Clear(Color.SteelBlue);
                g.FillEllipse(Brushes.Orange, 40, 20, 160, 120);
                g.DrawString("Prinotix", SystemFonts.DefaultFont, Brushes.White, 90, 72);
            }
            // A copy is shown, so source stays untouched.
            var picture = new PanZoomPictureBox { Dock = DockStyle.Fill, Image = new Bitmap(source), BackColor = Color.DimGray };
            picture.ZoomChanged += (s, e) =>
            {
                // The box reports the zoom; the caller scales the image it shows.
                int w = Math.Max(1, (int)(source.Width * e.Zoom)), h = Math.Max(1, (int)(source.Height * e.Zoom));
                // For example, zoom 1.5 gives 360×240. Math.Max keeps at least one pixel, so zoom
                // 0.001 gives 1×1 instead of an invalid 0×0 bitmap.
                picture.Image = new Bitmap(source, w, h);
                status.Text = "Zoom: " + e.Zoom.ToString("0.00");
            };
            picture.Pan += (s, e) => status.Text = "Pan: " + e.Location;
            var cursor = new Bitmap(32, 32);
            using (var g = Graphics.FromImage(cursor))
                g.FillEllipse(Brushes.Red, 8, 8, 16, 16);
            // The hotspot 16,16 is the centre of the red dot, which is drawn from 8 to 24 in the
            // 32-pixel image.
            picture.Cursor = CustomCursor.CreateCursor(cursor, 16, 16);

            // With Horizontal orientation the 420 is measured down the 540-pixel height. The panel
            // below keeps its size when the form is resized, because FixedPanel is Panel2.
            var split = new SplitContainerAdvanced
            {
                Orientation = Orientation.Horizontal, Size = new Size(880, 540), SplitterDistance = 420, FixedPanel = FixedPanel.Panel2, Dock = DockStyle.Fill,
                ButtonsStyle = SplitContainerAdvanced.SplitStyle.Panel1Button, Text = "Details"
            };
            split.Panel1.Controls.Add(picture);
            split.Panel2.Controls.Add(new Label { Dock = DockStyle.Fill, Text = "Cursor size: " + CursorInfo.GetActualSize() + "\nWheel zooms, drag pans; the arrow on the bar closes and reopens this panel." });
            split.ChangeState += (s, e) => status.Text = "Details: " + e.State;
            var page = new TabPage("Picture");
            page.Controls.Add(split);
            return page;
        }

        static TabPage ListsPage()
        {
            var tree = new ScrollTreeView { Dock = DockStyle.Left, Width = 220 };
            // 20 categories of 5 profiles each ("Profile 3.2" and so on), all expanded, so the
            // tree is taller than its view and must scroll.
            for (int i = 1; i <= 20; i++)
                tree.Nodes.Add("Category " + i).Nodes.AddRange(Enumerable.Range(1, 5).Select(j => new TreeNode("Profile " + i + "." + j)).ToArray());
            tree.ExpandAll();
            var text = new ScrollTextBox { Dock = DockStyle.Left, Width = 260, Multiline = true, WordWrap = false, ScrollBars = ScrollBars.Both };
            // 200 long lines with no wrapping overflow both ways, so both scroll bars are needed.
            text.Text = string.Join(Environment.NewLine, Enumerable.Range(1, 200).Select(i => "Line " + i + ": the quick brown fox jumps over the lazy dog"));
            // With AllowUserToAddRows off there is no blank new-row line, so the grid holds
            // exactly its 100 rows.
            var grid = new ScrollDataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, RowHeadersVisible = false };
            grid.Columns.Add("name", "Name");
            grid.Columns.Add("size", "Size");
            for (int i = 1; i <= 100; i++)
                grid.Rows.Add("Profile " + i, i * 10 + " KB");
            var page = new TabPage("Lists");
            // Same docking order as the form: the tree, added last, takes the left edge first, the
            // text box docks to its right, and the grid fills the rest.
            page.Controls.AddRange(new Control[] { grid, text, tree });
            return page;
        }
    }
}
