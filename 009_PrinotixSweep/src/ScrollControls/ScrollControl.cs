/*
 * Keeps a pair of custom ScrollBar controls laid over a native control's own scroll bars: the bars
 * are added to the control's container, brought to the front, and told which control they follow.
 * ParentWndProc takes the control's window messages and turns scrolling, keyboard, mouse wheel,
 * list and tree view, and non-client paint messages into ScrollEvent. OnScrollEvent, which the
 * constructor subscribes to that event, reads the native scroll bar geometry and moves each custom
 * thumb to match. Layout goes through UpdateBounds, which repositions both bars, trims them where
 * they meet, and raises a Resize event only when the client size has changed. A 200 ms timer
 * repeats that layout while a mouse button is held after certain messages, and disposal stops the
 * timer, detaches the handler and disposes the bars.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Prinotix.Sweep.WinApi;

namespace Prinotix.Sweep.ScrollControls
{
    internal class ScrollControl
    {
        #region Private Fields

        /// <summary>
        /// Windows, list view and tree view message identifiers that ParentWndProc compares
        /// against.
        /// </summary>
        private const int WM_SETREDRAW = 0x000B;

        private const int WM_KEYUP = 0x0101;

        private const int WM_LBUTTONDOWN = 0x0201;

        private const int WM_MOUSEHWHEEL = 0x020E;

        /// <summary>
        /// Hit-test code for the client area, combined with WM_LBUTTONDOWN to recognise a left
        /// click in a WM_MOUSEACTIVATE lParam.
        /// </summary>
        private const int HTCLIENT = 1;

        private const int LVM_SETIMAGELIST = 0x1003;

        private const int LVM_ENSUREVISIBLE = 0x1013;

        private const int LVM_SETITEMCOUNT = 0x102F;

        private const int LVM_SETVIEW = 0x108E;

        private const int TVM_ENSUREVISIBLE = 0x1114;

        private const int TVM_ENDEDITLABELNOW = 0x1116;

        private readonly Control _parent;

        /// <summary>
        /// Set once the control is disposed; after that, timer ticks, ParentWndProc and
        /// OnParentChanged no longer touch the bars.
        /// </summary>
        private bool _isDisposing;

        /// <summary>
        /// Ticks every 200 ms so the bars keep following the control while the user drags with the
        /// mouse; it stops itself on the first tick that finds no button pressed.
        /// </summary>
        private readonly Timer _itemScrollTimer;

        /// <summary>
        /// Last client size that raised a Resize ScrollEvent. It starts empty, so the first
        /// UpdateBounds call with a non-empty client size raises one.
        /// </summary>
        private Size _cacheSize;

        /// <summary>
        /// True from a label edit start message until an end-edit message arrives.
        /// </summary>
        private bool _inEditMode;

        #endregion Private Fields

        #region Public Properties

        internal BorderStyle BorderStyle
        {
            get; set;
        }

        /// <summary>
        /// OnScrollEvent stays attached until disposal removes it, and ParentWndProc does nothing
        /// once no handler is attached.
        /// </summary>
        internal event EventHandler<CustomScrollEventArgs> ScrollEvent;

        internal ScrollBar VScrollBar
        {
            get; set;
        }

        internal ScrollBar HScrollBar
        {
            get; set;
        }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// The handlers are attached before the bars exist; the final OnParentChanged call creates
        /// and places the bars at once if the control already has a container.
        /// </summary>
        internal ScrollControl(Control parent, BorderStyle borderStyle)
        {
            _parent = parent;
            BorderStyle = borderStyle;

            _parent.Disposed += OnDisposed;
            _parent.ParentChanged += OnParentChanged;
            _parent.EnabledChanged += OnParentEnabledChanged;
            _parent.HandleCreated += OnParentHandleCreated;
            _parent.VisibleChanged += OnParentVisibleChanged;

            ScrollEvent += OnScrollEvent;

            _itemScrollTimer = new Timer(){ Interval = 200 };
            _itemScrollTimer.Tick += ScrollTimer_Tick;

            OnParentChanged(parent, EventArgs.Empty);
        }

        #endregion Constructors

        #region Private Events

        private void OnParentEnabledChanged(object sender, EventArgs e)
        {
            // Both bars are only created once the control has a parent outside design mode.
            if (_parent == null || _parent.IsDisposed || !_parent.Visible || VScrollBar == null)
            {
                return;
            }
            VScrollBar.Enabled = HScrollBar.Enabled = _parent.Enabled;
        }

        private void OnDisposed(object sender, EventArgs e)
        {
            // Set first so that a timer tick or message arriving during teardown returns early.
            _isDisposing = true;
            _itemScrollTimer.Enabled = false;
            ScrollEvent -= OnScrollEvent;
            // The bars sit in the container, so they go with the control, unless the container is
            // being disposed and disposes them itself.
            if (VScrollBar?.Parent != null && !VScrollBar.Parent.Disposing)
            {
                VScrollBar.Dispose();
                HScrollBar.Dispose();
            }
        }

        /// <summary>
        /// The stop happens before the layout update, so the tick that notices the released button
        /// still repositions the bars one last time.
        /// </summary>
        private void ScrollTimer_Tick(object sender, EventArgs e)
        {
            if (Control.MouseButtons == MouseButtons.None)
            {
                _itemScrollTimer.Stop();
            }

            if (_parent.Parent == null || _parent.Parent.IsDisposed || _isDisposing)
            {
                return;
            }

            // UpdateBounds gets the control's size at location (0, 0), the same form that
            // ParentWndProc passes for WM_SETREDRAW.
            Rectangle parentBounds = _parent.Bounds;
            parentBounds.Location = new Point(0, 0);
            UpdateBounds(parentBounds);
        }

        #endregion Private Events

        #region Internal Methods

        /// <summary>
        /// Repositions each existing bar for the border style and the given bounds, then trims the
        /// bars where they meet. The Resize event follows only when the client size differs from
        /// _cacheSize, so repeated calls with an unchanged size raise nothing further.
        /// </summary>
        internal void UpdateBounds(Rectangle parentBounds)
        {
            if (VScrollBar != null)
            {
                VScrollBar.UpdateOffset(BorderStyle, parentBounds);
            }

            if (HScrollBar != null)
            {
                HScrollBar.UpdateOffset(BorderStyle, parentBounds);
            }

            UpdateScrollRectangle();

            if (ScrollEvent != null && _cacheSize != _parent.ClientSize)
            {
                _cacheSize = _parent.ClientSize;
                ScrollEvent(_parent, new CustomScrollEventArgs(ScrollDirection.Both, ScrollBy.Resize));
            }
        }

        /// <summary>
        /// Mirrors the native VSCROLL and HSCROLL window style bits onto the custom bars, and hides
        /// both while the control is hidden. Example: a visible control with only VSCROLL set shows
        /// the vertical bar, hides the horizontal one and returns true; a hidden control returns
        /// false.
        /// </summary>
        internal bool UpdateScrollVisibility(IntPtr handle)
        {
            User32.WindowStyleFlags windowStyleFlags = User32.GetWindowStyleFlags(handle);

            bool vs = _parent != null && _parent.Visible && (windowStyleFlags & User32.WindowStyleFlags.VSCROLL) == User32.WindowStyleFlags.VSCROLL;

            bool hs = _parent != null && _parent.Visible && (windowStyleFlags & User32.WindowStyleFlags.HSCROLL) == User32.WindowStyleFlags.HSCROLL;

            if (VScrollBar != null)
            {
                VScrollBar.Visible = vs;
            }

            if (HScrollBar != null)
            {
                HScrollBar.Visible = hs;
            }

            return vs | hs;
        }

        #endregion Internal Methods

        #region Internal methods

        /// <summary>
        /// Shortens each bar by the other's thickness while the other is visible, so the two do not
        /// overlap in the corner. Returns true when either rectangle was trimmed or replaced.
        /// </summary>
        private bool UpdateScrollRectangle()
        {
            if (_parent == null || _parent.IsDisposed || !_parent.Visible || _parent.ClientRectangle.IsEmpty)
            {
                return false;
            }

            int barWidth;

            bool parentBoundsChanged = false;

            if (VScrollBar != null)
            {
                Rectangle scrollRect = VScrollBar.ScrollRectangle;

                // An empty vertical rectangle ends the method before the horizontal bar is
                // examined.
                if (scrollRect.IsEmpty)
                {
                    return parentBoundsChanged;
                }

                if (HScrollBar != null && HScrollBar.Visible)
                {
                    // Example: with a horizontal bar height of 17, a 17 x 300 vertical rect
                    // becomes 17 x 283 while the horizontal bar is shown.
                    barWidth = SystemInformation.HorizontalScrollBarHeight;
                    scrollRect.Height -= barWidth;
                    parentBoundsChanged = true;
                }

                // UpdateScrollBar runs only when the rectangle actually differs, so an unchanged
                // rectangle triggers no relayout.
                if (VScrollBar.ScrollRectangle != scrollRect)
                {
                    VScrollBar.ScrollRectangle = scrollRect;
                    VScrollBar.UpdateScrollBar();
                    parentBoundsChanged = true;
                }
            }

            if (HScrollBar != null)
            {
                Rectangle scrollRect = HScrollBar.ScrollRectangle;

                if (scrollRect.IsEmpty)
                {
                    return parentBoundsChanged;
                }

                if (VScrollBar != null && VScrollBar.Visible)
                {
                    barWidth = SystemInformation.VerticalScrollBarWidth;
                    scrollRect.Width -= barWidth;
                    parentBoundsChanged = true;
                }

                if (HScrollBar.ScrollRectangle != scrollRect)
                {
                    HScrollBar.ScrollRectangle = scrollRect;
                    HScrollBar.UpdateScrollBar();
                    parentBoundsChanged = true;
                }
            }

            return parentBoundsChanged;
        }

        /// <summary>
        /// Asks the native control for each scroll bar's track geometry and moves the matching
        /// custom thumb to it. A Horizontal event skips the vertical bar, a Vertical event skips
        /// the horizontal one, and Both refreshes both; when GetScrollBarInfo returns false, that
        /// thumb is left where it was.
        /// </summary>
        internal void OnScrollEvent(object sender, CustomScrollEventArgs e)
        {
            // GetScrollBarInfo needs the handle, and the container is needed because the bars live
            // there.
            if (!_parent.IsHandleCreated || _parent.Parent == null || _parent.Parent.IsDisposed)
            {
                return;
            }

            Rectangle trackRect;
            if (e.ScrollDirection != ScrollDirection.Horizontal && VScrollBar != null && ScrollApi.GetScrollBarInfo(_parent.Handle, ScrollOrientation.VerticalScroll, out trackRect))
            {
                VScrollBar.SetThumbRectangle(trackRect);
            }

            if (e.ScrollDirection != ScrollDirection.Vertical && HScrollBar != null && ScrollApi.GetScrollBarInfo(_parent.Handle, ScrollOrientation.HorizontalScroll, out trackRect))
            {
                HScrollBar.SetThumbRectangle(trackRect);
            }
        }

        #endregion internal methods

        #region Parent control event handling

        /// <summary>
        /// Adds both bars to the current container each time the control moves, reusing bars that
        /// already exist rather than creating new ones. Nothing happens in design mode or while the
        /// control is being disposed.
        /// </summary>
        private void OnParentChanged(object sender, EventArgs e)
        {
            if (_parent.Parent == null || _parent.Parent.IsDisposed || _isDisposing)
            {
                return;
            }

            if (CustomControls.IsInDesignMode())
            {
                return;
            }

            if (VScrollBar == null)
            {
                VScrollBar = new ScrollBar();
            }

            if (HScrollBar == null)
            {
                HScrollBar = new ScrollBar();
            }

            VScrollBar.Orientation = ScrollOrientation.VerticalScroll;
            // The bars are siblings of the control in its container, and BringToFront places them
            // above it in z-order.
            _parent.Parent.Controls.Add(VScrollBar);
            VScrollBar.BringToFront();
            VScrollBar.ScrollParent = _parent;

            HScrollBar.Orientation = ScrollOrientation.HorizontalScroll;
            _parent.Parent.Controls.Add(HScrollBar);
            HScrollBar.BringToFront();
            HScrollBar.ScrollParent = _parent;
        }

        /// <summary>
        /// Entry point for the control's window messages. The message is passed by value, so this
        /// method only observes it and cannot change its result. The guard requires live handles
        /// for both the control and its container, and an attached ScrollEvent, which disposal
        /// removes.
        /// </summary>
        internal void ParentWndProc(Message msg)
        {
            if (!_isDisposing && _parent != null && _parent.IsHandleCreated && !_parent.IsDisposed && _parent.Parent != null && _parent.Parent.IsHandleCreated && !_parent.Parent.IsDisposed && ScrollEvent != null)
            {
                switch (msg.Msg)
                {
                    case User32.WM_CHILDACTIVATE:
                        UpdateZOrder();
                        break;

                    case WM_SETREDRAW:
                        // Only a wParam of -1 triggers a relayout; any other value falls through
                        // unchanged.
                        if (msg.WParam == (IntPtr)(-1))
                        {
                            Rectangle parentBounds = _parent.Bounds;
                            parentBounds.Location = new Point(0, 0);
                            UpdateBounds(parentBounds);
                        }
                        break;

                    case User32.WM_HSCROLL:
                        if (HScrollBar != null)
                        {
                            ScrollEvent(HScrollBar, new CustomScrollEventArgs(ScrollDirection.Horizontal, ScrollBy.HScrollBar));
                        }
                        break;

                    case User32.WM_VSCROLL:
                        if (VScrollBar != null)
                        {
                            ScrollEvent(VScrollBar, new CustomScrollEventArgs(ScrollDirection.Vertical, ScrollBy.VScrollBar));
                        }
                        break;

                    case WM_KEYUP:
                        ScrollEvent(_parent, new CustomScrollEventArgs(ScrollDirection.Both, ScrollBy.KeyBoard));
                        break;

                    default:

                        // Each ensure-visible message is acted on only when the control is of the
                        // matching type.
                        if ((msg.Msg == LVM_ENSUREVISIBLE && _parent is ListView) || (msg.Msg == TVM_ENSUREVISIBLE && _parent is TreeView))
                        {
                            ScrollEvent(_parent, new CustomScrollEventArgs(ScrollDirection.Both, ScrollBy.Programm));
                            break;
                        }

                        // View, image list and item count changes can relayout the list. The timer
                        // keeps re-running UpdateBounds while a mouse button stays down, and the
                        // thumbs are refreshed at once.
                        if (msg.Msg == LVM_SETVIEW || msg.Msg == LVM_SETIMAGELIST || msg.Msg == LVM_SETITEMCOUNT)
                        {
                            if (_itemScrollTimer != null && !_itemScrollTimer.Enabled)
                            {
                                _itemScrollTimer.Start();
                            }
                            ScrollEvent(_parent, new CustomScrollEventArgs(ScrollDirection.Both, ScrollBy.Programm));
                            break;
                        }

                        // Matches a WM_MOUSEACTIVATE whose lParam holds HTCLIENT in the low word
                        // and WM_LBUTTONDOWN in the high word: (0x0201 << 16) | 1 = 0x02010001, a
                        // left click in the client area. The timer then follows any drag that the
                        // click starts.
                        if (_itemScrollTimer != null && !_itemScrollTimer.Enabled && msg.Msg == User32.WM_MOUSEACTIVATE && msg.LParam == (IntPtr)((WM_LBUTTONDOWN << 16) | HTCLIENT))
                        {
                            _itemScrollTimer.Start();
                            ScrollEvent(_parent, new CustomScrollEventArgs(ScrollDirection.Both, ScrollBy.Unknown));
                            break;
                        }

                        if (msg.Msg == User32.WM_MOUSEWHEEL || msg.Msg == WM_MOUSEHWHEEL)
                        {
                            ScrollEvent(_parent, new CustomScrollEventArgs(ScrollDirection.Both, ScrollBy.Mouse));
                            break;
                        }

                        // Edit mode is only recorded here; it does not raise ScrollEvent.
                        if (msg.Msg == TreeViewApi.TVM_EDITLABEL || msg.Msg == ListViewApi.LVM_EDITLABEL)
                        {
                            _inEditMode = true;
                            break;
                        }

                        if (msg.Msg == TVM_ENDEDITLABELNOW || msg.Msg == ListViewApi.LVN_ENDLABELEDIT)
                        {
                            _inEditMode = false;
                            break;
                        }

                        // A non-client repaint redraws the native bars, so the custom thumbs are
                        // read again while the control is visible.
                        if (msg.Msg == User32.WM_NCPAINT)
                        {
                            if (_parent.Visible)
                            {
                                ScrollEvent(_parent, new CustomScrollEventArgs(ScrollDirection.Both, ScrollBy.Unknown));
                            }
                        }
                        break;
                }
            }
        }

        private void OnParentHandleCreated(object sender, EventArgs e)
        {
            UpdateZOrder();
        }

        /// <summary>
        /// Reading Handle creates the handle if it does not exist yet.
        /// </summary>
        private void OnParentVisibleChanged(object sender, EventArgs e)
        {
            UpdateScrollVisibility(_parent.Handle);
        }

        /// <summary>
        /// Called on handle creation and on WM_CHILDACTIVATE so the bars stay in front of the
        /// control.
        /// </summary>
        private void UpdateZOrder()
        {
            if (VScrollBar != null)
            {
                VScrollBar.BringToFront();
            }

            if (HScrollBar != null)
            {
                HScrollBar.BringToFront();
            }
        }

        #endregion Parent control event handling
    }
}
