/*
 * A split button whose drop-down, when AdditionalArrowMode is on and the button has an owner,
 * opens and closes only through the button's own Click handler. That handler sets _byClick around
 * its ShowDropDown and Close calls. The Opening handler cancels any open made without the flag.
 * The Closing handler cancels closes while the mouse is over the button and the flag is clear, and
 * also item-click closes when CloseByItemClick is false. The handlers are attached once, on the
 * first owner change that finds a drop-down.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Windows.Forms;

namespace Prinotix.Sweep
{
    public class ToolStripSplitButtonEx : ToolStripSplitButton
    {
        private bool _isInit;
        private bool _isShowed;
        private bool _byClick;

        public ToolStripSplitButtonEx()
        {
            CloseByItemClick = true;
        }

        public bool AdditionalArrowMode { get; set; }

        public bool CloseByItemClick { get; set; }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            if (DropDown != null) DropDown.Close();
        }

        protected override void OnOwnerChanged(EventArgs e)
        {
            base.OnOwnerChanged(e);
            // _isInit stops later owner changes from attaching the handlers a second time.
            if (DropDown != null && !_isInit)
            {
                _isInit = true;
                DropDown.Closing += DropDown_Closing;
                Click += OnClick;
                DropDown.Opening += DropDown_Opening;
            }
        }

        protected override void OnDropDownShow(EventArgs e)
        {
            // Only on the first show is the drop-down shown, closed and shown again before the
            // base handler runs. Every later show goes straight to the base.
            if (
                _isShowed == false)
            {
                _isShowed = true;
                DropDown.Show(DropDownLocation);
                DropDown.Close();
                DropDown.Show(DropDownLocation);
                base.OnDropDownShow(e);
            }
            else
            {
                base.OnDropDownShow(e);
            }
        }

        private void OnClick(object sender, EventArgs e)
        {
            if (Owner == null || !AdditionalArrowMode) return;
            _byClick = true;
            if (DropDown.Visible)
            {
                DropDown.Close();
            }
            else
            {
                if (DropDown.Items.Count == 0)
                {
                    ShowDropDown();
                    DropDown.Close();
                }
                ShowDropDown();
            }
            _byClick = false;
        }

        private void DropDown_Opening(object sender, CancelEventArgs e)
        {
            if (Owner == null || !AdditionalArrowMode) return;
            // Outside the Click handler _byClick is false, so any other attempt to open the
            // drop-down is cancelled.
            e.Cancel = !_byClick;
        }

        private void DropDown_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            if (Owner == null || !AdditionalArrowMode) return;
            // Example: with the mouse over the button and no click in progress, a close request is
            // cancelled, so the drop-down stays open.
            e.Cancel =
                (!CloseByItemClick && e.CloseReason == ToolStripDropDownCloseReason.ItemClicked) ||
                (Bounds.Contains(Owner.PointToClient(Control.MousePosition)) && !_byClick);
        }
    }
}
