/*
 * Supplies a MaxForm base whose dialogs can be owned by a raw window handle and which positions
 * itself on load. When the form loads, SetFormLocation replaces the requested StartPosition with a
 * computed Manual location. CenterScreen centers on the screen under the mouse. Owner-based
 * centering uses the Owner form, or, for CenterParent without one, the foreground window. The
 * nested OwnerWindow struct carries the chosen handle and bounds, and falls back to the screen
 * under the mouse when that handle is not a live window.
 */
using CSharpUtilities;
using Prinotix.Sweep.WinApi;
using Prinotix.Sweep.WinApi.Drawing;
using MaxCustomControls;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Prinotix.Sweep
{
    public class WrapperForm : MaxForm
    {
        public override void UpdateColors()
        {

        }
        /// <summary>
        /// The int handle is wrapped as an IWin32Window so the modal dialog is owned by a window
        /// outside this form hierarchy.
        /// </summary>
        public virtual DialogResult ShowModal(int handle)
        {
            IWin32Window owner = new WindowWrapper(handle);
            return ShowDialog(owner);
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.InvokeIfNeeded(() =>
            {
                SetFormLocation();
            });
        }
        private void SetFormLocation()
        {
            if (DesignMode || CustomControls.IsInDesignMode())
                return;
            if (StartPosition == FormStartPosition.Manual)
                return;
            OwnerWindow ownerWindow = new OwnerWindow();
            if (this.StartPosition == FormStartPosition.CenterScreen)
            {
                Rectangle screen = Screen.FromPoint(MousePosition).Bounds;
                Point formLocation = Location;
                // Math.Max keeps the left and top edges on the screen; e.g. screen X 0, Width 1920
                // and form width 800 gives X 560, while a 2000-wide form gives -40, clamped to 0.
                formLocation.X = Math.Max(screen.X, screen.X + (screen.Width - this.Width) / 2);
                formLocation.Y = Math.Max(screen.Y, screen.Y + (screen.Height - this.Height) / 2);
                // Switching to Manual stops WinForms from applying its own positioning over the
                // computed location.
                this.StartPosition = FormStartPosition.Manual;
                this.Location = formLocation;
                return;
            }
            else if (this.Owner == null && this.StartPosition == FormStartPosition.CenterParent)
            {
                ownerWindow.Handle = User32.GetForegroundWindow();
                ownerWindow.Bounds = ownerWindow.GetBounds();
            }
            // An Owner applies with any StartPosition other than Manual or CenterScreen, and it
            // replaces a foreground window picked above.
            if (this.Owner != null)
            {
                ownerWindow.Handle = Owner.Handle;
                ownerWindow.Bounds = Owner.Bounds;
            }
            if (ownerWindow.Handle != IntPtr.Zero)
            {
                Rectangle ownerBound = ownerWindow.Bounds;
                ownerBound.Location = ownerWindow.Bounds.Location;
                Point formLocation = Location;
                Screen parent = ownerWindow.GetParentScreen();
                Rectangle screen = parent.Bounds;
                // A form wider than the owner is centered across the owner's whole screen instead;
                // e.g. a 900-wide form over a 600-wide owner on a 1920-wide screen at X 0 lands at
                // X 510.
                if (Width > ownerBound.Width)
                {
                    ownerBound.Width = screen.Width;
                    ownerBound.X = screen.X;
                }
                formLocation.X = Math.Max(ownerBound.X, ownerBound.X + (ownerBound.Width - Width) / 2);
                if (Height > ownerBound.Height)
                {
                    ownerBound.Height = screen.Height;
                    ownerBound.Y = screen.Y;
                }
                formLocation.Y = Math.Max(ownerBound.Y, ownerBound.Y + (ownerBound.Height - Height) / 2);
                this.StartPosition = FormStartPosition.Manual;
                this.Location = formLocation;
                return;
            }
        }
        struct OwnerWindow
        {
            public IntPtr Handle;
            public Rectangle Bounds;
            public Rectangle GetBounds()
            {
                // An invalid handle or a failed GetWindowRect yields the bounds of the screen
                // under the mouse, so centering still has a target.
                if (Handle == IntPtr.Zero || !User32.IsWindow(Handle))
                    return GetParentScreen().Bounds;
                RECT tRect;
                bool isSuccess = User32.GetWindowRect(Handle, out tRect);
                if (isSuccess == false)
                    return GetParentScreen().Bounds;
                return tRect.ToRectangle();
            }
            public Screen GetParentScreen()
            {
                if (Handle == IntPtr.Zero || !User32.IsWindow(Handle))
                    return Screen.FromPoint(Control.MousePosition);
                return Screen.FromHandle(Handle);
            }
        }
    }
}
