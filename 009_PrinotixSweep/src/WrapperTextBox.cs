/*
 * A MaxTextBox whose Text setter skips assignments that would not change the text.
 */
using MaxCustomControls;

namespace Prinotix.Sweep
{
    public class WrapperTextBox : MaxTextBox
    {
        public override string Text
        {
            get => base.Text;
            set
            {
                if (Text != value)
                    base.Text = value;
            }
        }
    }
}
