using System.Security.Permissions;
using System.Windows.Forms;
using Prinotix.Sweep.WinApi;

namespace Prinotix.Sweep
{
	/// <summary>
	/// TableLayoutPanel with double buffering
	/// </summary>
	public class TableLayoutPanelEx : TableLayoutPanel
	{
		/// <summary>
		/// Raises the <see cref="Control.CreateControl()"/> event.
		/// </summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			// These styles are set after base creation, so they do not apply before the handle
			// exists.
			SetStyle(ControlStyles.CacheText | ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, false);
		}

		/// <summary>
		/// Gets a value containing the required creation parameters when the handle to the control is created.
		/// </summary>
		protected override CreateParams CreateParams
		{
			[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
			get
			{
				var cp = base.CreateParams;
				// WS_EX_COMPOSITED makes Windows paint the panel and its children together off
				// screen, which reduces flicker while resizing.
				cp.ExStyle |= (int)ExtendedWindowStyles.WS_EX_COMPOSITED;

				return cp;
			}
		}
	}
}
