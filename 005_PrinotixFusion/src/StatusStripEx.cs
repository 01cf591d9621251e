using System.Windows.Forms;
using System;
using System.Security.Permissions;

namespace Prinotix.Fusion
{
	public sealed class StatusStripEx : StatusStrip
	{
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == 0x0021 && CanFocus && !Focused) Focus();
			base.WndProc(ref m);
		}
	}
}
