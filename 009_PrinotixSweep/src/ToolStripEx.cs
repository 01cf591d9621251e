/*
 * A tool strip that gives itself focus on mouse activation, like StatusStripEx. After a back-color
 * change it calls UpdateToolStripItemColors with false, and after a fore-color change with true.
 */
using System;
using System.Windows.Forms;
using System.Security.Permissions;


namespace Prinotix.Sweep
{
    public sealed class ToolStripEx : ToolStrip
    {
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            if ((m.Msg == WinApi.User32.WM_MOUSEACTIVATE) && CanFocus && !Focused)
            {
                Focus();
            }
            base.WndProc(ref m);
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            this.UpdateToolStripItemColors(false);
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            base.OnForeColorChanged(e);
            this.UpdateToolStripItemColors(true);
        }
    }
}
