/*
 * Owner-draw paint routines that theme check boxes, radio buttons and buttons with colours derived
 * from ColorTheme. The caller supplies the control, the PaintEventArgs and whether the mouse is
 * over it; hover is never detected here. A CheckBox or RadioButton with Appearance.Normal is drawn
 * as a glyph plus text. Any other appearance falls through to ButtonPaint, with Checked passed as
 * isChecked. Every image goes through DrawImage, which places it with CalcImageRenderBounds and
 * the ImageLayout align helpers. Disabled images are drawn through a gray ImageAttributes that is
 * cached per thread.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using static Prinotix.Sweep.EnumExtensions;

namespace Prinotix.Fusion.VisualStyles
{
    public static class ButtonRenderer
    {
        /// <summary>
        /// ThreadStatic gives each thread its own instance, and the field starts null on every
        /// thread, so DrawImageDisabled builds it lazily behind a null check instead of using a
        /// static initializer.
        /// </summary>
        [ThreadStatic]
        private static ImageAttributes disabledImageAttr;

        /// <summary>
        /// Only Appearance.Normal is drawn as a box image with text beside it; the box image's
        /// width decides how much horizontal room the text gives up.
        /// </summary>
        internal static void CheckBoxButtonPaint(CheckBox button, bool mouseOver, PaintEventArgs e)
        {
            if (button.Appearance == Appearance.Normal)
            {
                // Clearing with the control's own BackColor erases the previous frame, because
                // every later step draws over this background.
                e.Graphics.Clear(button.BackColor);
                var image = Resources.Properties.Resources.checkbox;
                var textRect = button.ClientRectangle;
                var flags = TextFormatFlags.Default;
                // When HasAnyEnum matches CheckAlign against MiddleLeft or TopLeft, the box is on
                // the left; every other alignment takes the right-hand branch.
                if (button.CheckAlign.HasAnyEnum(ContentAlignment.MiddleLeft, ContentAlignment.TopLeft))
                {
                    // Only loc.X, the left padding, is used here. Example: padding 3, box 16 px
                    // wide, client width 100 gives a text rectangle at X 19 that is 81 px wide,
                    // with Y forced to 0.
                    var loc = new Point(button.Padding.Left, (textRect.Height - image.Height) / 2);
                    textRect.Size -= new Size(image.Width + loc.X, 0);
                    textRect.Location = new Point(textRect.X + image.Width + loc.X, 0);
                }
                else
                {
                    // On the right side the text area only loses the box width, and the text is
                    // drawn right-aligned within what remains.
                    textRect.Size -= new Size(image.Width, 0);
                    flags = TextFormatFlags.Right;
                }

                // A disabled control's text is blended 60% toward the background by
                // GetDisabledColor, so it looks faded but still takes the control's hue.
                Color textColor;
                if (button.Enabled)
                    textColor = button.ForeColor;
                else
                    textColor = ColorTheme.GetDisabledColor(button.ForeColor, button.BackColor);
                // The hover fill is painted before the box image so the image lands on top of it,
                // and it is shown only while enabled.
                if (mouseOver && button.Enabled)
                {
                    // The fill uses the box image's own bounds, shrunk by 3 px per side and moved
                    // 2 px left: a 16x16 box at (2,4) gives a 10x10 fill at (3,7).
                    var rect = CalcImageRenderBounds(image, button.ClientRectangle, button.CheckAlign);
                    rect.Inflate(-3, -3);
                    rect.Location = new Point(rect.Location.X - 2, rect.Location.Y);
                    using (var b = new SolidBrush(ThemeColors.CheckBoxMouseOverColor))
                    {
                        e.Graphics.FillRectangle(b, rect);
                    }
                }

                // DrawImage grays the box when the control is disabled.
                DrawImage(e.Graphics, image, button.ClientRectangle, button.CheckAlign, button.Enabled);

                if (button.Checked)
                {
                    // The check mark is a second image laid over the same bounds; the highlighted
                    // variant is used only while the control is enabled and hovered.
                    Image checkMarkImage = button.Enabled && mouseOver
                        ? Resources.Properties.Resources.check_mark_hightlight
                        : Resources.Properties.Resources.check_mark;
                    DrawImage(
                        e.Graphics,
                        checkMarkImage,
                        button.ClientRectangle,
                        button.CheckAlign,
                        button.Enabled);
                }

                if (!string.IsNullOrEmpty(button.Text))
                {
                    // VerticalCenter is always added. NoPrefix is added when UseMnemonic is off,
                    // so an ampersand prints literally instead of underlining the next character.
                    flags |= TextFormatFlags.VerticalCenter;
                    if (!button.UseMnemonic)
                        flags |= TextFormatFlags.NoPrefix;
                    TextRenderer.DrawText(e.Graphics, button.Text, button.Font, textRect, textColor, flags);
                }
            }
            else
            {
                ButtonPaint(button, mouseOver, e, button.Checked);
            }
        }

        /// <summary>
        /// Works like CheckBoxButtonPaint, but the glyph is drawn as GDI+ ellipses rather than an
        /// image; its size comes from the system radio glyph in the CheckedNormal state.
        /// </summary>
        internal static void RadioButtonPaint(RadioButton button, bool mouseOver, PaintEventArgs e)
        {
            if (button.Appearance == Appearance.Normal)
            {
                e.Graphics.Clear(button.BackColor);
                var glyphSize = RadioButtonRenderer.GetGlyphSize(e.Graphics, System.Windows.Forms.VisualStyles.RadioButtonState.CheckedNormal);
                Rectangle glyphRect;
                var textRect = button.ClientRectangle;
                if (button.CheckAlign.HasAnyEnum(ContentAlignment.MiddleLeft, ContentAlignment.TopLeft))
                {
                    // In the left case the glyph sits at the left padding and is centred
                    // vertically: with a client height of 20 and a glyph height of 13, y is 7/2 =
                    // 3 by integer division.
                    var loc = new Point(button.Padding.Left, (textRect.Height - glyphSize.Height) / 2);
                    textRect.Size -= new Size(glyphSize.Width + loc.X, 0);
                    // The text rectangle is moved to the right of the glyph.
                    textRect.Location = new Point(textRect.X + glyphSize.Width + loc.X, 0);
                    glyphRect = new Rectangle(loc, glyphSize);
                }
                else
                {
                    // In the right case the glyph is flush with the client area's right edge and
                    // uses the same vertical centring.
                    Point loc = new Point(textRect.Right - glyphSize.Width, (textRect.Height - glyphSize.Height) / 2);
                    textRect.Size -= new Size(glyphSize.Width, 0);
                    glyphRect = new Rectangle(loc, glyphSize);
                }

                Color textColor;
                if (button.Enabled)
                    textColor = button.ForeColor;
                else
                    textColor = ColorTheme.GetDisabledColor(button.ForeColor, button.BackColor);
                // The ring uses the text colour, so a disabled glyph fades together with its
                // label.
                var glyphColor = textColor;

                // High-quality smoothing antialiases the circle edges.
                e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
                // A glyph wider than 8 px loses 2 px on each side, so a 13x13 glyph becomes 9x9,
                // offset by 2.
                if (glyphRect.Width > 8)
                    glyphRect.Inflate(-2, -2);

                // The hover fill is painted before the outline so the ring stays visible on top of
                // it.
                if (button.Enabled && mouseOver)
                {
                    using (var b = new SolidBrush(ThemeColors.CheckBoxMouseOverColor))
                    {
                        e.Graphics.FillEllipse(b, glyphRect);
                    }
                }
                using (var pen = new Pen(glyphColor, 1.5F))
                {
                    e.Graphics.DrawEllipse(pen, glyphRect);
                }
                // A checked button gets a filled inner ellipse in the ring colour, switched to
                // white while hovered and enabled so it stands out on the hover fill.
                if (button.Checked)
                {
                    int d = glyphRect.Width - 2;
                    if (d > 0)
                        glyphRect.Inflate(-d, -d);
                    if (button.Enabled && mouseOver)
                        glyphColor = Color.White;
                    using (var b = new SolidBrush(glyphColor))
                    {
                        e.Graphics.FillEllipse(b, glyphRect);
                    }
                }

                // The text alignment follows the glyph's side; textRect already excludes the
                // glyph's width.
                var flags = TextFormatFlags.Default;
                if (button.CheckAlign.HasAnyEnum(ContentAlignment.MiddleLeft, ContentAlignment.TopLeft))
                {
                    flags = TextFormatFlags.Default;
                }
                else
                {
                    flags = TextFormatFlags.Right;
                }

                if (!string.IsNullOrEmpty(button.Text))
                {
                    flags |= TextFormatFlags.VerticalCenter;
                    if (!button.UseMnemonic)
                        flags |= TextFormatFlags.NoPrefix;
                    TextRenderer.DrawText(e.Graphics, button.Text, button.Font, textRect, textColor, flags);
                }
            }
            else
            {
                ButtonPaint(button, mouseOver, e, button.Checked);
            }
        }

        /// <summary>
        /// Draws the parts in a fixed order: background, text, image, flat border, pressed edge,
        /// focus frame. A later part overlays an earlier one.
        /// </summary>
        internal static void ButtonPaint(ButtonBase button, bool mouseOver, PaintEventArgs e, bool isChecked = false)
        {
            Color bgColor;
            // Hover takes precedence over checked, and both apply only while enabled. Example:
            // with BackColor red 200, hover gives gray 220; checked tries 260, which is out of
            // range, so it gives 140.
            if (button.Enabled && (mouseOver || isChecked))
            {
                bgColor = mouseOver
                    ? ColorTheme.GetButtonMouseOverColor(button.BackColor)
                    : ColorTheme.GetButtonCheckedColor(button.BackColor);
            }
            else
            {
                bgColor = button.BackColor;
            }
            e.Graphics.Clear(bgColor);

            Image image = button.Image;
            ContentAlignment imageAlignment = button.ImageAlign;
            var measureRectangle = button.ClientRectangle;
            // With an Image, the layout rectangle shrinks by Padding on every side; otherwise the
            // full client area is kept for the centred background image.
            if (image != null)
            {
                measureRectangle = new Rectangle(
                    measureRectangle.X + button.Padding.Left,
                    measureRectangle.Y + button.Padding.Top,
                    measureRectangle.Width - (button.Padding.Left + button.Padding.Right),
                    measureRectangle.Height - (button.Padding.Top + button.Padding.Bottom));
            }

            if (!string.IsNullOrEmpty(button.Text))
            {
                var color = button.Enabled ? button.ForeColor
                    : ColorTheme.GetDisabledColor(button.ForeColor, button.BackColor);

                // The starting value of middle-centre remains only for a TextAlign that matches
                // none of the cases below.
                var alignment = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
                switch (button.TextAlign)
                {
                    case ContentAlignment.TopLeft:
                        alignment = TextFormatFlags.Default;
                        break;
                    case ContentAlignment.TopCenter:
                        alignment = TextFormatFlags.HorizontalCenter;
                        break;
                    case ContentAlignment.TopRight:
                        alignment = TextFormatFlags.Right;
                        break;
                    case ContentAlignment.MiddleLeft:
                        alignment = TextFormatFlags.VerticalCenter;
                        break;
                    case ContentAlignment.MiddleCenter:
                        alignment = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
                        break;
                    case ContentAlignment.MiddleRight:
                        alignment = TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
                        break;
                    case ContentAlignment.BottomLeft:
                        alignment = TextFormatFlags.Bottom;
                        break;
                    case ContentAlignment.BottomCenter:
                        alignment = TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter;
                        break;
                    case ContentAlignment.BottomRight:
                        alignment = TextFormatFlags.Bottom | TextFormatFlags.Right;
                        break;
                }

                if (!button.UseMnemonic)
                    alignment |= TextFormatFlags.NoPrefix;
                // Inflate with the negated sums removes the summed padding from each side: Padding
                // 2 on all sides takes 4 px off every edge and 8 px off each dimension.
                var txtRect = button.ClientRectangle;
                txtRect.Inflate(-(button.Padding.Right + button.Padding.Left),
                    -(button.Padding.Top + button.Padding.Bottom));
                if (image != null)
                {
                    // paddingRight works out to image.Width, so the text starts image width plus 6
                    // px to the right and loses image width from its width.
                    var paddingRight = measureRectangle.Right - (measureRectangle.Right - image.Width);
                    txtRect = new Rectangle(txtRect.X + paddingRight + 6, txtRect.Y, txtRect.Width - paddingRight, txtRect.Height);
                }

                TextRenderer.DrawText(e.Graphics, button.Text, button.Font, txtRect, color, alignment);
            }

            // Without an Image, BackgroundImage is used instead, always centred; it is drawn after
            // the text and so overlays it.
            if (image == null)
            {
                image = button.BackgroundImage;
                imageAlignment = ContentAlignment.MiddleCenter;
            }

            if (image != null)
            {
                DrawImage(e.Graphics, image, measureRectangle, imageAlignment, button.Enabled);
            }

            // A Flat or Popup button with a positive BorderSize gets a 1-px frame. An Empty
            // BorderColor falls back to GetBorderColor, and a disabled button blends the frame
            // toward the background.
            if ((button.FlatStyle == FlatStyle.Flat || button.FlatStyle == FlatStyle.Popup) &&
                (button.FlatAppearance.BorderSize > 0))
            {
                var color = button.FlatAppearance.BorderColor;
                if (color == Color.Empty)
                    color = ColorTheme.GetBorderColor(button.BackColor);

                if (!button.Enabled)
                    color = ColorTheme.GetDisabledColor(color, button.BackColor);

                var borderRect = button.ClientRectangle;
                // Shrinking by one pixel keeps the frame inside the client area; DrawRectangle
                // covers Width+1 pixels, so the right and bottom edges would otherwise fall
                // outside.
                borderRect.Inflate(-1, -1);
                using (Pen borderPen = new Pen(color, 1))
                {
                    e.Graphics.DrawRectangle(borderPen, borderRect);
                }
            }

            // When checked, or while the left mouse button is held over the button, only the
            // bottom and right edges are drawn, in the border colour offset by 25.
            if (isChecked || (mouseOver && Control.MouseButtons == MouseButtons.Left))
            {
                var baseBorderColor = ColorTheme.GetBorderColor(button.BackColor);
                var checkedBorderColor = ColorTheme.GetOffsetColor(baseBorderColor, 25);
                var borderRect = button.ClientRectangle;
                borderRect.Inflate(-1, -1);
                // The three points form two segments: the bottom edge from left to right, then the
                // right edge from bottom to top.
                Point[] borderCornerPoints = {
                    new Point(borderRect.Left, borderRect.Bottom),
                    new Point(borderRect.Right, borderRect.Bottom),
                    new Point(borderRect.Right, borderRect.Top)
                };
                using (Pen borderPen = new Pen(checkedBorderColor, 1))
                {
                    e.Graphics.DrawLines(borderPen, borderCornerPoints);
                }
            }

            // The focus frame is a thin rectangle in the hover accent colour, shown only while
            // enabled.
            if (button.Focused && button.Enabled)
            {
                var borderColor = ThemeColors.CheckBoxMouseOverColor;
                using (Pen borderPen = new Pen(borderColor, 0.5F))
                {
                    var borderRect = button.ClientRectangle;
                    borderRect.Inflate(-1, -1);
                    e.Graphics.DrawRectangle(borderPen, borderRect);
                }
            }
        }

        // Helper methods
        #region Draw Image

        /// <summary>
        /// Draw given image onto given Graphics instance
        /// <param name="g">graphics to draw onto</param>
        /// <param name="image">Image to ve drawn</param>
        /// <param name="imageRect">
        /// the bounds of the image are used to align the image inside.
        /// </param>
        /// <param name="align">
        /// the image will be aligned relative to the bounds of the image
        /// </param>
        /// <param name="enabled"><c>true</c> to draw the image enabled</param>
        /// </summary>
        internal static void DrawImage(Graphics g, Image image, Rectangle imageRect, ContentAlignment align, bool enabled)
        {
            // A null graphics or image returns silently here, so the ArgumentNullException checks
            // in DrawImageDisabled never fire on this path.
            if (image == null || g == null)
                return;
            Rectangle imageDrawDimensions = CalcImageRenderBounds(image, imageRect, align);
            if (!enabled)
            {
                DrawImageDisabled(g, image, imageDrawDimensions);
            }
            else
            {
                g.DrawImage(image, imageDrawDimensions.X, imageDrawDimensions.Y, imageDrawDimensions.Width,
                    imageDrawDimensions.Height);
            }
        }

        /// <summary>
        /// Calcualte render position for given image and rectangle
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="r">The render rectangle.</param>
        /// <param name="align">The alignment of the image.</param>
        private static Rectangle CalcImageRenderBounds(Image image, Rectangle r, ContentAlignment align)
        {
            var layout = default(ImageLayout);
            layout.r = r;
            int maxw = 0;
            int maxh = 0;
            // Both dimensions shrink by the larger overflow. Example: a 16x16 image in a 10x20
            // area overflows by 6 in width and 0 in height, so it is drawn 10x10.
            if (layout.r.Width < image.Width)
                maxw = image.Width - layout.r.Width;
            if (layout.r.Height < image.Height)
                maxh = image.Height - layout.r.Height;
            var max = Math.Max(maxw, maxh);
            layout.size = new Size(image.Width - max, image.Height - max);

            // The default origin is 2 px inside the top-left corner; TopLeft keeps it, and the
            // other cases replace x, y or both.
            layout.x = layout.r.X + 2;
            var y = layout.r.Y + 2;

            // AlignCenter and AlignRight supply x, and AlignMiddle and AlignBottom supply y; all
            // of them read the scaled size already stored in layout.
            switch (align)
            {
                case ContentAlignment.TopLeft:
                    break;
                case ContentAlignment.TopCenter:
                    layout.x = AlignCenter(ref layout);
                    break;
                case ContentAlignment.TopRight:
                    layout.x = AlignRight(ref layout);
                    break;
                case ContentAlignment.MiddleLeft:
                    y = AlignMiddle(ref layout);
                    break;
                case ContentAlignment.MiddleCenter:
                    layout.x = AlignCenter(ref layout);
                    y = AlignMiddle(ref layout);
                    break;
                case ContentAlignment.MiddleRight:
                    layout.x = AlignRight(ref layout);
                    y = AlignMiddle(ref layout);
                    break;
                case ContentAlignment.BottomLeft:
                    y = AlignBottom(ref layout);
                    break;
                case ContentAlignment.BottomCenter:
                    layout.x = AlignCenter(ref layout);
                    y = AlignBottom(ref layout);
                    break;
                case ContentAlignment.BottomRight:
                    layout.x = AlignRight(ref layout);
                    y = AlignBottom(ref layout);
                    break;
            }

            return new Rectangle(layout.x, y, layout.size.Width, layout.size.Height);
        }

        private static void DrawImageDisabled(Graphics graphics, Image image, Rectangle rectangle)
        {
            if (graphics == null)
            {
                throw new ArgumentNullException(nameof(graphics));
            }

            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            // The first disabled draw on a thread builds the attributes; later draws on that
            // thread reuse them.
            if (disabledImageAttr == null)
            {
                // The first three columns are equal, so every output colour channel gets the same
                // weighted sum of the inputs, which gives a gray; the last row adds the same
                // constant to each channel.
                var grayMatrix = new ColorMatrix(
                    new float[][]{
                    new float[] { 0.2125f, 0.2125f, 0.2125f, 0.0F, 0.0F },
                    new float[] { 0.2577f, 0.2577f, 0.2577f, 0.0F, 0.0F },
                    new[] { 0.0361f, 0.0361f, 0.0361f, 0.0F, 0.0F },
                    new float[] { 0.0f, 0.0f, 0.0f, 1.0F, 0.0F },
                    new[] { 0.38f, 0.38f, 0.38f, 0.0F, 1.0F },
                    });

                // Matrix33 scales alpha, so 0.5 draws the disabled image at half opacity.
                grayMatrix.Matrix33 = 0.5f;

                disabledImageAttr = new ImageAttributes();

                // Removes any colour key, so no colour range is made transparent by keying.
                disabledImageAttr.ClearColorKey();

                disabledImageAttr.SetColorMatrix(grayMatrix);
            }

            // The source rectangle is the whole image, so a shrunk image is scaled like the
            // enabled one.
            graphics.DrawImage(
                image,
                rectangle,
                0,
                0,
                image.Width,
                image.Height,
                GraphicsUnit.Pixel,
                disabledImageAttr);
        }

        /// <summary>
        /// Scratch layout passed by ref to the align helpers: r is the target area, size is the
        /// scaled image size and x is the current left edge.
        /// </summary>
        private struct ImageLayout
        {
            public Rectangle r;

            public Size size;

            public int x;
        }

        /// <summary>
        /// Align image center
        /// </summary>
        private static int AlignCenter(ref ImageLayout layout)
        {
            // Example: an area at X 0 that is 40 px wide with a 16-px image gives x = 12.
            return layout.r.X + ((layout.r.Width - layout.size.Width) / 2);
        }

        /// <summary>
        /// Align image right
        /// </summary>
        private static int AlignRight(ref ImageLayout layout)
        {
            // Unlike the other helpers, this one also stores the result in layout.x as well as
            // returning it.
            return layout.x = layout.r.X + layout.r.Width - layout.size.Width;
        }

        /// <summary>
        /// Align image middle
        /// </summary>
        private static int AlignMiddle(ref ImageLayout layout)
        {
            // Example: an area at Y 0 that is 20 px tall with a 16-px image gives y = 2.
            return layout.r.Y + ((layout.r.Height - layout.size.Height) / 2);
        }

        /// <summary>
        /// Align image bottom
        /// </summary>
        private static int AlignBottom(ref ImageLayout layout)
        {
            // The image sits 4 px above the bottom edge; if that puts y at 0 or less, it moves 4
            // px down. Example: at Y 0, height 20 and image 16, y is 0, so the result is 4; with
            // height 30 it is 10.
            var y = layout.r.Y + layout.r.Height - 4 - layout.size.Height;
            if (y <= 0)
                y += 4;
            return y;
        }
        #endregion
    }
}
