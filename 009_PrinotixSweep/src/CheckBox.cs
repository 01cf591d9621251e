/*
 * Flat-styled WinForms check box that the shared VisualStyles renderer paints outside design mode.
 * Its preferred size is never smaller than the checkbox resource image, whose size is read once
 * and cached in a static field shared by all instances. Hover state is always tracked, but
 * entering or leaving repaints only in Button appearance.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Sweep.VisualStyles;

namespace Prinotix.Sweep
{
    public class CheckBox : System.Windows.Forms.CheckBox
    {
        private bool mouseOver;
        /// <summary>
        /// Static, so every instance shares it; Size.Empty means the image size has not been loaded
        /// yet.
        /// </summary>
        private static Size minimumSize;

        public CheckBox()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            UseVisualStyleBackColor = false;
            UseCompatibleTextRendering = true;

            // The resource image is read only by the first constructor, and later ones reuse the
            // cached size.
            if (minimumSize.IsEmpty)
            {
                minimumSize = Resources.Properties.Resources.checkbox.Size;
            }
        }

        [DefaultValue(FlatStyle.Flat)]
        [Localizable(true)]
        public new FlatStyle FlatStyle
        {
            get => base.FlatStyle;

            set => base.FlatStyle = value;
        }

        [DefaultValue(false)]
        public new bool UseVisualStyleBackColor
        {
            get => base.UseVisualStyleBackColor;

            set => base.UseVisualStyleBackColor = value;
        }

        [DefaultValue(true)]
        public new bool UseCompatibleTextRendering
        {
            get => base.UseCompatibleTextRendering;

            set => base.UseCompatibleTextRendering = value;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (DesignMode)
            {
                base.OnPaint(e);
                return;
            }

            VisualStyles.ButtonRenderer.CheckBoxButtonPaint(this, mouseOver, e);
        }

        /// <summary>
        /// mouseOver is always updated, but only Button appearance is repainted at once; a normal
        /// check box shows the hover state on its next paint.
        /// </summary>
        protected override void OnMouseEnter(System.EventArgs e)
        {
            base.OnMouseEnter(e);
            mouseOver = true;

            if (Appearance == Appearance.Button)
            {
                Invalidate();
            }
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);
            mouseOver = false;

            if (Appearance == Appearance.Button)
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Clamps each dimension to at least the image size. For example, a base size of 80×10 and
        /// an image of 13×13 give 80×13.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            Size preferred = base.GetPreferredSize(proposedSize);

            if (preferred.Height < minimumSize.Height)
            {
                preferred.Height = minimumSize.Height;
            }

            if (preferred.Width < minimumSize.Width)
            {
                preferred.Width = minimumSize.Width;
            }

            return preferred;
        }
    }
}
