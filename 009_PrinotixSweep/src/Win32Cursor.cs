/*
 * Declares the user32 and gdi32 calls and structs used to read the current cursor and its bitmaps.
 * In Win32 the usual order is GetCursorInfo, then CopyIcon on its hCursor, then GetIconInfo on the
 * copy. Afterwards DeleteObject frees hbmMask and hbmColor, and DestroyIcon frees the copied icon.
 */
using System;
using System.Runtime.InteropServices;
using Prinotix.Sweep.WinApi.Drawing;

namespace Prinotix.Sweep
{
    public static class Win32Cursor
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct IconInfo
        {
            public bool fIcon;
            public int xHotspot;
            public int yHotspot;
            public IntPtr hbmMask;
            public IntPtr hbmColor;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CURSORINFO
        {
            /// <summary>
            /// Set this to the struct size, e.g. Marshal.SizeOf(typeof(CURSORINFO)), before calling
            /// GetCursorInfo, which fails otherwise.
            /// </summary>
            public int cbSize;
            public int flags;
            public IntPtr hCursor;
            public POINT ptScreenPos;
        }

        [DllImport("user32.dll")]
        public static extern bool GetCursorInfo(out CURSORINFO cursorInfo);

        [DllImport("user32.dll")]
        public static extern IntPtr CopyIcon(IntPtr hIcon);

        [DllImport("user32.dll")]
        public static extern bool GetIconInfo(IntPtr hIcon, ref IconInfo iconInfo);

        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
