/*
 * Draws CheckBox, RadioButton and ordinary buttons by hand, painting the background, glyph, image,
 * text, border and focus cue from the colors that ColorTheme derives from each control's own
 * BackColor and ForeColor. CheckBoxButtonPaint and RadioButtonPaint hand controls with
 * Appearance.Button to ButtonPaint, so toggle buttons look like push buttons with a checked shade.
 * Every image goes through DrawImage, which uses CalcImageRenderBounds to place and shrink it,
 * then draws it either as it is or through the greyed, half-transparent attributes built by
 * DrawImageDisabled. The only shared state is that cached ImageAttributes, which each thread keeps
 * separately.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using ContentAlignment = System.Drawing.ContentAlignment;
using Prinotix.Sweep.Resources.Properties;
using Prinotix.Sweep.VisualStyles;

namespace Prinotix.Sweep.VisualStyles
{
    public static class ButtonRenderer
    {
        /// <summary>
        /// ThreadStatic gives each thread its own copy, so the field starts as null on every thread
        /// that paints and DrawImageDisabled builds it there on first use.
        /// </summary>
        [ThreadStatic] private static ImageAttributes disabledImageAttr;

        /// <summary>
        /// Paints a check box from bitmap resources: the box image, a hover fill behind it and a
        /// check mark over it, then the text in the space left beside the box. mouseOver comes from
        /// the caller, because this method does not track the mouse.
        /// </summary>
        internal static void CheckBoxButtonPaint(CheckBox button, bool mouseOver, PaintEventArgs e)
        {
            if (button.Appearance == Appearance.Button)
            {
                ButtonPaint(button, mouseOver, e, button.Checked);
                return;
            }
            // The whole client area is cleared first because nothing else paints the control's
            // background here.
            e.Graphics.Clear(button.BackColor);

            Image check = Resources.Properties.Resources.checkbox;

            var internalBorder = button.ClientRectangle;
            TextFormatFlags flags;
            // For a box on the left, the text rectangle loses the box width plus Padding.Left and
            // starts just after the box, with its top forced to 0.
            if (button.CheckAlign.HasAnyEnum(ContentAlignment.MiddleLeft, ContentAlignment.TopLeft))
            {
                var padding = new Point(button.Padding.Left, ((internalBorder.Height - check.Height) / 2));
                internalBorder.Size -= new Size(check.Width + padding.X, 0);
                internalBorder.Location = new Point(internalBorder.X + check.Width + padding.X, 0);
                flags = TextFormatFlags.Default;
            }
            else
            {
                // Otherwise only the box width is taken off the right-hand side, and the text is
                // right-aligned so that it ends next to the box.
                internalBorder.Size -= new Size(check.Width, 0);
                flags = TextFormatFlags.Right;
            }

            Color foreColor;
            if (button.Enabled)
            {
                foreColor = button.ForeColor;
            }
            else
            {
                // Disabled text is a 60/40 blend of ForeColor toward BackColor (see
                // ColorTheme.Mix), not a fixed grey.
                foreColor = ColorTheme.GetDisabledColor(button.ForeColor, button.BackColor);
            }

            if (mouseOver && button.Enabled)
            {
                // The hover fill uses the same bounds as the box image, shrunk by 3 pixels on each
                // side and moved 2 pixels left, so the box drawn next lies over its edges.
                Rectangle rectangle = CalcImageRenderBounds(check, button.ClientRectangle, button.CheckAlign);
                rectangle.Inflate(-3, -3);
                rectangle.Location = new Point(rectangle.Location.X - 2, rectangle.Location.Y);

                using (var brush = new SolidBrush(ThemeColors.CheckBoxMouseOverColor))
                {
                    e.Graphics.FillRectangle(brush, rectangle);
                }
            }

            // The box is drawn after the fill so its outline stays on top; when the control is
            // disabled DrawImage greys it.
            DrawImage(e.Graphics, check, button.ClientRectangle, button.CheckAlign, button.Enabled);
            if (button.Checked)
            {
                Image checkMark;
                if (button.Enabled && mouseOver)
                {
                    // The highlighted check mark is chosen only while the control is both enabled
                    // and under the mouse, the same condition that draws the blue fill behind it.
                    checkMark = Resources.Properties.Resources.check_mark_hightlight;
                }
                else
                {
                    checkMark = Resources.Properties.Resources.check_mark;
                }

                // The check mark uses the same rectangle and alignment as the box, so the two
                // images line up exactly when their sizes are equal.
                DrawImage(e.Graphics, checkMark, button.ClientRectangle, button.CheckAlign, button.Enabled);
            }

            if (!string.IsNullOrEmpty(button.Text))
            {
                // Text is always centred vertically; NoPrefix stops an ampersand from becoming an
                // underlined mnemonic when UseMnemonic is off.
                flags |= TextFormatFlags.VerticalCenter;
                if (!button.UseMnemonic)
                {
                    flags |= TextFormatFlags.NoPrefix;
                }

                TextRenderer.DrawText(e.Graphics, button.Text, button.Font, internalBorder, foreColor, flags);
            }
        }

        /// <summary>
        /// Paints a radio button with vector shapes rather than bitmaps: an outlined circle, a
        /// hover fill and a filled dot for the checked state. Only its size comes from the system
        /// RadioButtonRenderer.
        /// </summary>
        internal static void RadioButtonPaint(RadioButton button, bool mouseOver, PaintEventArgs e)
        {
            if (button.Appearance == Appearance.Button)
            {
                ButtonPaint(button, mouseOver, e, button.Checked);
                return;
            }

            e.Graphics.Clear(button.BackColor);
            // Only the glyph's size is taken from the visual-style renderer; the glyph itself is
            // drawn below with ellipses.
            var glyphSize = RadioButtonRenderer.GetGlyphSize(e.Graphics, RadioButtonState.CheckedNormal);

            TextFormatFlags flags;
            Rectangle check;

            var internalBorder = button.ClientRectangle;

            if (button.CheckAlign.HasAnyEnum(ContentAlignment.MiddleLeft, ContentAlignment.TopLeft))
            {
                var padding = new Point(button.Padding.Left, ((internalBorder.Height - glyphSize.Height) / 2));
                internalBorder.Size -= new Size(glyphSize.Width + padding.X, 0);
                internalBorder.Location = new Point(internalBorder.X + glyphSize.Width + padding.X, 0);
                // The circle sits at Padding.Left and is centred vertically; the text rectangle
                // then begins after it.
                check = new Rectangle(padding, glyphSize);
                flags = TextFormatFlags.Default;
            }
            else
            {
                // For a glyph on the right, the circle is flush with the right edge and centred
                // vertically.
                var padding = new Point(internalBorder.Right - glyphSize.Width, ((internalBorder.Height - glyphSize.Height) / 2));
                internalBorder.Size -= new Size(glyphSize.Width, 0);
                check = new Rectangle(padding, glyphSize);
                flags = TextFormatFlags.Right;
            }

            Color foreColor;
            if (button.Enabled)
            {
                foreColor = button.ForeColor;
            }
            else
            {
                foreColor = ColorTheme.GetDisabledColor(button.ForeColor, button.BackColor);
            }

            Color color = foreColor;
            e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;

            // Glyphs wider than 8 pixels are shrunk by 2 on each side, so a 13-pixel glyph becomes
            // a 9-pixel circle and the 1.5-pixel pen stays inside the glyph's bounds.
            if (check.Width > 8)
            {
                check.Inflate(-2, -2);
            }

            if (button.Enabled && mouseOver)
            {
                using (var brush = new SolidBrush(ThemeColors.CheckBoxMouseOverColor))
                {
                    e.Graphics.FillEllipse(brush, check);
                }
            }

            // The outline is drawn after the hover fill so it stays visible on top of the blue
            // fill.
            using (var pen = new Pen(color, 1.5f))
            {
                e.Graphics.DrawEllipse(pen, check);
            }

            if (button.Checked)
            {
                // The checked dot is drawn in the circle rectangle after shrinking it by
                // checkBorder on each side, and is only shrunk when checkBorder is positive.
                int checkBorder = check.Width - 2;
                if (checkBorder > 0)
                {
                    check.Inflate(-checkBorder, -checkBorder);
                }

                if (button.Enabled && mouseOver)
                {
                    // On hover the dot turns white so it stands out against the blue fill.
                    color = Color.White;
                }

                using (var brush = new SolidBrush(color))
                {
                    e.Graphics.FillEllipse(brush, check);
                }
            }

            if (!string.IsNullOrEmpty(button.Text))
            {
                flags |= TextFormatFlags.VerticalCenter;
                if (!button.UseMnemonic)
                {
                    flags |= TextFormatFlags.NoPrefix;
                }

                TextRenderer.DrawText(e.Graphics, button.Text, button.Font, internalBorder, foreColor, flags);
            }
        }

        /// <summary>
        /// Paints a push button, or a check box or radio button with button appearance when
        /// isChecked is passed. The steps go in a fixed order, each drawn over the last:
        /// background, text, image, flat border, pressed edge and focus rectangle.
        /// </summary>
        internal static void ButtonPaint(ButtonBase button, bool mouseOver, PaintEventArgs e, bool isChecked = false)
        {
            Color backgroundColor;

            if (button.Enabled)
            {
                // When enabled, hover wins over checked: a checked button under the mouse gets the
                // +20 hover shade, not the +60 checked shade.
                if (mouseOver)
                {
                    backgroundColor = ColorTheme.GetButtonMouseOverColor(button.BackColor);
                }
                else if (isChecked)
                {
                    backgroundColor = ColorTheme.GetButtonCheckedColor(button.BackColor);
                }
                else
                {
                    backgroundColor = button.BackColor;
                }
            }
            else
            {
                backgroundColor = button.BackColor;
            }

            e.Graphics.Clear(backgroundColor);

            var image = button.Image;
            var imageLocation = button.ImageAlign;
            var imageRect = button.ClientRectangle;

            if (image != null)
            {
                // The padded image rectangle is built only when Image is set; the BackgroundImage
                // fallback below uses the full unpadded client area.
                imageRect = new Rectangle(imageRect.X + button.Padding.Left, imageRect.Y + button.Padding.Top, imageRect.Width - (button.Padding.Left + button.Padding.Right), imageRect.Height - (button.Padding.Top + button.Padding.Bottom));
            }

            if (!string.IsNullOrEmpty(button.Text))
            {
                Color textColor;

                if (button.Enabled)
                {
                    textColor = button.ForeColor;
                }
                else
                {
                    textColor = ColorTheme.GetDisabledColor(button.ForeColor, button.BackColor);
                }

                // Centred is also the result for any TextAlign value that matches none of the
                // cases.
                var textAlign = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
                switch (button.TextAlign)
                {
                    case ContentAlignment.TopLeft:
                        textAlign = TextFormatFlags.Default;
                        break;
                    case ContentAlignment.TopCenter:
                        textAlign = TextFormatFlags.HorizontalCenter;
                        break;
                    case ContentAlignment.TopRight:
                        textAlign = TextFormatFlags.Right;
                        break;
                    case ContentAlignment.MiddleLeft:
                        textAlign = TextFormatFlags.VerticalCenter;
                        break;
                    case ContentAlignment.MiddleCenter:
                        textAlign = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
                        break;
                    case ContentAlignment.MiddleRight:
                        textAlign = TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
                        break;
                    case ContentAlignment.BottomLeft:
                        textAlign = TextFormatFlags.Bottom;
                        break;
                    case ContentAlignment.BottomCenter:
                        textAlign = TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter;
                        break;
                    case ContentAlignment.BottomRight:
                        textAlign = TextFormatFlags.Bottom | TextFormatFlags.Right;
                        break;
                }

                if (!button.UseMnemonic)
                {
                    textAlign |= TextFormatFlags.NoPrefix;
                }

                var textRect = button.ClientRectangle;
                // Inflate takes Left+Right off each side, not once in total: with a padding of 3
                // on every side, a 100x30 client becomes 88x18.
                textRect.Inflate(-(button.Padding.Right + button.Padding.Left), -(button.Padding.Top + button.Padding.Bottom));

                if (image != null)
                {
                    // The expression reduces to image.Width, so the text is moved right by the
                    // image width plus 6 pixels and made image.Width narrower.
                    int imageMargin = imageRect.Right - (imageRect.Right - image.Width);
                    textRect = new Rectangle(textRect.X + imageMargin + 6, textRect.Y, textRect.Width - imageMargin, textRect.Height);
                }

                TextRenderer.DrawText(e.Graphics, button.Text, button.Font, textRect, textColor, textAlign);
            }

            if (image == null)
            {
                // With no Image, BackgroundImage is drawn once, centred and shrunk only if it is
                // too big; it is not tiled or stretched.
                image = button.BackgroundImage;
                imageLocation = ContentAlignment.MiddleCenter;
            }

            if (image != null)
            {
                DrawImage(e.Graphics, image, imageRect, imageLocation, button.Enabled);
            }

            // A border is drawn only for Flat and Popup styles with a positive BorderSize. The pen
            // is always 1 pixel wide, and an Empty BorderColor falls back to a shade derived from
            // BackColor.
            if (button.FlatStyle == FlatStyle.Flat || (button.FlatStyle == FlatStyle.Popup))
            {
                if (button.FlatAppearance.BorderSize > 0)
                {
                    Color borderColor = button.FlatAppearance.BorderColor;
                    if (borderColor == Color.Empty)
                    {
                        borderColor = ColorTheme.GetBorderColor(button.BackColor);
                    }

                    if (!button.Enabled)
                    {
                        borderColor = ColorTheme.GetDisabledColor(borderColor, button.BackColor);
                    }

                    var rectangle = button.ClientRectangle;
                    rectangle.Inflate(-1, -1);

                    using (var pen = new Pen(borderColor, 1))
                    {
                        e.Graphics.DrawRectangle(pen, rectangle);
                    }
                }
            }

            // Control.MouseButtons reads the live button state, so a left press while the mouse is
            // over the button draws the same darker bottom and right edges as the checked state.
            if (isChecked || (mouseOver && Control.MouseButtons == MouseButtons.Left))
            {
                Color color = ColorTheme.GetOffsetColor(ColorTheme.GetBorderColor(button.BackColor), 25);
                var rectangle = button.ClientRectangle;
                rectangle.Inflate(-1, -1);
                var points = new Point[3];
                points[0] = new Point(rectangle.Left, rectangle.Bottom);
                points[1] = new Point(rectangle.Right, rectangle.Bottom);
                points[2] = new Point(rectangle.Right, rectangle.Top);

                using (var pen = new Pen(color, 1))
                {
                    e.Graphics.DrawLines(pen, points);
                }
            }

            if (button.Focused && button.Enabled)
            {
                // The focus cue is a thin blue rectangle, 1 pixel inside the edge, drawn last so
                // that nothing covers it.
                using (var pen = new Pen(ThemeColors.CheckBoxMouseOverColor, .5f))
                {
                    var rectangle = button.ClientRectangle;
                    rectangle.Inflate(-1, -1);
                    e.Graphics.DrawRectangle(pen, rectangle);
                }
            }
        }

        /// <summary>
        /// A null image or Graphics returns quietly, unlike DrawImageDisabled, which throws;
        /// disabled images are drawn through the greying attributes.
        /// </summary>
        internal static void DrawImage(Graphics g, Image image, Rectangle imageRect, ContentAlignment align, bool enabled)
        {
            if (image == null || g == null)
            {
                return;
            }

            Rectangle renderBounds = CalcImageRenderBounds(image, imageRect, align);

            if (!enabled)
            {
                DrawImageDisabled(g, image, renderBounds);
                return;
            }

            g.DrawImage(image, renderBounds.X, renderBounds.Y, renderBounds.Width, renderBounds.Height);
        }

        /// <summary>
        /// Finds where the image goes inside r. A dimension that overflows is cut by the larger
        /// overflow in both width and height, and the image is then aligned as align asks, with a
        /// 2-pixel inset on the left and top.
        /// </summary>
        private static Rectangle CalcImageRenderBounds(Image image, Rectangle r, ContentAlignment align)
        {
            int excessWidth = 0;
            int excessHeight = 0;

            if (r.Width < image.Width)
            {
                excessWidth = image.Width - r.Width;
            }

            if (r.Height < image.Height)
            {
                excessHeight = image.Height - r.Height;
            }

            // Both sides lose the same number of pixels, so aspect ratio is not kept: a 32x32
            // image in a 20x40 rectangle gives excess 12 and a 20x20 result, and a 40x20 image in
            // a 30x30 rectangle gives 30x10.
            int excess = Math.Max(excessWidth, excessHeight);
            Size size = new Size(image.Width - excess, image.Height - excess);

            int x, y;

            // for x
            x = r.X + 2;
            if (align == ContentAlignment.TopCenter || align == ContentAlignment.MiddleCenter ||
                align == ContentAlignment.BottomCenter)
            {
                x = r.X + (r.Width - size.Width) / 2;
            }
            else if (align == ContentAlignment.TopRight || align == ContentAlignment.MiddleRight
                     || align == ContentAlignment.BottomRight)
            {
                x = r.X + r.Width - size.Width;
            }

            // for y
            y = r.Y + 2;
            if (align == ContentAlignment.MiddleLeft || align == ContentAlignment.MiddleCenter ||
                align == ContentAlignment.MiddleRight)
            {
                y = r.Y + (r.Height - size.Height) / 2;
            }
            else if (align == ContentAlignment.BottomLeft || align == ContentAlignment.BottomCenter
                     || align == ContentAlignment.BottomRight)
            {
                // Bottom alignment leaves 4 pixels below the image; when this puts y at or above 0
                // it is pushed back down 4. For example, r.Y 0, r.Height 20 and a 20-pixel image
                // give -4 and then 0.
                y = (r.Y + r.Height - 4 - size.Height);
                if (y <= 0)
                {
                    y += 4;
                }
            }

            return new Rectangle(x, y, size.Width, size.Height);
        }

        /// <summary>
        /// Draws the image greyed and half transparent with a color matrix built once per thread.
        /// Unlike DrawImage, it throws on null arguments.
        /// </summary>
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

            // The attributes are built once per thread and then reused on every later disabled
            // draw on that thread.
            if (disabledImageAttr == null)
            {
                // Rows 0 to 2 give each input channel the same weight in all three output
                // channels, so the image becomes grey; row 4 adds 0.38 to each channel, which
                // lightens it.
                var colorMatrix = new ColorMatrix(new[]
                {
                    new[] { 0.2125f, 0.2125f, 0.2125f, 0, 0 },
                    new[] { 0.2577f, 0.2577f, 0.2577f, 0, 0 },
                    new[] { 0.0361f, 0.0361f, 0.0361f, 0, 0 },
                    new float[] { 0, 0, 0, 1, 0 },
                    new[] { 0.38f, 0.38f, 0.38f, 0, 1 },
                })
                {
                    // Matrix33 scales alpha, so disabled images are drawn at half their original
                    // opacity.
                    Matrix33 = 0.5f
                };

                disabledImageAttr = new ImageAttributes();
                disabledImageAttr.ClearColorKey();
                disabledImageAttr.SetColorMatrix(colorMatrix);
            }

            // The whole image is drawn into the rectangle, so an image scaled by
            // CalcImageRenderBounds is resized as on the enabled path.
            graphics.DrawImage(image, rectangle, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, disabledImageAttr);
        }
    }
}
