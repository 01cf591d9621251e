/*
 * Paints a flat combo box face in one pass: text, drop-down button and arrow are drawn into an
 * off-screen buffer and then copied to the target Graphics, which avoids flicker. The caller
 * supplies the enabled state, button color and text, and the hover highlight is worked out here
 * from the live mouse position.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Prinotix.Sweep.VisualStyles
{
    internal static class ComboboxRenderer
    {
        internal static void Paint(Control control, bool enabled, Color buttonColor, string text, Graphics graphics)
        {
            Color color = control.ForeColor;
            if (!enabled)
            {
                color = ColorTheme.GetDisabledColor(control.ForeColor, control.BackColor);
            }

            // The buffer context is limited to the control's size and disposed after each paint,
            // so no buffer is kept between paints.
            using (var currentBuffer = new BufferedGraphicsContext())
            {
                Rectangle r = control.ClientRectangle;
                currentBuffer.MaximumBuffer = r.Size;

                using (var bg = currentBuffer.Allocate(graphics, r))
                {
                    using (var g = bg.Graphics)
                    {
                        g.Clear(control.BackColor);

                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            using (var textBrush = new SolidBrush(color))
                            {
                                using (var format = new StringFormat(StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap))
                                {
                                    format.Alignment = StringAlignment.Near;
                                    format.LineAlignment = StringAlignment.Center;
                                    g.DrawString(text, control.Font, textBrush, control.ClientRectangle, format);
                                }
                            }
                        }

                        int arrowSize = SystemInformation.HorizontalScrollBarArrowWidth;
                        var rightRect = new Rectangle(control.Width - arrowSize, 0, arrowSize, control.Height);

                        // Hover is tested against the current cursor position, so the button turns
                        // 30 darker only while the mouse is over it at paint time.
                        if (enabled && rightRect.Contains(control.PointToClient(Control.MousePosition)))
                        {
                            buttonColor = ColorTheme.GetOffsetColor(control.BackColor, -30);
                        }

                        using (var bgBrush = new SolidBrush(buttonColor))
                        {
                            g.FillRectangle(bgBrush, rightRect);
                        }

                        using (var p = new GraphicsPath())
                        {
                            // With arrowSize 18 on a 100x24 control, p1 is (86, 9), p2 is (93, 9)
                            // and p3 is (90, 13); FillPath closes these into a downward triangle.
                            var p1 = new PointF(control.Width - (arrowSize / 3f * 2) - 2, (control.Height - (arrowSize / 3f)) / 2);
                            var p2 = new PointF(control.Width - (arrowSize / 3f) - 1, (control.Height - (arrowSize / 3f)) / 2);
                            var p3 = new PointF(control.Width - (arrowSize / 2f) - 1, (control.Height + 2f) / 2f);
                            p.AddLine(p1, p2);
                            p.AddLine(p2, p3);
                            g.SmoothingMode = SmoothingMode.HighQuality;

                            // The arrow is 20 darker than the text color when enabled and 40
                            // lighter when disabled, because the offset becomes -40 and is
                            // negated.
                            int offset = 20;
                            if (!enabled)
                            {
                                offset *= -2;
                            }

                            using (var triangleBrush = new SolidBrush(ColorTheme.GetOffsetColor(color, -offset)))
                            {
                                g.FillPath(triangleBrush, p);
                            }
                        }

                        // Nothing reaches the screen until this copy, so the partial drawing above
                        // is never seen.
                        bg.Render(graphics);
                    }
                }
            }
        }
    }
}
