/*
 * Keeps a pair of custom overlay scroll bars in step with the native scroll bars of one wrapped
 * control. The bars are created once the control has a container outside design mode, added to
 * that container above the control, and pointed back at it through ScrollParent. Window messages
 * handed to ParentWndProc become ScrollEvent notifications. The handler subscribed in the
 * constructor then copies the native thumb rectangles onto the overlays. UpdateBounds repositions
 * and corner-trims both bars and reports size changes, and a 200 ms timer repeats it while a mouse
 * button is held.
 */
using System.Windows.Forms;
using Prinotix.Sweep.WinApi;
using Prinotix.Sweep;
using Prinotix.Sweep.ScrollControls;
using ScrollBar = Prinotix.Sweep.ScrollControls.ScrollBar;
using System.Drawing;

namespace Prinotix.Fusion.ScrollControls
{
    internal class ScrollControl
    {
        #region Events
        /// <summary>
        /// Raised for every change that may move a thumb; the sender is a bar or the control, and
        /// the args say which directions to refresh and what caused it.
        /// </summary>
        internal event System.EventHandler<CustomScrollEventArgs> ScrollEvent;
        #endregion

        private const int WM_NCPAINT = 0x0085;
        private const int WM_MOUSEACTIVATE = 0x0021;
        private const int WM_KEYUP = 0x0101;
        private const int WM_MOUSEWHEEL = 0x020A;
        private const int WM_MOUSEHWHEEL = 0x020E;
        private const int LVM_SETIMAGELIST = 0x1003;
        private const int LVM_SETITEMCOUNT = 0x102F;
        private const int LVM_SETVIEW = 0x108E;

        private readonly Control _parent;
        /// <summary>
        /// Set by OnDisposed; from then on the timer tick, OnParentChanged and ParentWndProc all do
        /// nothing.
        /// </summary>
        private bool _isDisposing;
        /// <summary>
        /// Polls for layout changes after list-view changes or a matching mouse activation, and
        /// stops itself on the first tick with no mouse button down.
        /// </summary>
        private readonly Timer _itemScrollTimer;
        /// <summary>
        /// Client size last reported with a Resize event, so UpdateBounds raises that event only
        /// when the size really changes.
        /// </summary>
        private Size _cacheSize;
        internal BorderStyle BorderStyle { get; set; }
        internal ScrollBar VScrollBar { get; set; }
        internal ScrollBar HScrollBar { get; set; }
        private bool _inEditMode;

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
            _itemScrollTimer = new Timer
            {
                Interval = 200
            };
            _itemScrollTimer.Tick += ScrollTimer_Tick;
            // Runs the parent-changed logic at once, so a control that already sits in a container
            // gets its bars without waiting for a ParentChanged event.
            OnParentChanged(parent, System.EventArgs.Empty);
        }

        private void OnParentEnabledChanged(object sender, System.EventArgs e)
        {
            if (_parent != null && !_parent.IsDisposed && _parent.Visible && VScrollBar != null)
            {
                // Both bars are created together, once the control has a live parent outside
                // design mode; before that there is nothing to update.
                VScrollBar.Enabled = HScrollBar.Enabled = _parent.Enabled;
            }
        }

        private void OnDisposed(object sender, System.EventArgs e)
        {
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

        private void ScrollTimer_Tick(object sender, System.EventArgs e)
        {
            // The update below still runs on the tick that stops the timer, so the layout after
            // the button is released is picked up.
            if (Control.MouseButtons == MouseButtons.None) _itemScrollTimer.Stop();
            if (_parent.Parent == null || _parent.Parent.IsDisposed || _isDisposing) return;
            var rView = _parent.Bounds;
            // Offsets are computed from the control's size with its location reset to 0,0, the
            // same way ParentWndProc does for WM_SETREDRAW.
            rView.Location = new Point(0, 0);
            UpdateBounds(rView);
        }

        /// <summary>
        /// Order matters: offsets come first, then UpdateScrollRectangle trims the new rectangles,
        /// and only then is a Resize event raised, which refreshes both thumbs through
        /// OnScrollEvent.
        /// </summary>
        internal void UpdateBounds(Rectangle parentBounds)
        {
            if (VScrollBar != null)
                VScrollBar.UpdateOffset(BorderStyle, parentBounds);

            if (HScrollBar != null)
                HScrollBar.UpdateOffset(BorderStyle, parentBounds);

            UpdateScrollRectangle();
            // ScrollEvent stays non-null while the constructor's own handler is subscribed;
            // OnDisposed removes it, so no Resize event follows disposal unless another handler is
            // attached.
            if (ScrollEvent != null && _cacheSize != _parent.ClientSize)
            {
                _cacheSize = _parent.ClientSize;
                ScrollEvent(_parent, new CustomScrollEventArgs(ScrollDirection.Both, ScrollBy.Resize));
            }
        }

        internal bool UpdateScrollVisibility(System.IntPtr handle)
        {
            User32.WindowStyleFlags style = User32.GetWindowStyleFlags(handle);
            // A bar is shown only when the control is visible and its current native window style
            // carries the matching scroll flag; the result is true when at least one bar is shown.
            bool visibleVScroll = _parent != null && _parent.Visible && (style & User32.WindowStyleFlags.VSCROLL) == User32.WindowStyleFlags.VSCROLL;
            bool visibleHScroll = _parent != null && _parent.Visible && (style & User32.WindowStyleFlags.HSCROLL) == User32.WindowStyleFlags.HSCROLL;

            if (VScrollBar != null) VScrollBar.Visible = visibleVScroll;
            if (HScrollBar != null) HScrollBar.Visible = visibleHScroll;

            return visibleVScroll || visibleHScroll;
        }

        /// <summary>
        /// When both bars are visible, each is shortened by the other's system thickness so they
        /// don't share the corner. For example, a vertical rectangle 200 tall with a visible
        /// horizontal bar and a HorizontalScrollBarHeight of 17 becomes 183 tall. A bar is
        /// reassigned and redrawn only when its rectangle differs, and an empty vertical rectangle
        /// returns before the horizontal bar is looked at.
        /// </summary>
        private bool UpdateScrollRectangle()
        {
            int offset;
            bool changed;
            if (_parent == null || _parent.IsDisposed || !_parent.Visible || _parent.ClientRectangle.IsEmpty)
                return false;

            changed = false;
            if (VScrollBar != null)
            {
                var vrect = VScrollBar.ScrollRectangle;
                if (vrect.IsEmpty) return changed;
                if (HScrollBar != null && HScrollBar.Visible)
                {
                    offset = SystemInformation.HorizontalScrollBarHeight;
                    vrect.Height -= offset;
                    changed = true;
                }

                if (VScrollBar.ScrollRectangle != vrect)
                {
                    VScrollBar.ScrollRectangle = vrect;
                    VScrollBar.UpdateScrollBar();
                    changed = true;
                }
            }

            if (HScrollBar == null) return changed;
            var hrect = HScrollBar.ScrollRectangle;
            if (hrect.IsEmpty) return changed;
            if (VScrollBar != null && VScrollBar.Visible)
            {
                offset = SystemInformation.VerticalScrollBarWidth;
                hrect.Width -= offset;
                changed = true;
            }

            if (HScrollBar.ScrollRectangle == hrect) return changed;
            HScrollBar.ScrollRectangle = hrect;
            HScrollBar.UpdateScrollBar();
            changed = true;
            
            return changed;
        }

        internal void OnScrollEvent(object sender, CustomScrollEventArgs e)
        {
            // The native scroll info is read through the control's handle, so nothing happens
            // before the handle exists or without a live container.
            if (!_parent.IsHandleCreated || _parent.Parent == null || _parent.Parent.IsDisposed) return;
            // Both and Vertical refresh the vertical thumb; Both and Horizontal refresh the
            // horizontal one. If the native info can't be read, the thumb keeps its old rectangle.
            if (e.ScrollDirection != ScrollDirection.Horizontal && VScrollBar != null)
            {
                Rectangle r;
                if (ScrollApi.GetScrollBarInfo(_parent.Handle, ScrollOrientation.VerticalScroll, out r))
                    VScrollBar.SetThumbRectangle(r);
            }

            if (e.ScrollDirection == ScrollDirection.Vertical || HScrollBar == null) return;
            {
                Rectangle r;
                if (ScrollApi.GetScrollBarInfo(_parent.Handle, ScrollOrientation.HorizontalScroll, out r))
                    HScrollBar.SetThumbRectangle(r);
            }
        }

        private void OnParentChanged(object sender, System.EventArgs e)
        {
            // Nothing is created before the control has a container, in design mode, or during
            // disposal.
            if (_parent.Parent == null || _parent.Parent.IsDisposed || _isDisposing) return;

            if (CustomControls.IsInDesignMode())
            {
                return;
            }
            // The bars are made once and reused, so a move to another container re-adds the same
            // two instances there.
            if (VScrollBar == null) VScrollBar = new ScrollBar();
            if (HScrollBar == null) HScrollBar = new ScrollBar();

            VScrollBar.Orientation = ScrollOrientation.VerticalScroll;
            // Added to the container rather than to the control itself, and brought to the front
            // so they paint over the control's area.
            _parent.Parent.Controls.Add(VScrollBar);
            VScrollBar.BringToFront();

            VScrollBar.ScrollParent = _parent;

            HScrollBar.Orientation = ScrollOrientation.HorizontalScroll;
            _parent.Parent.Controls.Add(HScrollBar);
            HScrollBar.BringToFront();
            HScrollBar.ScrollParent = _parent;
        }

        internal void ParentWndProc(Message msg)
        {
            // Messages are acted on only while the control and its container both have live
            // handles and the control is not being disposed.
            if (!_isDisposing && _parent != null && _parent.IsHandleCreated && !_parent.IsDisposed && _parent.Parent != null && _parent.Parent.IsHandleCreated && !_parent.Parent.IsDisposed && ScrollEvent != null)
            {
                switch (msg.Msg)
                {
                    case User32.WindowsMessages.WM_CHILDACTIVATE:
                        // Re-raising the bars when the control is activated keeps them above it in
                        // the container's z-order.
                        UpdateZOrder();
                        break;
                    case User32.WindowsMessages.WM_SETREDRAW:
                        // Only a wParam of -1 triggers a full bounds update; other values are
                        // ignored.
                        if (msg.WParam == new System.IntPtr(-1))
                        {
                            var rView = _parent.Bounds;
                            rView.Location = new Point(0, 0);
                            UpdateBounds(rView);
                        }
                        break;

                    case User32.WindowsMessages.WM_HSCROLL:
                        if (HScrollBar != null)
                            ScrollEvent(HScrollBar,
                                    new CustomScrollEventArgs(ScrollDirection.Horizontal, ScrollBy.HScrollBar));
                        break;

                    case User32.WindowsMessages.WM_VSCROLL:
                        if (VScrollBar != null)
                            ScrollEvent(VScrollBar,
                                new CustomScrollEventArgs(ScrollDirection.Vertical, ScrollBy.VScrollBar));
                        break;

                    case WM_KEYUP:
                              ScrollEvent(_parent, new CustomScrollEventArgs(ScrollDirection.Both, ScrollBy.KeyBoard));                        
                        break;
                     default:
                         // && binds tighter than ||, so each ensure-visible message counts only
                         // for the matching control type: LVM_ENSUREVISIBLE for a ListView and
                         // TVM_ENSUREVISIBLE for a TreeView.
                         if (msg.Msg == User32.WindowsMessages.LVM_ENSUREVISIBLE && _parent is ListView || msg.Msg == User32.WindowsMessages.TVM_ENSUREVISIBLE && _parent is TreeView)
                        {
                            ScrollEvent(_parent, new CustomScrollEventArgs(ScrollDirection.Both, ScrollBy.Programm));
                        }
                        else if (msg.Msg == LVM_SETVIEW || msg.Msg == LVM_SETIMAGELIST || msg.Msg == LVM_SETITEMCOUNT)
                        {
                            // View, image list and item count changes start the polling timer if
                            // it is idle, besides the immediate thumb refresh.
                            if (_itemScrollTimer != null && !_itemScrollTimer.Enabled) _itemScrollTimer.Start();
                            ScrollEvent(_parent, new CustomScrollEventArgs(ScrollDirection.Both, ScrollBy.Programm));
                        }
                        else if (_itemScrollTimer != null &&  !_itemScrollTimer.Enabled && msg.Msg == WM_MOUSEACTIVATE && msg.LParam == new System.IntPtr(33619969))
                        {
                            // Reached only for WM_MOUSEACTIVATE with exactly this lParam while the
                            // timer is idle; it starts the same polling as the list-view branch
                            // above.
                            _itemScrollTimer.Start();
                            ScrollEvent(_parent, new CustomScrollEventArgs(ScrollDirection.Both, ScrollBy.Unknown));
                        }
                        else if (msg.Msg == WM_MOUSEWHEEL || msg.Msg == WM_MOUSEHWHEEL)
                        {
                            ScrollEvent(_parent, new CustomScrollEventArgs(ScrollDirection.Both, ScrollBy.Mouse));
                        }
                        else if (msg.Msg == TreeViewApi.TVM_EDITLABEL || msg.Msg == ListViewApi.LVM_EDITLABEL)
                        {
                            _inEditMode = true;
                        }
                        else if (msg.Msg == User32.WindowsMessages.TVM_ENDEDITLABELNOW || msg.Msg == ListViewApi.LVN_ENDLABELEDIT)
                        {
                            _inEditMode = false;
                        }
                        else if (msg.Msg == WM_NCPAINT && _parent.Visible)
                        {
                            // A non-client repaint of a visible control refreshes both thumbs.
                            ScrollEvent(_parent, new CustomScrollEventArgs(ScrollDirection.Both, ScrollBy.Unknown));
                        }
                        break;
                }
            }
        }

        private void OnParentHandleCreated(object sender, System.EventArgs e)
        {
            UpdateZOrder();
        }

        private void OnParentVisibleChanged(object sender, System.EventArgs e)
        {
            // Reading Handle creates the window handle if it does not exist yet.
            UpdateScrollVisibility(_parent.Handle);
        }

        /// <summary>
        /// Each BringToFront moves that bar to the top of the container's z-order, so the
        /// horizontal bar ends up above the vertical one.
        /// </summary>
        private void UpdateZOrder()
        {
            if (VScrollBar != null)
                VScrollBar.BringToFront();

            if (HScrollBar != null)
                HScrollBar.BringToFront();
        }
    }
}
