/*
 * Flat-styled WinForms button that hands its painting to the shared VisualStyles renderer outside
 * design mode, telling it whether the pointer is over the button. Mouse enter and leave toggle
 * that state and repaint, and a mouse activation message moves focus to the button before normal
 * handling.
 */
using System.ComponentModel;
using System.Security.Permissions;
using System.Windows.Forms;
using Prinotix.Sweep.VisualStyles;

namespace Prinotix.Sweep
{
    public sealed class Button : System.Windows.Forms.Button
    {
        private bool mouseOver;

        /// <summary>
        /// These constructor values match the DefaultValue attributes on the re-declared properties
        /// below, so the designer treats them as defaults and does not write them out.
        /// </summary>
        public Button()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            UseVisualStyleBackColor = false;
            UseCompatibleTextRendering = true;
        }

        /// <summary>
        /// Re-declared only to change the designer default; get and set pass straight to the base
        /// property.
        /// </summary>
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

        /// <summary>
        /// Design mode uses the base painting; at run time the renderer draws the button from the
        /// mouseOver state.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (DesignMode)
            {
                base.OnPaint(e);
                return;
            }

            VisualStyles.ButtonRenderer.ButtonPaint(this, mouseOver, e, false);
        }

        /// <summary>
        /// Invalidates after every location change so the renderer redraws at the new position.
        /// </summary>
        protected override void OnLocationChanged(System.EventArgs e)
        {
            base.OnLocationChanged(e);
            Invalidate();
        }

        protected override void OnMouseEnter(System.EventArgs e)
        {
            base.OnMouseEnter(e);
            mouseOver = true;
            Invalidate();
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);
            mouseOver = false;
            Invalidate();
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            // On mouse activation the button first takes focus, if it can and does not already
            // have it, and then the message goes on to the base handler.
            if (m.Msg == WinApi.User32.WM_MOUSEACTIVATE)
            {
                if (CanFocus && !Focused)
                {
                    Focus();
                }
            }

            base.WndProc(ref m);
        }
    }
}
