/*
 * Paints a themed combo box face into an off-screen buffer and then copies it to the target
 * graphics in one step. The face has a background, left-aligned single-line text, a drop-down
 * button strip at the right and a triangular arrow. The button darkens while the mouse is over it;
 * that state is read from the cursor position at paint time, so it updates only when the control
 * repaints.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Prinotix.Fusion.VisualStyles
{
    internal static class ComboboxRenderer
    {
        internal static void Paint(
            Control control,
            bool enabled,
            Color buttonColor,
            string text,
            Graphics graphics)
        {
            var textColor = control.ForeColor;
            if (!enabled)
            {
                textColor = ColorTheme.GetDisabledColor(control.ForeColor, control.BackColor);
            }

            using (var ctx = new BufferedGraphicsContext())
            {
                var rc = control.ClientRectangle;
                // The buffer is sized to the client rectangle, so the whole face fits in one
                // allocation.
                ctx.MaximumBuffer = rc.Size;
                using (var cache = ctx.Allocate(graphics, rc))
                {
                    using (var g = cache.Graphics)
                    {
                        g.Clear(control.BackColor);

                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            using (SolidBrush b = new SolidBrush(textColor))
                            {
                                using (StringFormat flags = new StringFormat(StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap))
                                {
                                    flags.Alignment = StringAlignment.Near;
                                    flags.LineAlignment = StringAlignment.Center;
                                    g.DrawString(text, control.Font, b, control.ClientRectangle, flags);
                                }
                            }
                        }

                        // The button strip is as wide as the system scroll-bar arrow and runs the
                        // full height of the control.
                        var buttonWidth = SystemInformation.HorizontalScrollBarArrowWidth;
                        var btnRect = new Rectangle(control.Width - buttonWidth, 0, buttonWidth, control.Height);
                        if (enabled && btnRect.Contains(control.PointToClient(Control.MousePosition)))
                            buttonColor = ColorTheme.GetOffsetColor(control.BackColor, -30);
                        using (SolidBrush b = new SolidBrush(buttonColor))
                        {
                            g.FillRectangle(b, btnRect);
                        }

                        using (GraphicsPath p = new GraphicsPath())
                        {
                            // The first two points are the arrow's top corners and the third is
                            // its tip. Example: a button width of 17 in a 100x21 control gives
                            // corners at about (86.7, 7.7) and (93.3, 7.7) and the tip at (90.5,
                            // 11.5).
                            PointF p1 = new PointF(
                                control.Width - (buttonWidth / 3f * 2f + 2),
                                (control.Height - (buttonWidth / 3f)) / 2);
                            PointF p2 = new PointF(
                                control.Width - (buttonWidth / 3f + 1),
                                (control.Height - (buttonWidth / 3f)) / 2);
                            PointF p3 = new PointF(control.Width - (buttonWidth / 2f + 1), (control.Height + 2f) / 2f);

                            p.AddLine(p1, p2);
                            p.AddLine(p2, p3);

                            g.SmoothingMode = SmoothingMode.HighQuality;
                            // The arrow colour is offset from the text colour by -20 when enabled
                            // and by +40 when disabled.
                            var arrowColorOffset = 20;
                            if (!enabled)
                                arrowColorOffset *= -2;
                            using (SolidBrush b = new SolidBrush(ColorTheme.GetOffsetColor(textColor, -arrowColorOffset)))
                            {
                                g.FillPath(b, p);
                            }
                        }

                        cache.Render(graphics);
                    }
                }
            }
        }
    }
}
