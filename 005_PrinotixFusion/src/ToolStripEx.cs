/*
 * Tool strip that takes focus when a click activates it. It re-applies item colours through
 * UpdateToolStripItemColors whenever its back or fore colour changes, passing true only for a fore
 * colour change.
 */
using System;
using System.Windows.Forms;
using System.Security.Permissions;
using Prinotix.Sweep.WinApi;
using Prinotix.Sweep;

namespace Prinotix.Fusion
{
	public sealed class ToolStripEx : ToolStrip
	{
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == User32.WM_MOUSEACTIVATE && CanFocus && !Focused) Focus();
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
