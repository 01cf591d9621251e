/*
 * Gives the status strip focus when a mouse click activates it while it can take focus but lacks
 * it, before normal message handling.
 */
using System.Windows.Forms;
using System;
using System.Security.Permissions;
using Prinotix.Sweep.WinApi;

namespace Prinotix.Fusion
{
	public sealed class StatusStripEx : StatusStrip
	{
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == User32.WM_MOUSEACTIVATE && CanFocus && !Focused) Focus();
			base.WndProc(ref m);
		}
	}
}
