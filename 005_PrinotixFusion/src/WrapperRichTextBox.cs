/*
 * Rich text box that raises accept or cancel events when Return or Escape is released, supplies
 * its own edit context menu, and hides itself whenever it is disabled. Key-up messages seen in
 * WndProc go through RequestAcceptNative or RequestCancelNative, which raise AcceptedNative or
 * CanceledNative; outside code can call those methods to raise the same events. The constructor
 * builds the menu once, and its items' enabled states are recomputed each time it opens.
 */
using System;
using System.Windows.Forms;

namespace Prinotix.Fusion
{
    public sealed class WrapperRichTextBox : RichTextBox
    {

        // Router Events
        public event EventHandler<EventArgs> AcceptedNative;
        public event EventHandler<EventArgs> CanceledNative;

        /// <summary>
        /// With no subscribers, the null-conditional call skips the invocation.
        /// </summary>
        private void OnAcceptedNative(EventArgs e) { AcceptedNative?.Invoke(this, e); }

        private void OnCanceledNative(EventArgs e) { CanceledNative?.Invoke(this, e); }

        /// <summary>
        /// Public, so a caller can raise the same accept event that the Return key raises.
        /// </summary>
        public void RequestAcceptNative() => OnAcceptedNative(EventArgs.Empty);

        public void RequestCancelNative() => OnCanceledNative(EventArgs.Empty);


        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                // An assignment equal to the current text never reaches the base setter.
                if (Text != value) base.Text = value;
            }
        }

        public WrapperRichTextBox()
        {
            AddContextMenu();
        }

        private void AddContextMenu()
        {
            var contextMenu = new ContextMenuStrip() { ShowImageMargin = false };

            ////Undo Tool Strip menu item
            var tsmiUndo = new ToolStripMenuItem("Undo");
            // Undo runs only when CanUndo is true, so a click with nothing to undo does nothing.
            tsmiUndo.Click += (sender, e) => { if (CanUndo) Undo(); };
            tsmiUndo.ShortcutKeys = Keys.Control | Keys.Z;
            contextMenu.Items.Add(tsmiUndo);

            ////Redo Tool Strip menu item
            var tsmiRedo = new ToolStripMenuItem("Redo");
            tsmiRedo.Click += (sender, e) => { if (CanRedo) Redo(); };
            tsmiRedo.ShortcutKeys = Keys.Control | Keys.Y;
            contextMenu.Items.Add(tsmiRedo);

            ////Add a Separator
            contextMenu.Items.Add(new ToolStripSeparator());

            ////Cut Tool Strip menu item
            var tsmiCut = new ToolStripMenuItem("Cut");
            tsmiCut.Click += (sender, e) => Cut();
            tsmiCut.ShortcutKeys = Keys.Control | Keys.X;
            contextMenu.Items.Add(tsmiCut);

            ////Copy Tool Strip menu item
            var tsmiCopy = new ToolStripMenuItem("Copy");
            tsmiCopy.Click += (sender, e) => Copy();
            tsmiCopy.ShortcutKeys = Keys.Control | Keys.C;
            contextMenu.Items.Add(tsmiCopy);

            ////Paste Tool Strip menu item
            var tsmiPaste = new ToolStripMenuItem("Paste");
            // Pasting the Text format inserts plain text only, without rich formatting.
            tsmiPaste.Click += (sender, e) => Paste(DataFormats.GetFormat("Text"));
            tsmiPaste.ShortcutKeys = Keys.Control | Keys.V;
            contextMenu.Items.Add(tsmiPaste);

            ////Delete Tool Strip menu item
            var tsmiDelete = new ToolStripMenuItem("Delete");
            // Replaces the selection with an empty string; with no selection nothing changes, and
            // the item is disabled then anyway.
            tsmiDelete.Click += (sender, e) => { SelectedText = ""; };
            contextMenu.Items.Add(tsmiDelete);

            ////Add a Separator
            contextMenu.Items.Add(new ToolStripSeparator());

            ////Select All Tool Strip menu item
            var tsmiSelectAll = new ToolStripMenuItem("Select All");
            // Selects from index 0 through the whole text and then focuses the box.
            tsmiSelectAll.Click += (sender, e) => { SelectionStart = 0; SelectionLength = Text.Length; Focus(); };
            tsmiSelectAll.ShortcutKeys = Keys.Control | Keys.A;
            contextMenu.Items.Add(tsmiSelectAll);

            ContextMenuStrip = contextMenu;

            ////Opened event handler for enabling/disabling the ToolStripItems
            ////Undo, Redo, Cut, Copy, Paste, Delete, Select All
            contextMenu.Opened += (sender, e) =>
            {
                // In read-only mode every editing item is disabled, but Copy stays available when
                // text is selected.
                tsmiUndo.Enabled = CanUndo && !ReadOnly;
                tsmiRedo.Enabled = CanRedo && !ReadOnly;
                tsmiCut.Enabled = SelectionLength != 0 && !ReadOnly;
                tsmiCopy.Enabled = SelectionLength != 0;
                tsmiPaste.Enabled = Clipboard.ContainsText() && !ReadOnly;
                tsmiDelete.Enabled = SelectionLength != 0 && !ReadOnly;
                // Select All is disabled when the box is empty or everything is already selected,
                // e.g. TextLength 5 with SelectionLength 5.
                tsmiSelectAll.Enabled = TextLength > 0 && SelectionLength < TextLength;
            };
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // Reacts on key release; WParam carries the virtual-key code.
                case 0x0101: // [WM_KEYUP]

                    switch (m.WParam.ToInt32())
                    {
                        case 0x1B: // [VK_ESCAPE]
                            RequestCancelNative();
                            break;


                        case 0x0D: // [VK_RETURN]
                            RequestAcceptNative();
                            break;
                    }

                    break;
            }

            // Always passed to the base, so Return and Escape still get their normal handling
            // after the events fire.
            base.WndProc(ref m);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);

            // Visibility follows Enabled, so disabling hides the box and re-enabling shows it
            // again.
            Visible = Enabled;
        }
    }
}
