/*
 * A radio button set to a flat look with a gray border, no visual-style back color and compatible
 * text rendering. The shared ButtonRenderer paints its whole appearance, using a hover flag kept
 * by mouse enter and leave.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Prinotix.Sweep.VisualStyles;

// ReSharper disable CheckNamespace
namespace Prinotix.Sweep
// ReSharper restore CheckNamespace
{
    public sealed class RadioButton : System.Windows.Forms.RadioButton
    {
        public RadioButton()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            UseVisualStyleBackColor = false;
            base.UseCompatibleTextRendering = true;
        }

        #region Properties
        /// <summary>
        /// These are declared again only to give the designer defaults that match the constructor,
        /// so these values are not written out as changes.
        /// </summary>
        [DefaultValue(FlatStyle.Flat)]
        [Localizable(true)]
        public new System.Windows.Forms.FlatStyle FlatStyle
        {
            get
            {
                return base.FlatStyle;
            }
            set
            {
                base.FlatStyle = value;
            }
        }

        [DefaultValue(false)]
        public new bool UseVisualStyleBackColor
        {
            get { return base.UseVisualStyleBackColor; }
            set { base.UseVisualStyleBackColor = value; }
        }

        [DefaultValue(true)]
        public new bool UseCompatibleTextRendering
        {
            get
            {
                return base.UseCompatibleTextRendering;
            }
            set
            {
                base.UseCompatibleTextRendering = value;
            }
        }
        #endregion

        /// <summary>
        /// True between MouseEnter and MouseLeave; each change invalidates so the renderer redraws
        /// the hover state.
        /// </summary>
        private bool mouseOver;

        #region Overridden Events
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            mouseOver = true;
            this.Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            mouseOver = false;
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The base painting is not called, because the renderer draws the whole control.
            VisualStyles.ButtonRenderer.RadioButtonPaint(this, mouseOver, e);
        }
        #endregion

    }
}
