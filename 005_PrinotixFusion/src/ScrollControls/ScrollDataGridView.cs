/*
 * Places one custom vertical scroll bar over the grid's own VerticalScrollBar, inside the grid's
 * controls, and keeps its bounds, visibility and thumb in step with it. Parenting the grid creates
 * and places the overlay. Adding or removing rows, a visibility change of the native bar, and the
 * first WM_CTLCOLORSCROLLBAR message each rerun OnVisibleChanged. That method ends by raising a
 * synthetic scroll event, so the thumb is copied from the native bar.
 */
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;
using Prinotix.Sweep.WinApi;
using ScrollBar = Prinotix.Sweep.ScrollControls.ScrollBar;

namespace Prinotix.Fusion.ScrollControls
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public class ScrollDataGridView : DataGridView
    {
        private const int WM_CTLCOLORSCROLLBAR = 0x0137;

        private bool isInit;
        private ScrollBar VScrollBar { get; set; }
        public ScrollDataGridView()
        {
            if (DesignMode)
                return;
            VisibleChanged += OnVisibleChanged;
            Scroll += OnScrollEvent;
        }
        private void OnScrollEvent(object sender, ScrollEventArgs e)
        {
            // Only vertical scrolls with at least one row are copied, and only when ScrollParent
            // is a WinForms scroll bar whose info can be read; Update then repaints the overlay at
            // once.
            if (e.ScrollOrientation == ScrollOrientation.VerticalScroll && Rows.Count > 0 && VScrollBar?.ScrollParent is System.Windows.Forms.ScrollBar scrollBar)
            {
                if (ScrollApi.GetScrollBarInfo(scrollBar, out Rectangle r))
                    VScrollBar.SetThumbRectangle(r);
                VScrollBar.Update();
            }
        }

        protected override void OnRowsAdded(DataGridViewRowsAddedEventArgs e)
        {
            base.OnRowsAdded(e);
            if (!(Parent != null && !Parent.IsDisposed) || VScrollBar == null) return;
            OnVisibleChanged(this, System.EventArgs.Empty);
        }

        protected override void OnRowsRemoved(DataGridViewRowsRemovedEventArgs e)
        {
            base.OnRowsRemoved(e);
            if (!(Parent != null && !Parent.IsDisposed) || VScrollBar == null) return;
            OnVisibleChanged(this, System.EventArgs.Empty);
        }

        private void OnVisibleChanged(object sender, System.EventArgs e)
        {
            if (VScrollBar != null)
            {
                // The overlay follows the native bar's visibility; a hidden native bar hides the
                // overlay too and skips the rest.
                VScrollBar.Visible = VScrollBar.ScrollParent.Visible;
                if (!VScrollBar.Visible) return;
                var r = VerticalScrollBar.Bounds;
                // The overlay is at least as tall as the grid's client area. For example, a native
                // bar 150 tall in a grid whose client area is 300 tall gives an overlay 300 tall.
                if (r.Height < ClientRectangle.Height) r.Height = ClientRectangle.Height;
                VScrollBar.Bounds = r;
                VScrollBar.ScrollRectangle = VScrollBar.ClientRectangle;
                VScrollBar.UpdateScrollBar();
                // The native bar goes behind so the overlay paints over it.
                VerticalScrollBar.SendToBack();
                var se = new ScrollEventArgs(ScrollEventType.First, 0, 0, ScrollOrientation.VerticalScroll);
                OnScrollEvent(VScrollBar.ScrollParent, se);
            }
        }

        protected override void OnParentChanged(System.EventArgs e)
        {
            base.OnParentChanged(e);
            if (Parent == null || Parent.IsDisposed) return;
            if (VScrollBar == null) VScrollBar = new ScrollBar();
            VScrollBar.Orientation = ScrollOrientation.VerticalScroll;
            Controls.Add(VScrollBar);
            VScrollBar.BringToFront();
            // ScrollParent is the grid's native bar, which OnVisibleChanged and OnScrollEvent read
            // later.
            VScrollBar.ScrollParent = VerticalScrollBar;
            VScrollBar.Visible = VScrollBar.ScrollParent.Visible;
            VScrollBar.Bounds = VerticalScrollBar.Bounds;
            VScrollBar.ScrollRectangle = VScrollBar.ClientRectangle;
            VScrollBar.UpdateScrollBar();
            VerticalScrollBar.VisibleChanged += VerticalScrollBar_VisibleChanged;
        }

        private void VerticalScrollBar_VisibleChanged(object sender, System.EventArgs e)
        {
            if (!(Parent != null && !Parent.IsDisposed) || VScrollBar == null) return;
            OnVisibleChanged(this, System.EventArgs.Empty);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_CTLCOLORSCROLLBAR)
            {
                // Only the first such message runs the sync; every message is still passed on to
                // the base WndProc.
                if (!isInit)
                {
                    isInit = true;
                    OnVisibleChanged(this, System.EventArgs.Empty);
                }
            }
            base.WndProc(ref m);
        }
    }
}
