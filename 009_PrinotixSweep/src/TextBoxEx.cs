/*
 * A single-border text box whose colors follow its parent and whose painting is layered over the
 * native control. Its back color comes from ColorTheme based on the parent's back color, and its
 * fore color is the parent's; both are reapplied when the parent, the parent's colors or the
 * handle change. WndProc drops the native background erase, lets the native paint run, and then
 * draws over it: disabled text in a dimmed color, or a dimmed placeholder when the box is
 * unfocused and blank. Ctrl with the wheel resizes the font.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using Message = System.Windows.Forms.Message;
using Prinotix.Sweep.VisualStyles;

namespace Prinotix.Sweep
{
    public class TextBoxEx : WrapperTextBox
    {
        private Color _backColor;

        public TextBoxEx()
        {
            BorderStyle = BorderStyle.FixedSingle;

            DoubleBuffered = true;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }

            set
            {
                _backColor = value;
                base.BackColor = value;
                this.Invalidate();
            }
        }

        public string Placeholder { get; set; }

        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }

            set
            {
                base.ForeColor = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Only Ctrl alone counts, since ModifierKeys must equal Keys.Control exactly. Each notch
        /// changes the size by 0.25 pt, and shrinking stops once the size is 6 or less, so 6.1 can
        /// drop to 5.85 but 6.0 stays.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (Control.ModifierKeys == Keys.Control)
            {
                if (e.Delta > 0) this.Font = new Font(this.Font.FontFamily, this.Font.Size + 0.25f);
                else if (this.Font.Size > 6) this.Font = new Font(this.Font.FontFamily, this.Font.Size - 0.25f);
            }

            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Fills the whole client area with the current BackColor.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            using (SolidBrush bkBrush = new SolidBrush(BackColor))
            {
                pevent.Graphics.FillRectangle(bkBrush, ClientRectangle);
            }
        }

        protected override void OnParentEnabledChanged(EventArgs e)
        {
            base.OnParentEnabledChanged(e);
            this.Invalidate();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            this.UpdateColor();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            this.UpdateColor();
        }

        protected override void OnParentBackColorChanged(EventArgs e)
        {
            base.OnParentBackColorChanged(e);
            this.UpdateColor();
        }

        protected override void OnParentForeColorChanged(EventArgs e)
        {
            base.OnParentForeColorChanged(e);
            this.UpdateColor();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            this.Invalidate();
        }

        /// <summary>
        /// Does nothing without a parent. The assignments go through the overridden setters, which
        /// invalidate, so each call repaints.
        /// </summary>
        private void UpdateColor()
        {
            if (this.Parent == null) return;

            this.BackColor = ColorTheme.GetTextBoxColor(this.Parent.BackColor);

            this.ForeColor = this.Parent.ForeColor;
        }

        /// <summary>
        /// Draws the placeholder left-aligned and vertically centered, in a color derived from the
        /// fore and back colors, trimming at word boundaries when it does not fit.
        /// </summary>
        private void PaintPlaceholder(Graphics graphics)
        {
            StringFormat stringFormat = new StringFormat(StringFormatFlags.FitBlackBox)
            {
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.Word
            };

            using (stringFormat)
            {
                using (SolidBrush disabledBrush = new SolidBrush(ColorTheme.GetDisabledColor(ForeColor, BackColor)))
                {
                    graphics.DrawString(this.Placeholder, this.Font, disabledBrush, ClientRectangle, stringFormat);
                }

            }
        }

        protected override void WndProc(ref Message m)
        {
            // WM_ENABLE: a nonzero wParam means enabled. The Enabled property is brought in line
            // with the native state only when the two differ, and then the box is repainted.
            if (m.Msg == 0xA) //WM_ENABLE
            {
                var enable = m.WParam != IntPtr.Zero;

                if (this.Enabled != enable)
                {
                    Enabled = enable;
                    this.Invalidate();
                }
            }

            // Background-erase messages return without calling base, so the native control never
            // erases its background.
            if (m.Msg == WinApi.User32.WM_ERASEBKGND) return;


            base.WndProc(ref m);

            // The placeholder is drawn only while unfocused, so losing focus repaints.
            if (m.Msg == 0x8) this.Invalidate(); //WM_KILLFOCUS

            // After the native paint, if this box or its parent is disabled, the client area is
            // refilled and Text is redrawn on one line in the dimmed color. Otherwise a blank,
            // unfocused box with a non-blank Placeholder gets the placeholder drawn on top.
            if (m.Msg == WinApi.User32.WM_PAINT)
            {
                if (!(Enabled && Parent != null && Parent.Enabled) && Text != null)
                {
                    using (var graphics = CreateGraphics())
                    {
                        var foreColor = ColorTheme.GetDisabledColor(ForeColor, BackColor);

                        using (SolidBrush backBrush = new SolidBrush(BackColor))
                        {
                            graphics.FillRectangle(backBrush, ClientRectangle);
                        }

                        using (SolidBrush foreBrush = new SolidBrush(foreColor))
                        {
                            using (StringFormat format = new StringFormat(StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap))
                            {
                                format.Alignment = StringAlignment.Near;
                                format.LineAlignment = StringAlignment.Center;
                                graphics.DrawString(Text, Font, foreBrush, ClientRectangle, format);
                            }
                        }
                    }
                }
                else if (!Focused && string.IsNullOrWhiteSpace(Text) && !string.IsNullOrWhiteSpace(Placeholder))
                {
                    using (var graphics = CreateGraphics())
                    {
                        this.PaintPlaceholder(graphics);
                    }
                }
            }
        }
    }
}
