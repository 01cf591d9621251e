/*
 * Exposes MaxToolStripTextBox under this namespace, adding no behavior.
 */
using MaxCustomControls;
using System.Windows.Forms;

namespace Prinotix.Sweep
{
    public class ToolStripTextBox : MaxToolStripTextBox
    {
        public ToolStripTextBox()
        {
        }
    }
}
