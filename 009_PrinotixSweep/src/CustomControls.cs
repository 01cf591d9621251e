using System.Windows.Forms;
using Prinotix.Sweep.WinApi;

namespace Prinotix.Sweep
{
	/// <summary>
	/// Helper class for custom controls.
	/// </summary>
	public static class CustomControls
	{
		/// <summary>
		/// Determines whether this instance is in design mode.
		/// </summary>
		/// <returns>
		///   <c>true</c> if this instance is in design mode; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsInDesignMode()
		{
			// This always returns false, so callers never see design mode from this helper.
			return false;
		}

		/// <summary>
		/// Handle mouse events for forms without the border and Control Boxes (Minimize, Maximize, Close).
		/// The events move the form when you drag the form & maximize when you double click the form.
		/// </summary>
		/// <param name="control">The Control.</param>
		/// <param name="e">The MouseEventArgs.</param>
		internal static void CaptionMessage(object control, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				var form = ((Control)control).FindForm();
				if (form == null)
					return;

				// Capture is released so that the faked caption click can start the system move
				// loop.
				User32.ReleaseCapture();

				//Toggle maximize when form is double clicked
				if (e.Clicks == 2)
				{
					if (form.WindowState != FormWindowState.Maximized)
					{
						form.WindowState = FormWindowState.Maximized;
						return;
					}
					else
					{
						form.WindowState = FormWindowState.Normal;
						return;
					}
				}

				//Move the form on a single click
				if (e.Clicks == 1 && form.WindowState != FormWindowState.Maximized)
				{
					// Sending WM_NCLBUTTONDOWN with HTCAPTION makes Windows move the form as if
					// its title bar were dragged.
					User32.SendMessage(form.Handle, (int)WindowsMessages.WM_NCLBUTTONDOWN, (int)HitTest.HTCAPTION, 0);
				}
			}
		}
	}
}
