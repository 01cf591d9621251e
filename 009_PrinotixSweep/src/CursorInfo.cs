using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Prinotix.Sweep
{
	/// <summary>
	/// Retrieve the size of a mouse cursor for precision editing on screen captures, to avoid mouse cursor hidden.
	/// </summary>
	public static class CursorInfo
	{
		/// <summary>
		/// Determines the size of the <see cref="Cursors"/>
		/// </summary>
		/// <returns>Size of the current cursor</returns>
		public static Size GetActualSize()
		{
			var cursorInfo = new Win32Cursor.CURSORINFO();
			var iconInfo = new Win32Cursor.IconInfo();

			// cbSize must be set before GetCursorInfo, but the out parameter lets the call
			// overwrite the struct.
			cursorInfo.cbSize = Marshal.SizeOf(cursorInfo);

			// 1: the cursor is showing
			if (Win32Cursor.GetCursorInfo(out cursorInfo) && cursorInfo.flags == 1)
			{
				// The cursor is copied so its bitmaps can be read without touching the live system
				// cursor.
				var hicon = Win32Cursor.CopyIcon(cursorInfo.hCursor);

				if (Win32Cursor.GetIconInfo(hicon, ref iconInfo))
				{
					Bitmap bitmap = Image.FromHbitmap(iconInfo.hbmMask);

					int w = 0, h = 0;

					for (int i = 0; i < bitmap.Width; i++)
					{
						for (int j = 0; j < bitmap.Height; j++)
						{
							Color c = bitmap.GetPixel(i, j);

							// Black mask pixels are the opaque cursor area. The result is the
							// largest black X and Y index, not a pixel count, e.g. a black pixel
							// at (10,15) gives 10x15.
							if (c.R + c.G + c.B == 0)
							{
								if (i > w) w = i;
								if (j > h) h = j;
							}
						}
					}

					bitmap.Dispose();

					if (hicon != IntPtr.Zero)
						Win32Cursor.DestroyIcon(hicon);

					if (iconInfo.hbmColor != IntPtr.Zero)
						Win32Cursor.DeleteObject(iconInfo.hbmColor);

					if (iconInfo.hbmMask != IntPtr.Zero)
						Win32Cursor.DeleteObject(iconInfo.hbmMask);

					if (cursorInfo.hCursor != IntPtr.Zero)
						Win32Cursor.DeleteObject(cursorInfo.hCursor);

					return new Size(w, h);
				}
				else
				{
					if (hicon != IntPtr.Zero)
						Win32Cursor.DestroyIcon(hicon);

					if (iconInfo.hbmColor != IntPtr.Zero)
						Win32Cursor.DeleteObject(iconInfo.hbmColor);

					if (iconInfo.hbmMask != IntPtr.Zero)
						Win32Cursor.DeleteObject(iconInfo.hbmMask);
				}
			}

			if (cursorInfo.hCursor != IntPtr.Zero)
				Win32Cursor.DeleteObject(cursorInfo.hCursor);

			// Size.Empty is returned when the cursor is hidden or its icon info cannot be read.
			return Size.Empty;
		}
	}
}
