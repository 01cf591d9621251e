/*
 * Lays one custom ScrollBar over a DataGridView's built-in vertical scroll bar: the bar is added
 * as a child of the grid, follows the built-in bar's bounds and visibility, and pushes the
 * built-in bar behind it. OnVisibleChanged is the single resync routine. It runs when rows are
 * added or removed, when the built-in bar's visibility changes, and on the first
 * WM_CTLCOLORSCROLLBAR message. It ends by calling OnScrollEvent, which copies the native thumb
 * geometry onto the custom thumb.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;
using Prinotix.Sweep.WinApi;

namespace Prinotix.Sweep.ScrollControls
{
    [DesignTimeVisible(false)]
    public class ScrollDataGridView : DataGridView
    {
        #region Private Fields

        private const int WM_CTLCOLORSCROLLBAR = 0x0137;

        /// <summary>
        /// One-shot flag so that only the first WM_CTLCOLORSCROLLBAR triggers the initial resync.
        /// </summary>
        private bool isInit;

        #endregion Private Fields

        #region Private Properties

        private ScrollBar VScrollBar
        {
            get; set;
        }

        #endregion Private Properties

        #region .ctor

        public ScrollDataGridView()
        {
            if (DesignMode)
            {
                return;
            }

            VisibleChanged += OnVisibleChanged;
            Scroll += OnScrollEvent;
        }

        #endregion .ctor

        #region Private Events

        /// <summary>
        /// Only vertical scrolling with at least one row updates the thumb. ScrollParent is the
        /// grid's built-in bar, set in OnParentChanged, and Update repaints the bar even when
        /// GetScrollBarInfo fails.
        /// </summary>
        private void OnScrollEvent(object sender, ScrollEventArgs e)
        {
            if (e.ScrollOrientation == ScrollOrientation.VerticalScroll  && Rows.Count > 0)
            {
                if (VScrollBar?.ScrollParent is System.Windows.Forms.ScrollBar scrollbar)
                {
                    if (ScrollApi.GetScrollBarInfo(scrollbar, out Rectangle barRect))
                    {
                        VScrollBar.SetThumbRectangle(barRect);
                    }
                    VScrollBar.Update();
                }
            }
        }
        #endregion Private Events

        #region Protected Overridden methods

        protected override void OnRowsAdded(DataGridViewRowsAddedEventArgs e)
        {
            base.OnRowsAdded(e);

            if (Parent == null || Parent.IsDisposed || VScrollBar == null)
            {
                return;
            }

            // Adding rows can change the built-in bar's thumb and visibility, so the custom bar is
            // resynced.
            OnVisibleChanged(this, EventArgs.Empty);
        }

        protected override void OnRowsRemoved(DataGridViewRowsRemovedEventArgs e)
        {
            base.OnRowsRemoved(e);

            if (Parent == null || Parent.IsDisposed || VScrollBar == null)
            {
                return;
            }

            OnVisibleChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Copies the built-in bar's visibility and then its bounds, stretching the height to the
        /// grid's client height when the built-in bar is shorter. Example: built-in bounds of 17 x
        /// 200 in a grid with a client height of 300 give a custom bar of 17 x 300.
        /// </summary>
        private void OnVisibleChanged(object sender, EventArgs e)
        {
            if (VScrollBar != null)
            {
                VScrollBar.Visible = VScrollBar.ScrollParent.Visible;

                if (!VScrollBar.Visible)
                {
                    return;
                }

                var area = VerticalScrollBar.Bounds;

                if (area.Height < ClientRectangle.Height)
                {
                    area.Height = ClientRectangle.Height;
                }

                VScrollBar.Bounds = area;
                VScrollBar.ScrollRectangle = VScrollBar.ClientRectangle;
                VScrollBar.UpdateScrollBar();
                // Sending the built-in bar back keeps the custom bar drawn on top of it.
                VerticalScrollBar.SendToBack();
                // A synthetic First event with zero values goes through OnScrollEvent's vertical
                // branch, so the thumb is read again even without a real scroll.
                ScrollEventArgs args = new ScrollEventArgs(ScrollEventType.First, 0, 0, ScrollOrientation.VerticalScroll);
                OnScrollEvent(VScrollBar.ScrollParent, args);
            }
        }

        /// <summary>
        /// Creates the custom bar once and adds it to the grid on each parent change. Hooking the
        /// built-in bar's VisibleChanged lets OnVisibleChanged keep the two in step from then on.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            if (Parent == null || Parent.IsDisposed)
            {
                return;
            }

            if (VScrollBar == null)
            {
                VScrollBar = new ScrollBar();
            }

            VScrollBar.Orientation = ScrollOrientation.VerticalScroll;
            Controls.Add(VScrollBar);
            VScrollBar.BringToFront();
            VScrollBar.ScrollParent = VerticalScrollBar;
            VScrollBar.Visible = VScrollBar.ScrollParent.Visible;
            VScrollBar.Bounds = VerticalScrollBar.Bounds;
            VScrollBar.ScrollRectangle = VScrollBar.ClientRectangle;
            VScrollBar.UpdateScrollBar();
            VerticalScrollBar.VisibleChanged += VerticalScrollBar_VisibleChanged;
        }

        private void VerticalScrollBar_VisibleChanged(object sender, EventArgs e)
        {
            if (Parent == null || Parent.IsDisposed || VScrollBar == null)
            {
                return;
            }

            OnVisibleChanged(this, EventArgs.Empty);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_CTLCOLORSCROLLBAR && !isInit)
            {
                isInit = true;
                OnVisibleChanged(this, EventArgs.Empty);
            }

            // The message always reaches the base class, so the grid still handles it normally.
            base.WndProc(ref m);
        }

        #endregion Protected Overridden methods
    }
}
