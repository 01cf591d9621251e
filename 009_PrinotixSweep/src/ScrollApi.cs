/*
 * Finds the on-screen rectangle of a scroll bar's thumb, and tests whether a window has a scroll
 * bar style, using the Win32 GetScrollBarInfo call and the window style flags. Both public
 * GetScrollBarInfo overloads pick an object ID. The ScrollBar overload treats the control itself
 * as the bar, and the handle overload chooses a window's vertical or horizontal bar. Both then
 * share one private helper that fills a SCROLLBARINFO and turns its thumb offsets into a
 * Rectangle. An empty Rectangle means failure, so each overload returns false exactly when the
 * helper produced an empty result.
 */
using Prinotix.Sweep.WinApi;
using Prinotix.Sweep.WinApi.Drawing;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Prinotix.Sweep
{
    internal static class ScrollApi
    {
        #region << Scroll Api >>
        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetScrollBarInfo(IntPtr hWnd, uint idObject, ref SCROLLBARINFO psbi);
        /// <summary>
        /// Mirrors the native SCROLLBARINFO layout field for field; sequential layout and the fixed
        /// rgstate array keep the marshaled size and offsets matching what user32 expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SCROLLBARINFO
        {
            /// <summary>
            /// Must hold the marshaled struct size before the call, which the private helper sets
            /// from Marshal.SizeOf.
            /// </summary>
            public int cbSize;
            public RECT rcScrollBar;
            public int dxyLineButton;
            /// <summary>
            /// xyThumbTop and xyThumbBottom are the positions of the thumb's two ends along the
            /// bar, measured from the bar rectangle's top or left edge.
            /// </summary>
            public int xyThumbTop;
            public int xyThumbBottom;
            public int reserved;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public int[] rgstate;
            public override string ToString()
            {
                string states = "";
                foreach (int state in rgstate)
                {
                    states += ", " + state.ToString();
                }
                return string.Format("cbSize:{0} rcScrollBar:{1} dxyLineButton:{2} xyThumbTop:{3} xyThumbBottom:{4} reserved:{5} rgstate:{6}", cbSize, rcScrollBar, dxyLineButton, xyThumbTop, xyThumbBottom, reserved, states.TrimEnd(',', ' '));
            }
        }
        private const uint OBJID_HSCROLL = 0xFFFFFFFA;//-6
        private const uint OBJID_VSCROLL = 0xFFFFFFFB;//-5
        private const uint OBJID_CLIENT = 0xFFFFFFFC;//-4
        public static bool GetScrollBarInfo(ScrollBar scroll, out Rectangle thumbRectangle)
        {
            ScrollOrientation orientation = scroll is VScrollBar
                  ? ScrollOrientation.VerticalScroll
                  : ScrollOrientation.HorizontalScroll;
            // The ScrollBar control's handle is the bar itself, so its client object ID is passed;
            // orientation only decides how the thumb offsets are applied.
            thumbRectangle = GetScrollBarInfo(scroll.Handle, orientation, OBJID_CLIENT);
            return !thumbRectangle.IsEmpty;
        }
        public static bool GetScrollBarInfo(IntPtr hWnd, ScrollOrientation scrollDirection, out Rectangle thumbRectangle)
        {
            uint idObject = scrollDirection == ScrollOrientation.VerticalScroll ? OBJID_VSCROLL : OBJID_HSCROLL;
            thumbRectangle = GetScrollBarInfo(hWnd, scrollDirection, idObject);
            return !thumbRectangle.IsEmpty;
        }
        public static bool IsScrollbarVisible(IntPtr hWnd, ScrollOrientation scrollOrientation)
        {
            User32.WindowStyleFlags requestedStyle = (scrollOrientation == ScrollOrientation.VerticalScroll
                ? User32.WindowStyleFlags.WS_VSCROLL
                : User32.WindowStyleFlags.WS_HSCROLL);
            // Visibility is read from the window's WS_VSCROLL or WS_HSCROLL style bit alone, and
            // both the bit and the flags must match for true.
            return (User32.GetWindowStyleFlags(hWnd) & requestedStyle) == requestedStyle;
        }
        private static Rectangle GetScrollBarInfo(IntPtr hWnd, ScrollOrientation scrollDirection, uint idObject)
        {
            var result = new Rectangle();
            var scrollInfo = new SCROLLBARINFO();
            scrollInfo.cbSize = Marshal.SizeOf(scrollInfo);
            // Any return value other than 1 leaves result as the empty Rectangle.
            if (ScrollApi.GetScrollBarInfo(hWnd, idObject, ref scrollInfo) != 1)
                return result;
            if (scrollDirection == ScrollOrientation.VerticalScroll)
            {
                // Example: bar rectangle Left 100, Top 50, Right 117 with thumb offsets 20 to 60
                // gives a thumb at (100, 70) sized 17 by 40, spanning the bar's full width.
                var location = new Point(scrollInfo.rcScrollBar.Left, (scrollInfo.rcScrollBar.Top + scrollInfo.xyThumbTop));
                var height = scrollInfo.xyThumbBottom - scrollInfo.xyThumbTop;
                result = new Rectangle(location, new Size(scrollInfo.rcScrollBar.Right - scrollInfo.rcScrollBar.Left, height));
            }
            else
            {
                // The horizontal case swaps axes: the offsets move along X and the thumb takes the
                // bar's full height.
                var location = new Point(scrollInfo.rcScrollBar.Left + scrollInfo.xyThumbTop, scrollInfo.rcScrollBar.Top);
                var width = scrollInfo.xyThumbBottom - scrollInfo.xyThumbTop;
                result = new Rectangle(location, new Size(width, scrollInfo.rcScrollBar.Bottom - scrollInfo.rcScrollBar.Top));
            }
            return result;
        }
        #endregion
    }
}
