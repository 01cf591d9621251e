/*
 * Extends RichTextBox with an edit context menu, Enter and Escape notifications, and hiding when
 * disabled. The constructor builds the menu once. Each time the menu appears, its Opened handler
 * refreshes which items are enabled from the current selection, undo state, clipboard and ReadOnly
 * flag. WndProc watches key-up messages and raises AcceptedNative for Enter or CanceledNative for
 * Escape. Callers can also raise these directly through the Request methods.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Prinotix.Sweep
{
    public sealed class WrapperRichTextBox : RichTextBox
    {
        public WrapperRichTextBox()
        {
            AddContextMenu();
        }
        /// <summary>
        /// Raised after Enter is released in the box, or when RequestAcceptNative is called.
        /// </summary>
        public event EventHandler<EventArgs> AcceptedNative;
        /// <summary>
        /// Raised after Escape is released in the box, or when RequestCancelNative is called.
        /// </summary>
        public event EventHandler<EventArgs> CanceledNative;
        private void OnAcceptedNative(EventArgs e)
        {
            CSharpUtilities.DelegateCaller.Call(AcceptedNative, this, e);
        }
        private void OnCanceledNative(EventArgs e)
        {
            CSharpUtilities.DelegateCaller.Call(CanceledNative, this, e);
        }
        public void RequestAcceptNative()
        {
            OnAcceptedNative(EventArgs.Empty);
        }
        public void RequestCancelNative()
        {
            OnCanceledNative(EventArgs.Empty);
        }
        public override string Text
        {
            get => base.Text;
            set
            {
                // An unchanged value never reaches the base setter, so assigning the same text
                // again does nothing.
                if (Text != value)
                    base.Text = value;
            }
        }
        private void AddContextMenu()
        {
            ContextMenuStrip ctxMenu = new ContextMenuStrip
            {
                ShowImageMargin = false
            };
            ToolStripMenuItem tsmiUndo = new ToolStripMenuItem("Undo");
            tsmiUndo.Click += (sender, e) =>
            {
                if (CanUndo)
                    Undo();
            };
            tsmiUndo.ShortcutKeys = Keys.Z | Keys.Control;
            ctxMenu.Items.Add(tsmiUndo);
            ToolStripMenuItem tsmiRedo = new ToolStripMenuItem("Redo");
            tsmiRedo.Click += (sender, e) =>
            {
                if (CanRedo)
                    Redo();
            };
            tsmiRedo.ShortcutKeys = Keys.Y | Keys.Control;
            ctxMenu.Items.Add(tsmiRedo);
            ctxMenu.Items.Add(new ToolStripSeparator());
            ToolStripMenuItem tsmiCut = new ToolStripMenuItem("Cut");
            tsmiCut.Click += (sender, e) =>
            {
                Cut();
            };
            tsmiCut.ShortcutKeys = Keys.X | Keys.Control;
            ctxMenu.Items.Add(tsmiCut);
            ToolStripMenuItem tsmiCopy = new ToolStripMenuItem("Copy");
            tsmiCopy.Click += (sender, e) =>
            {
                Copy();
            };
            tsmiCopy.ShortcutKeys = Keys.C | Keys.Control;
            ctxMenu.Items.Add(tsmiCopy);
            ToolStripMenuItem tsmiPaste = new ToolStripMenuItem("Paste");
            tsmiPaste.Click += (sender, e) =>
            {
                // Pasting asks for the Text format only, so plain text is inserted rather than
                // rich content from the clipboard.
                Paste(DataFormats.GetFormat("Text"));
            };
            tsmiPaste.ShortcutKeys = Keys.V | Keys.Control;
            ctxMenu.Items.Add(tsmiPaste);
            ToolStripMenuItem tsmiDelete = new ToolStripMenuItem("Delete");
            tsmiDelete.Click += (sender, e) =>
            {
                // Replacing the selection with an empty string deletes it.
                SelectedText = "";
            };
            ctxMenu.Items.Add(tsmiDelete);
            ctxMenu.Items.Add(new ToolStripSeparator());
            ToolStripMenuItem tsmiSelectAll = new ToolStripMenuItem("Select All");
            tsmiSelectAll.Click += (sender, e) =>
            {
                SelectionStart = 0;
                SelectionLength = Text.Length;
                Focus();
            };
            tsmiSelectAll.ShortcutKeys = Keys.A | Keys.Control;
            ctxMenu.Items.Add(tsmiSelectAll);
            ContextMenuStrip = ctxMenu;
            // Enabled states are recomputed on every opening: edits are disabled while ReadOnly,
            // Copy needs only a selection, and Select All is off when the text is empty or already
            // wholly selected.
            ctxMenu.Opened += (sender, e) =>
            {
                tsmiUndo.Enabled = CanUndo && ReadOnly == false;
                tsmiRedo.Enabled = CanRedo && ReadOnly == false;
                tsmiCut.Enabled = SelectionLength != 0 && ReadOnly == false;
                tsmiCopy.Enabled = SelectionLength != 0;
                tsmiPaste.Enabled = Clipboard.ContainsText() && ReadOnly == false;
                tsmiDelete.Enabled = SelectionLength != 0 && ReadOnly == false;
                tsmiSelectAll.Enabled = TextLength > 0 && SelectionLength < TextLength;
            };
        }
        protected override void WndProc(ref Message m)
        {
            // 0x0101 is the Win32 WM_KEYUP message, so the notifications fire on key release;
            // WParam carries the virtual-key code, 13 for Enter and 27 for Escape.
            if (m.Msg == 0x0101)
            {
                int nVirtKey = (int)m.WParam;
                switch (nVirtKey)
                {
                    case 13:
                        RequestAcceptNative();
                        break;

                    case 27:
                        RequestCancelNative();
                        break;
                }
                // The key-up still goes to the base after the event is raised, so the notification
                // does not swallow the message.
                base.WndProc(ref m);
                return;
            }
            base.WndProc(ref m);
            return;
        }
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            // Visible follows Enabled, so disabling the box hides it and enabling shows it again.
            Visible = Enabled;
        }
    }
}
