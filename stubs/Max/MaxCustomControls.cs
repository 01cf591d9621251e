// Stand-in for the 3ds Max host assembly MaxCustomControls: plain Windows Forms classes under
// the host's names, without the host's colour scheme or keyboard-accelerator handling.
using System.Windows.Forms;

namespace MaxCustomControls
{
    public class MaxForm : Form
    {
        public virtual void UpdateColors()
        {
        }
    }

    public class MaxTextBox : TextBox
    {
    }

    public class MaxToolStripTextBox : ToolStripTextBox
    {
    }

    /// <summary>On the host this keeps its accelerators away from a focused text control.</summary>
    public class TextFocusHelper
    {
        public Control Target { get; private set; }

        public void BindToTarget(Control target)
        {
            Target = target;
        }
    }
}

namespace MaxCustomControls.S3UI
{
}
