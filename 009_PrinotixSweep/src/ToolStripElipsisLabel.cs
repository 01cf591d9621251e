/*
 * A status label that paints its text itself with TextRenderer and never calls the base OnPaint.
 * By default the text is centred both ways and shortened with a path ellipsis when it does not
 * fit.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Sweep
{
    public class ToolStripElipsisLabel : ToolStripStatusLabel
    {
        private TextFormatFlags _textFormat = TextFormatFlags.HorizontalCenter |
                                              TextFormatFlags.PathEllipsis |
                                              TextFormatFlags.VerticalCenter;

        /// <summary>
        /// Gets or sets the text format flags.
        /// </summary>
        /// <value>The text format flags.</value>
        public TextFormatFlags TextFormat
        {
            get { return _textFormat; }
            set { _textFormat = value; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The rectangle starts at 0,0 because the label paints in its own local coordinates,
            // using only the size from Bounds.
            Rectangle contentRect = new Rectangle(0,
                                                  0,
                                                  Bounds.Width,
                                                  Bounds.Height);
            TextRenderer.DrawText(e.Graphics,
                                  Text,
                                  Font,
                                  contentRect,
                                  ForeColor,
                                  TextFormat);
        }
    }
}
