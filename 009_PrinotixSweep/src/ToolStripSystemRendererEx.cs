/*
 * A system renderer that skips the border on ToolStripEx strips, draws the extra buttons of
 * ToolStripButtonsMenuItem after the normal menu-item background, and paints split buttons itself.
 * DrawButtons runs here, so a menu item's hit rectangles exist only after this renderer has
 * painted it.
 */
using System.Windows.Forms;
using System.Drawing;
using Prinotix.Sweep.VisualStyles;

namespace Prinotix.Sweep
{
    public class ToolStripSystemRendererEx : ToolStripSystemRenderer
    {
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            if (!(e.ToolStrip is ToolStripEx))
            {
                base.OnRenderToolStripBorder(e);
            }
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            base.OnRenderMenuItemBackground(e);
            var buttonsMenu = e.Item as ToolStripButtonsMenuItem;
            if (buttonsMenu != null)
            {
                buttonsMenu.DrawButtons(e.Graphics, e.ToolStrip);
            }
        }

        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            base.OnRenderArrow(e);
        }

        protected override void OnRenderSplitButtonBackground(ToolStripItemRenderEventArgs e)
        {
            var splitButton = e.Item as ToolStripSplitButton;
            if (splitButton != null)
            {
                // The base split-button background is drawn only when the button has a background
                // image.
                if (splitButton.BackgroundImage != null)
                {
                    base.OnRenderSplitButtonBackground(e);
                }
                // The splitter is filled with a colour offset from the control colour when the
                // button is pressed or selected in any way other than Pressed itself.
                bool pressed = (splitButton.Pressed || splitButton.ButtonPressed || splitButton.Selected || splitButton.ButtonSelected);
                var rec = splitButton.DropDownButtonBounds;
                if (pressed && !splitButton.Pressed)
                {
                    using (Brush brush = new SolidBrush(ColorTheme.GetOffsetColor(SystemColors.Control, 20)))
                    {
                        e.Graphics.FillRectangle(brush, splitButton.SplitterBounds);
                    }
                }
                // The arrow is always drawn pointing down, in ControlText, inside the drop-down
                // button bounds.
                DrawArrow(new ToolStripArrowRenderEventArgs(e.Graphics, splitButton, rec, SystemColors.ControlText, ArrowDirection.Down));
            }
        }
    }
}
