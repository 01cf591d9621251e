/*
 * A status strip that gives itself keyboard focus on WM_MOUSEACTIVATE when it can take focus and
 * does not already have it, then passes the message to the base handler as usual.
 */
using System;
using System.Security.Permissions;
using System.Windows.Forms;

namespace Prinotix.Sweep
{
    public sealed class StatusStripEx : StatusStrip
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
    }
}
