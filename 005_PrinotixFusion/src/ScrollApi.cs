using Prinotix.Sweep.WinApi;
using Prinotix.Sweep.WinApi.Drawing;
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Prinotix.Fusion
{
    internal static class ScrollApi
    {
        private const uint OBJID_HSCROLL = 0xFFFFFFFA;
        private const uint OBJID_VSCROLL = 0xFFFFFFFB;
        private const uint OBJID_CLIENT = 0xFFFFFFFC;

        /// <summary>
        /// To receive more information about a scroll bar, use the GetScrollBarInfo function.
        /// </summary>
        /// <param name="hWnd">Handle of the scroll bar. Not for retrieving information about a standard window scroll bar </param>
        /// <param name="idObject">Which scroll bar, can be one of the following values:
        /// OBJID_VSCROLL = 0xFFFFFFFB Scroll bar is vertical.
        /// OBJID_CLIENT = 0xFFFFFFFC Scroll bar that is part of the client area.
        /// OBJID_HSCROLL = 0xFFFFFFFA Scroll bar is horizontal.
        /// </param>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetScrollBarInfo(IntPtr hWnd, uint idObject, ref SCROLLBARINFO psbi);

        /// <summary>
        /// Gets the thumb rectangle of the specified <see cref="ScrollBar"/> control
        /// and a value indicating whether it could be determined.
        /// </summary>
        /// <param name="scroll"></param>
        /// <param name="thumbRectangle"></param>
        public static bool GetScrollBarInfo(ScrollBar scroll, out Rectangle thumbRectangle)
        {
            ScrollOrientation scrollOrientation = scroll is VScrollBar ? ScrollOrientation.VerticalScroll : ScrollOrientation.HorizontalScroll;
            // A standalone ScrollBar control is its own scroll bar, so it is queried with
            // OBJID_CLIENT rather than a vertical or horizontal window object id.
            thumbRectangle = GetScrollBarInfo(scroll.Handle, scrollOrientation, OBJID_CLIENT);
            // An empty rectangle means the query failed, so it is returned as false.
            return !thumbRectangle.IsEmpty;
        }

        /// <summary>
        /// Gets a value indicating if <see cref="IntPtr"/> with specified parameters has scroll bar
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="scrollDirection"></param>
        /// <param name="thumbRectangle"></param>
        public static bool GetScrollBarInfo(IntPtr hWnd, ScrollOrientation scrollDirection, out Rectangle thumbRectangle)
        {
            // For a window's own scroll bars the object id picks which one is read; any
            // orientation other than vertical is treated as horizontal.
            uint idObject = (scrollDirection == ScrollOrientation.VerticalScroll) ? OBJID_VSCROLL : OBJID_HSCROLL;

            thumbRectangle = GetScrollBarInfo(hWnd, scrollDirection, idObject);
            return !thumbRectangle.IsEmpty;
        }

        /// <summary>
        /// Gets a value indicating if the scrollbar on the specified <see cref="IntPtr"/>
        /// is visible or not. 
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="scrollOrientation"></param>
        public static bool IsScrollbarVisible(IntPtr hWnd, ScrollOrientation scrollOrientation)
        {
            var styleFlag = (scrollOrientation == ScrollOrientation.VerticalScroll)
                ? User32.WindowStyleFlags.WS_VSCROLL
                : User32.WindowStyleFlags.WS_HSCROLL;

            var windowStyle = User32.GetWindowStyleFlags(hWnd);

            // The bar counts as visible only when its style bit is set in the window style.
            return (windowStyle & styleFlag) == styleFlag;
        }


        #region Private helper methods
        /// <summary>
        /// Gets the thumb of the scroll bar as a <see cref="Rectangle"/>,
        /// or an empty rectangle if the information could not be retrieved.
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="scrollDirection"></param>
        /// <param name="idObject"></param>
        private static Rectangle GetScrollBarInfo(IntPtr hWnd, ScrollOrientation scrollDirection, uint idObject)
        {
            var scrollBarRect = Rectangle.Empty;
            // Create SCROLLBARINFO struct
            SCROLLBARINFO info = new SCROLLBARINFO();
            // cbSize must be set to the marshalled struct size before the call, or the call fails.
            info.cbSize = Marshal.SizeOf(info);

            // Call helper function
            int retVal = GetScrollBarInfo(hWnd, idObject, ref info);

            // Any result other than 1 is treated as failure and gives an empty rectangle.
            if (retVal != 1)
            {
                return scrollBarRect;
            }

            // Thumb offsets are measured along the bar from its rectangle's start, so they are
            // added to Top for a vertical bar and to Left for a horizontal one. Example:
            // rcScrollBar.Top 100, xyThumbTop 17, xyThumbBottom 57 gives a thumb at y 117 that is
            // 40 high, spanning the bar's full width.
            if (scrollDirection == ScrollOrientation.VerticalScroll)
            {
                Point loc = new Point(info.rcScrollBar.Left, info.rcScrollBar.Top + info.xyThumbTop);
                int height = info.xyThumbBottom - info.xyThumbTop;
                scrollBarRect = new Rectangle(loc, new Size((info.rcScrollBar.Right - info.rcScrollBar.Left), height));
            }
            else
            {
                Point loc = new Point(info.rcScrollBar.Left + info.xyThumbTop, info.rcScrollBar.Top);
                int width = info.xyThumbBottom - info.xyThumbTop;
                scrollBarRect = new Rectangle(loc, new Size(width, info.rcScrollBar.Bottom - info.rcScrollBar.Top));
            }

            return scrollBarRect;
        }
        #endregion


        /// <summary>
        /// value returned from the API that contains the coordinates of the
        /// scrollbar area and also the coordinates (relative to the scrollbar area)
        /// of the thumb. Most of the time, the scrollbar area is different from the
        /// scrollbar itself as the scrollbar area is actually where all the scrolling
        /// activities take place rather than the actual getting the length and coordinate
        /// of the scrollbar.
        /// </summary>
        private struct SCROLLBARINFO
        {
            public int cbSize;
            public RECT rcScrollBar;
            public int dxyLineButton;
            public int xyThumbTop;
            public int xyThumbBottom;
            public int reserved;
            /// <summary>
            /// Field order and the fixed length of six must match the native layout, because
            /// Marshal.SizeOf and the call depend on it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public int[] rgstate;

            /// <summary>
            /// Lists the state entries comma-separated, with the leading separator removed.
            /// </summary>
            public override string ToString()
            {
                var flags = "";
                foreach (var item in rgstate)
                    flags += ", " + item.ToString();
                return string.Format("cbSize:{0} rcScrollBar:{1} dxyLineButton:{2} " +
                    "xyThumbTop:{3} xyThumbBottom:{4} reserved:{5} rgstate:{6}",
                    cbSize, rcScrollBar, dxyLineButton,
                    xyThumbTop, xyThumbBottom, reserved, flags.TrimEnd(',', ' '));
            }
        }
    }
}
