/*
 * Grid that derives its cell, header, background and grid-line colours from BackColor, picking a
 * dark or a light scheme. It also paints column lines below the last row so the empty area
 * continues the grid. The colour setup runs in the BackColorChanged handler, and the extra lines
 * are drawn after the base paint.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Sweep.VisualStyles;

namespace Prinotix.Sweep
{
    [DesignTimeVisible(false)]
    public class DataGridView : System.Windows.Forms.DataGridView
    {
        public DataGridView()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// An empty BackColor is left alone. A partly transparent colour is replaced by its opaque
        /// form and the method returns. That assignment raises BackColorChanged again, so the theme
        /// work runs on the opaque colour: ARGB(128, 30, 30, 30) becomes ARGB(255, 30, 30, 30).
        /// </summary>
        protected override void OnBackColorChanged(System.EventArgs e)
        {
            base.OnBackColorChanged(e);

            if (BackColor == System.Drawing.Color.Empty)
            {
                return;
            }

            if (BackColor.A < 255)
            {
                BackColor = Color.FromArgb(255, BackColor);
                return;
            }

            if (DefaultCellStyle == null)
            {
                DefaultCellStyle = new DataGridViewCellStyle();
            }

            // Dark backgrounds get the dark window colours and all others the system window
            // colours; the grid background then follows the cell background.
            if (ThemeColors.IsDarkColor(BackColor))
            {
                DefaultCellStyle.BackColor = ThemeColors.DarkColorWindow;
                DefaultCellStyle.ForeColor = ThemeColors.DarkTextColorWindow;
            }
            else
            {
                DefaultCellStyle.BackColor = System.Drawing.SystemColors.Window;
                DefaultCellStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            }

            BackgroundColor = DefaultCellStyle.BackColor;

            if (ColumnHeadersDefaultCellStyle != null)
            {
                // Headers are offset by -10 from the background and share the cell text colour.
                // EnableHeadersVisualStyles is turned off so these header colours are used in
                // place of the visual-style ones.
                ColumnHeadersDefaultCellStyle.BackColor = ColorTheme.GetOffsetColor(BackgroundColor, -10);
                ColumnHeadersDefaultCellStyle.ForeColor = DefaultCellStyle.ForeColor;
            }

            EnableHeadersVisualStyles = false;
            // Grid lines use an offset of 20 from BackColor, the same colour OnPaint uses for its
            // extension lines.
            GridColor = ColorTheme.GetOffsetColor(BackColor, 20);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (Rows.Count == 0)
            {
                return;
            }

            // Draws column lines from the last row down to the client bottom, so the empty area
            // looks like a continued grid. A last row scrolled out of view has an empty rectangle
            // and leaves no empty area.
            int rowIndex = Rows.Count - 1;

            if (Rows[rowIndex].Visible)
            {
                int height = ClientSize.Height;
                Rectangle rectangle = GetCellDisplayRectangle(0, rowIndex, true);

                // Nothing is drawn when the last row already reaches the bottom of the client
                // area.
                if (!rectangle.IsEmpty && rectangle.Bottom < height)
                {
                    using (Pen pen = new Pen(ColorTheme.GetOffsetColor(BackColor, 20), 1))
                    {
                        // Lines sit at the running sum of column widths counted from x = 0, so
                        // widths 100 and 80 give lines at 100 and 180, each running from the last
                        // row's bottom to the client bottom.
                        int x = 0;

                        for (int columnIndex = 0; columnIndex < Columns.Count; columnIndex++)
                        {
                            x += Columns[columnIndex].Width;
                            Point old_point = new Point(x, rectangle.Bottom);
                            Point new_point = new Point(x, ClientRectangle.Bottom);
                            e.Graphics.DrawLine(pen, old_point, new_point);
                        }
                    }
                }
            }
        }
    }
}
