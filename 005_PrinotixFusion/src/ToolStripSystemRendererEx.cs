/*
 * Renderer that skips borders on ToolStripEx strips and draws the buttons of
 * ToolStripButtonsMenuItem over the normal menu item background. It colours item text from
 * ColorTheme by state, and paints split buttons with a lightened splitter and a down arrow.
 */
using Prinotix.Fusion.VisualStyles;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Fusion;

namespace Prinotix.Fusion
{
	public class ToolStripSystemRendererEx : ToolStripSystemRenderer
	{
		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
			if (!(e.ToolStrip is ToolStripEx))
				base.OnRenderToolStripBorder(e);
		}

		protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
		{
			base.OnRenderMenuItemBackground(e);
			ToolStripButtonsMenuItem item = e.Item as ToolStripButtonsMenuItem;
			if (item != null)
			{
				item.DrawButtons(e.Graphics, e.ToolStrip);
			}
		}

		protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
		{
			// The disabled state is checked before selected or pressed. Other items use the theme
			// fore colour.
			if (!e.Item.Enabled)
				e.TextColor = ColorTheme.GetDisabledColor(e.Item.ForeColor, e.Item.BackColor);
			else if (e.Item.Selected || e.Item.Pressed)
				e.TextColor = ColorTheme.HighlightFore;
			else
				e.TextColor = ColorTheme.ForeColor;
			base.OnRenderItemText(e);
		}

		protected override void OnRenderSplitButtonBackground(ToolStripItemRenderEventArgs e)
		{
			ToolStripSplitButton item = e.Item as ToolStripSplitButton;
			if (item != null)
			{
				if (item.BackgroundImage != null)
				{
					base.OnRenderSplitButtonBackground(e);
				}
				bool split = item.Pressed || item.ButtonPressed || item.Selected ||
					item.ButtonSelected;
				Rectangle dropDownRect = item.DropDownButtonBounds;
				// The splitter is filled only when the item is hovered or its button half is
				// pressed, but the whole item is not pressed.
				if (split && !item.Pressed)
				{
					using (Brush brush = new SolidBrush(ColorTheme.GetOffsetColor(SystemColors.Control,
						0x14)))
					{
						e.Graphics.FillRectangle(brush, item.SplitterBounds);
					}
				}
				DrawArrow(new ToolStripArrowRenderEventArgs(e.Graphics, item, dropDownRect,
					SystemColors.ControlText, ArrowDirection.Down));
			}
		}
	}
}
