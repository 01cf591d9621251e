/*
 * Derives from the WinForms tool-strip text box, adding no behavior.
 */
using System.Windows.Forms;

namespace Prinotix.Fusion
{
    public class ToolStripTextBox : System.Windows.Forms.ToolStripTextBox
    {
        public ToolStripTextBox() { }
    }
}
