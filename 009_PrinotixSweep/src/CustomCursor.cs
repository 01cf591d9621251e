using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace Prinotix.Sweep
{
	/// <summary>
	/// Provides method that is used to create a <see cref="System.Windows.Forms.Cursor"/>
	/// </summary>
	public static class CustomCursor
	{
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern IntPtr CreateIconIndirect(ref Win32Cursor.IconInfo icon);

		/// <summary>
		/// Creates the cursor.
		/// </summary>
		/// <param name="bmp">The BMP.</param>
		/// <param name="xHotSpot">The x hot spot.</param>
		/// <param name="yHotSpot">The y hot spot.</param>
		/// <returns></returns>
		[EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
		public static Cursor CreateCursor(Bitmap bmp, int xHotSpot, int yHotSpot)
		{
			var iconInfo = new Win32Cursor.IconInfo();

			// The HICON from GetHicon is used only as a source for its bitmaps; it and the bitmaps
			// in iconInfo are freed once the cursor is made.
			IntPtr hicon = bmp.GetHicon();
			Win32Cursor.GetIconInfo(hicon, ref iconInfo);
			iconInfo.xHotspot = xHotSpot;
			iconInfo.yHotspot = yHotSpot;
			// fIcon set to false makes CreateIconIndirect build a cursor, so the hot spot values
			// apply.
			iconInfo.fIcon = false;

			var cursor = new Cursor(CreateIconIndirect(ref iconInfo));
			Win32Cursor.DestroyIcon(hicon);
			Win32Cursor.DeleteObject(iconInfo.hbmMask);
			Win32Cursor.DeleteObject(iconInfo.hbmColor);
			return cursor;
		}
	}
}
