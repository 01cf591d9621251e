/*
 * Paints the parts of a flat, owner-drawn scroll bar onto a supplied Graphics: a solid background,
 * a thumb inset from the track and filled with a color offset from the background by the thumb
 * state, and arrow buttons drawn as filled triangles. Both arrow directions start from one
 * down-pointing triangle bitmap built by GetArrowDownButtonImage. The vertical and horizontal
 * helpers rotate that bitmap to the needed direction, draw it and then dispose it. Each public
 * method returns without drawing when the target rectangle is empty or lies outside the visible
 * clip, but DrawArrowButton throws on a null Graphics while the other two return.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Prinotix.Sweep.WinApi;
using Prinotix.Sweep.VisualStyles;
using ColorTheme = Prinotix.Sweep.VisualStyles.ColorTheme;

namespace Prinotix.Sweep.ScrollControls
{
    internal static class ScrollBarRenderer
    {
        private static Color[] trackColors;

        static ScrollBarRenderer()
        {
            trackColors = new Color[] { Color.FromArgb(204, 204, 204), Color.FromArgb(220, 220, 220) };
        }

        /// <summary>
        /// Fills rect with the background color; a null Graphics is ignored rather than thrown on.
        /// </summary>
        public static void DrawBackground(Graphics g, Rectangle rect, Color backGround)
        {
            if (g == null)
            {
                return;
            }
            // Skipping rectangles outside the visible clip avoids creating a brush for a fill that
            // would paint nothing.
            if (rect.IsEmpty || g.IsVisibleClipEmpty || !g.VisibleClipBounds.IntersectsWith(rect))
            {
                return;
            }
            if (rect.Width < 1 || rect.Height < 1)
            {
                return;
            }

            using (Brush brush = new SolidBrush(backGround))
            {
                g.FillRectangle(brush, rect);
            }
        }

        /// <summary>
        /// Draws the thumb as a bar narrower than rect across the scroll direction; a Disabled
        /// state draws nothing, so the track background shows through.
        /// </summary>
        public static void DrawThumb(Graphics g, Rectangle rect, ScrollBarState state, ScrollOrientation orientation, Color backGround)
        {
            if (g == null)
            {
                return;
            }
            if (rect.IsEmpty || g.IsVisibleClipEmpty || !g.VisibleClipBounds.IntersectsWith(rect) || state == ScrollBarState.Disabled)
            {
                return;
            }

            Rectangle thumbRect = rect;

            // Example: a vertical thumb in a 16 x 100 rect shrinks by 4 on each side and by 1 at
            // top and bottom, giving 8 x 98 offset by (4, 1) inside rect; a horizontal thumb
            // shrinks its height by a quarter on each side in the same way.
            if (orientation == ScrollOrientation.VerticalScroll)
            {
                thumbRect.Inflate(-rect.Width / 4, -1);
            }
            else
            {
                thumbRect.Inflate(-1, -rect.Height / 4);
            }

            // A vertical rect only 2 pixels tall, for instance, has no height left after the
            // inset, so nothing is drawn.
            if (thumbRect.Width < 1 || thumbRect.Height < 1)
            {
                return;
            }

            // The state's numeric value is passed directly as the offset from the background
            // color.
            using (Brush thumbBrush = new SolidBrush(ColorTheme.GetOffsetColor(backGround, (int)state)))
            {
                g.FillRectangle(thumbBrush, thumbRect);
            }
        }

        public static void DrawArrowButton(Graphics g, Rectangle rect, ScrollBarArrowButtonState state, bool arrowUp, ScrollOrientation orientation, Color backGround)
        {
            if (g == null)
            {
                throw new ArgumentNullException("g");
            }
            if (rect.IsEmpty || g.IsVisibleClipEmpty || !g.VisibleClipBounds.IntersectsWith(rect))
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
            if (rect.Width < 1 || rect.Height < 1)
            {
                return;
            }

            // The bitmap starts at the origin with the button's own size, so it can be drawn into
            // rect without scaling.
            Rectangle imageRect = new Rectangle(0, 0, rect.Width, rect.Height);

            using (Image btnImg = GetArrowDownButtonImage(state, imageRect, backGround))
            {
                if (btnImg == null)
                {
                    return;
                }

                // The source triangle points down; a half turn makes it point up.
                if (arrowUp)
                {
                    btnImg.RotateFlip(RotateFlipType.Rotate180FlipNone);
                }

                g.DrawImage(btnImg, rect);
            }
        }

        private static void DrawArrowButtonHorizontal(Graphics g, Rectangle rect, ScrollBarArrowButtonState state, bool arrowUp, Color backGround)
        {
            // Width and height are swapped because the quarter turn below turns a Height x Width
            // bitmap back into rect's shape. Example: a 20 x 16 button gets a 16 x 20 image, which
            // becomes 20 x 16 after rotating.
            Rectangle imageRect = new Rectangle(0, 0, rect.Height, rect.Width);

            using (Image btnImg = GetArrowDownButtonImage(state, imageRect, backGround))
            {
                if (btnImg == null)
                {
                    return;
                }

                // Turning the down triangle 90 degrees clockwise makes it point left for the
                // arrowUp button; 270 degrees makes it point right.
                if (arrowUp)
                {
                    btnImg.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }
                else
                {
                    btnImg.RotateFlip(RotateFlipType.Rotate270FlipNone);
                }

                g.DrawImage(btnImg, rect);
            }
        }

        /// <summary>
        /// Returns a new bitmap that the caller owns and must dispose, holding a down-pointing
        /// triangle centered horizontally. rect is a value copy, so the Inflate below changes only
        /// this local rectangle.
        /// </summary>
        private static Image GetArrowDownButtonImage(ScrollBarArrowButtonState state, RectangleF rect, Color backGround)
        {
            Bitmap btnImage = new Bitmap((int)rect.Width, (int)rect.Height, PixelFormat.Format32bppArgb);

            using (Graphics g = Graphics.FromImage(btnImage))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;

                Color btnColor;
                // Disabled, normal and active states map to offsets of 20, 45 and 65 from the
                // background; any other state value throws.
                switch (state)
                {
                    case ScrollBarArrowButtonState.UpDisabled:
                    case ScrollBarArrowButtonState.DownDisabled:
                        btnColor = ColorTheme.GetOffsetColor(backGround, 20);
                        break;
                    case ScrollBarArrowButtonState.UpNormal:
                    case ScrollBarArrowButtonState.DownNormal:
                        btnColor = ColorTheme.GetOffsetColor(backGround, 45);
                        break;
                    case ScrollBarArrowButtonState.UpActive:
                    case ScrollBarArrowButtonState.DownActive:
                        btnColor = ColorTheme.GetOffsetColor(backGround, 65);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("state", state, null);
                }

                PointF[] points = new PointF[3];

                float width = rect.Width;
                float height = rect.Height / 4.0f;

                // Worked example for a 16 x 16 image: width is 16 and height is 4, so the inflate
                // amounts are (int)(-16 / 3.5) = -4 and -6, leaving an 8 x 4 rect at (4, 6). The
                // triangle then runs from (4, 6) and (12, 6) to its tip at (8, 10).
                rect.Inflate((int)(-width / 3.5), -(height + 2));

                if (rect.Width < 1.0f || rect.Height < 1.0f)
                {
                    // Too small for a visible triangle; callers treat null as "draw nothing". The
                    // bitmap created above is disposed in this case.
                    btnImage.Dispose();
                    return null;
                }

                points[0] = new PointF(rect.X, rect.Y);
                points[1] = new PointF(rect.Right, rect.Y);
                points[2] = new PointF(rect.X + rect.Width / 2, rect.Bottom);

                using (Brush triangleBrush = new SolidBrush(btnColor))
                {
                    g.FillPolygon(triangleBrush, points);
                }
            }
            return btnImage;
        }
    }
}
