/*
 * Win32 RECT of four edge ints, not a width and height, with conversions to and from Rectangle.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace Prinotix.Sweep.WinApi.Drawing
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        /// <summary>
        /// Rectangle(10, 20, 30, 40) gives Left 10, Top 20, Right 40, Bottom 60; Size then returns
        /// 30 by 40.
        /// </summary>
        public RECT(Rectangle rectangle)
        {
            Left = rectangle.Left;
            Top = rectangle.Top;
            Right = rectangle.Right;
            Bottom = rectangle.Bottom;
        }

        public Size Size
        {
            get { return new Size(Right - Left, Bottom - Top); }
        }

        public Rectangle ToRectangle()
        {
            return Rectangle.FromLTRB(Left, Top, Right, Bottom);
        }
    }
}
