/*
 * Layer between the flat spinner and its subclasses that attaches a TextFocusHelper to a chosen
 * control, or to the spinner itself.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MaxCustomControls;

namespace Prinotix.Sweep
{
[ClassInterface(ClassInterfaceType.AutoDispatch)]
[DefaultBindingProperty("Value")]
[ComVisible(true)]
public class FlatNumericUpDown : FlatNumericUpDownStandard
{
    protected void BindToTarget(Control control)
    {
        TextFocusHelper textFocusHelper = new TextFocusHelper();
        textFocusHelper.BindToTarget(control);
    }
    
    public void BindToTarget()
    {
        BindToTarget(this);
    }
}

}
