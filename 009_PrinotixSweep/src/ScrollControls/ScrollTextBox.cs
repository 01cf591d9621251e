/*
 * Provides a text box that carries a ScrollControl and keeps the scroll bars in step with it. Each
 * message goes to ScrollControl.ParentWndProc after base handling. The bars are enabled or
 * disabled from the read-only state and from whether the measured text overflows the client area.
 */
namespace Prinotix.Sweep.ScrollControls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Represents a enhanced Windows text box control.
    /// </summary>
    public class ScrollTextBox : WrapperTextBox
    {
        private readonly ScrollControl _scrollControl;

        public ScrollTextBox()
        {
            // The current border style is passed in; later changes reach ScrollControl through the
            // BorderStyle property below.
            _scrollControl = new ScrollControl(this, BorderStyle);
        }

        /// <summary>
        /// Hides the base property so that a new style also reaches ScrollControl; the null check
        /// guards against the field not yet being assigned.
        /// </summary>
        public BorderStyle BorderStyle
        {
            get => base.BorderStyle;
            set
            {
                base.BorderStyle = value;
                if (_scrollControl != null)
                {
                    _scrollControl.BorderStyle = value;
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="Control.BackColorChanged" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnParentBackColorChanged(EventArgs e)
        {
            base.OnParentBackColorChanged(e);

            // Only child ScrollBar controls take on the text box's own back color.
            foreach (Control c in Controls)
            {
                if (c is ScrollBar)
                {
                    c.BackColor = BackColor;
                }
            }

            Refresh();
        }

        protected override void OnReadOnlyChanged(EventArgs e)
        {
            base.OnReadOnlyChanged(e);

            // Read-only disables both bars; the next text change sets them again from the text
            // size.
            if (_scrollControl.HScrollBar != null)
            {
                _scrollControl.HScrollBar.Enabled = !ReadOnly;
            }

            if (_scrollControl.VScrollBar != null)
            {
                _scrollControl.VScrollBar.Enabled = !ReadOnly;
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);

            if (_scrollControl == null)
            {
                return;
            }

            // Empty text disables both bars.
            if (Text.Length == 0)
            {
                if (_scrollControl.HScrollBar != null)
                {
                    _scrollControl.HScrollBar.Enabled = false;
                }

                if (_scrollControl.VScrollBar != null)
                {
                    _scrollControl.VScrollBar.Enabled = false;
                }
            }
            else
            {
                // The text is measured with text box layout rules within PreferredSize; for
                // example, a measured height of 60 in a client area 40 high enables both bars.
                var size = TextRenderer.MeasureText(Text, Font, PreferredSize, TextFormatFlags.TextBoxControl);

                // Overflow in either direction enables both bars together; they are never switched
                // separately.
                if (size.Height > ClientRectangle.Height || size.Width > ClientRectangle.Width)
                {
                    if (_scrollControl.HScrollBar != null)
                    {
                        _scrollControl.HScrollBar.Enabled = true;
                    }

                    if (_scrollControl.VScrollBar != null)
                    {
                        _scrollControl.VScrollBar.Enabled = true;
                    }
                }
                else
                {
                    if (_scrollControl.HScrollBar != null)
                    {
                        _scrollControl.HScrollBar.Enabled = false;
                    }

                    if (_scrollControl.VScrollBar != null)
                    {
                        _scrollControl.VScrollBar.Enabled = false;
                    }
                }
            }
        }

        protected override void WndProc(ref Message msg)
        {
            // The base handles the message first, then ScrollControl sees it.
            base.WndProc(ref msg);

            if (_scrollControl != null)
            {
                _scrollControl.ParentWndProc(msg);
            }
        }

    }
}
