/*
 * Status label that paints its own text with TextRenderer using TextFormat. By default the text is
 * centred with path ellipsis, which shortens long paths in the middle.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Fusion
{
	public class ToolStripElipsisLabel : ToolStripStatusLabel
	{
		private TextFormatFlags _textFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.PathEllipsis | TextFormatFlags.VerticalCenter;

		public TextFormatFlags TextFormat
		{
			get { return _textFormat; }
			set { _textFormat = value; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Only the size of Bounds is used, because the graphics are item-relative.
			Rectangle rec = new Rectangle(0, 0, Bounds.Width, Bounds.Height);
			TextRenderer.DrawText(e.Graphics, Text, Font, rec, ForeColor, TextFormat);
		}
	}
}
