/*
 * A ContextMenuStrip that calls UpdateToolStripItemColors(false) each time its back or fore color
 * changes; the call comes after the base handler, so listeners of the change event run first.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Prinotix.Sweep
{
    public class ContextMenuStripEx : ContextMenuStrip
    {
        public ContextMenuStripEx(IContainer container) : base(container)
        {

        }

        public ContextMenuStripEx()
        {

        }

        protected override void OnBackColorChanged(System.EventArgs e)
        {
            base.OnBackColorChanged(e);
            this.UpdateToolStripItemColors(false);
        }

        protected override void OnForeColorChanged(System.EventArgs e)
        {
            base.OnForeColorChanged(e);
            this.UpdateToolStripItemColors(false);
        }
    }
}
