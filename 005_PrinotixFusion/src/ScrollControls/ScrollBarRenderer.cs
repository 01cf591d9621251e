/*
 * Paints the custom scroll bar parts with GDI+: a flat background, a thumb inset from its track,
 * and arrow buttons. Each public drawing method returns without painting when the target rectangle
 * is empty, the clip is empty, or the rectangle lies outside the visible clip. Every arrow starts
 * as a downward triangle that GetArrowDownButtonImage paints into a new transparent bitmap. The
 * vertical and horizontal helpers then rotate that bitmap into the wanted direction and draw it
 * over the button. Thumb and arrow colors are offsets of the caller's background color from
 * ColorTheme.GetOffsetColor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Fusion.VisualStyles;
using Prinotix.Sweep.ScrollControls;

namespace Prinotix.Fusion.ScrollControls
{
	internal static class ScrollBarRenderer
	{
		private static Color[] _trackColors;

		static ScrollBarRenderer()
		{
			_trackColors = new Color[2];
			_trackColors[0] = Color.FromArgb(204, 204, 204);
			_trackColors[1] = Color.FromArgb(220, 220, 220);
		}
		public static void DrawBackground(Graphics g, Rectangle rect, Color backGround)
		{
			if(g == null)
				return;
			if((rect.IsEmpty || g.IsVisibleClipEmpty || !g.VisibleClipBounds.IntersectsWith(rect)))
			{
				return;
			}

            // Rectangle.IsEmpty is only true when all four values are zero, so this catches zero
            // or negative sizes at any other position before a fill is tried.
            if (rect.Width < 1 || rect.Height < 1) return;
            using(Brush b = new SolidBrush(backGround))
            {
                g.FillRectangle(b, rect);
            }
		}

        public static void DrawThumb(Graphics g, Rectangle rect, ScrollBarState state, ScrollOrientation orientation, Color backGround)
        {
            if(g == null)
                return;
			// A disabled bar gets no thumb at all rather than a dimmed one.
			if((rect.IsEmpty || g.IsVisibleClipEmpty || !g.VisibleClipBounds.IntersectsWith(rect)) || state == ScrollBarState.Disabled)
			{
				return;
			}

            Rectangle rThumb = rect;
            // The thumb is narrowed across the bar by a quarter of the bar's thickness on each
            // side and shortened by 1 px at each end. For example, a vertical track 16 wide and 40
            // tall gives a thumb 8 wide and 38 tall at X+4. With integer division, a bar under 4
            // px thick is not narrowed.
            if(orientation == ScrollOrientation.VerticalScroll)
            {
                rThumb.Inflate(-rect.Width / 4, -1);
            }
            else
            {
                rThumb.Inflate(-1, -rect.Height / 4);
            }

            if (rThumb.Width < 1 || rThumb.Height < 1) return;
            // The state's numeric enum value is used directly as the color offset, so each state
            // gives its own shade.
            Color c = ColorTheme.GetOffsetColor(backGround, (int)state);
            using (Brush b = new SolidBrush(c))
            {
                g.FillRectangle(b, rThumb);
            }
        }

        public static void DrawArrowButton(Graphics g, Rectangle rect, ScrollBarArrowButtonState state, bool arrowUp, ScrollOrientation orientation, Color backGround)
        {
            // Unlike the other two public methods, a null Graphics here throws instead of
            // returning quietly.
            if(g == null)
            {
                throw new ArgumentNullException(nameof(g));
            }

            if((rect.IsEmpty || g.IsVisibleClipEmpty || !g.VisibleClipBounds.IntersectsWith(rect)))
            {
                return;
            }

            if (orientation == ScrollOrientation.VerticalScroll)
            {
                DrawArrowButtonVertical(g, rect, state, arrowUp, backGround);
            }
            else
            {
                DrawArrowButtonHorizontal(g, rect, state, arrowUp, backGround);
            }
        }

        private static void DrawArrowButtonVertical(Graphics g, Rectangle rect, ScrollBarArrowButtonState state, bool arrowUp, Color backGround)
        {
            if (rect.Width < 1 || rect.Height < 1) return;
            // The bitmap has the button's own size, so the 180-degree turn for the up arrow keeps
            // its dimensions and DrawImage maps it one to one.
            Rectangle rBitmap = new Rectangle(0, 0, rect.Width, rect.Height);
            using(Image arrowDownButtonImage = GetArrowDownButtonImage(state, rBitmap, backGround))
            {
                if (arrowDownButtonImage == null) return;
                if (arrowUp)
                {
                    arrowDownButtonImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                }
                g.DrawImage(arrowDownButtonImage, rect);
            }
        }

        private static void DrawArrowButtonHorizontal(Graphics g, Rectangle rect, ScrollBarArrowButtonState state, bool arrowUp, Color backGround)
        {
            if (rect.Width < 1 || rect.Height < 1) return;
            // Width and height are swapped because the down arrow is drawn in a portrait bitmap
            // and then turned a quarter, after which it is rect.Width by rect.Height again. For
            // example, a 40x16 button gets a 16x40 bitmap that becomes 40x16.
            Rectangle rBitmap = new Rectangle(0, 0, rect.Height, rect.Width);
            using(Image arrowDownButtonImage = GetArrowDownButtonImage(state, rBitmap, backGround))
            {
                if (arrowDownButtonImage == null) return;
                // A clockwise quarter turn makes the down triangle point left for arrowUp; three
                // quarters make it point right.
                if (arrowUp)
                {
                    arrowDownButtonImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }
                else
                {
                    arrowDownButtonImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                }
                g.DrawImage(arrowDownButtonImage, rect);
            }

        }

        /// <summary>
        /// Returns a new bitmap that the caller owns and must dispose. Returns null when the arrow
        /// would be too small to draw; in that case the bitmap made here is disposed.
        /// </summary>
        private static Image GetArrowDownButtonImage(ScrollBarArrowButtonState state, RectangleF rect, Color backGround)
        {
            // A new 32-bit ARGB bitmap starts fully transparent, so only the triangle covers what
            // is already painted under the button.
            Bitmap bitmap = new Bitmap((int)rect.Width, (int)rect.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using(Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                Color clrBrush;
                // Disabled uses offset 20, normal 45 and active 65, whether the button is the up
                // or the down one; any other state value throws.
                switch (state)
                {
                    case ScrollBarArrowButtonState.DownDisabled:
                    case ScrollBarArrowButtonState.UpDisabled:
                        clrBrush =  ColorTheme.GetOffsetColor(backGround, 20);
                        break;
                    case ScrollBarArrowButtonState.UpNormal:
                    case ScrollBarArrowButtonState.DownNormal:
                        clrBrush = ColorTheme.GetOffsetColor(backGround, 45);
                        break;
                    case ScrollBarArrowButtonState.UpActive:
                    case ScrollBarArrowButtonState.DownActive:
                        clrBrush = ColorTheme.GetOffsetColor(backGround, 65);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(state), state, null);
                }

                PointF[] downArrow = new PointF[3];

                float width = rect.Width;
                float quarterHeight = rect.Height / 4;
                // Shrinks the arrow to the middle of the button. For a 16x16 button: quarterHeight is 4,
                // so the triangle's box is inset 4 px on each side horizontally and 6 px
                // vertically, leaving a box 8 wide and 4 tall.
                rect.Inflate((int)(-width / 3.5), -(quarterHeight + 2));
                if (rect.Width < 1 || rect.Height < 1)
                {
                    bitmap.Dispose();
                    return null;
                }
                // Top-left, top-right and bottom-center of the inset box form a triangle pointing
                // down; every other direction comes from rotating this one.
                downArrow[0] = new PointF(rect.X, rect.Y);
                downArrow[1] = new PointF(rect.Right, rect.Y);
                downArrow[2] = new PointF(rect.X + rect.Width / 2, rect.Bottom);

                using(Brush brush = new SolidBrush(clrBrush))
                {
                    g.FillPolygon(brush, downArrow);
                }
            }
            return bitmap;
        }
	}
}
