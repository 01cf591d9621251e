/*
 * Provides a borderless, custom-drawn ListView with an attached ScrollControl, painted border and
 * grid lines, a filler strip right of the last header column, debounced selection notifications, a
 * custom hover tooltip and a cached visible-item query. WndProc is the hub: it tracks scroll
 * direction for grid line drawing, paints the border and header filler, keeps the ScrollControl's
 * bounds and visibility in step with size changes, and passes the messages it processes on to
 * ScrollControl.ParentWndProc when Scrollable. The header window is subclassed by
 * ListViewColumnHeaders, which asks the owner to repaint its non-client area whenever the header
 * paints. Native image lists are created only once the handle exists. GetVisibleItems reuses its
 * last result until the item count, image sizes, view, client rectangle or a scroll event
 * invalidates it.
 */
namespace Prinotix.Sweep.ScrollControls
{
    #region

    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using WinApi;

    #endregion

    /// <summary>
    /// Represents an enhanced list view that supports displaying a collection of items using one of four different views.
    /// This class extends the standard <see cref="ListView"/> and adds more customization options and
    /// events to provide a more detailed and efficient implementation for list view control.
    /// </summary>
    public class ScrollListView : ListView
    {
        #region Constants

        /// <summary>
        /// OCM_NOTIFY is the reflected form of WM_NOTIFY; WndProc reads it only to swallow the
        /// native LVN_GETINFOTIP request, so that only the custom tooltip is shown.
        /// </summary>
        private const int OCM_NOTIFY = 0x204E;
        private const int WM_ENABLE = 0x000A;
        private const int WM_SETCURSOR = 0x0020;
        private const int WM_NCCALCSIZE = 0x0083;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int WM_HSCROLL = 0x0114;

        #endregion

        #region Private Fields

        /// <summary>
        /// Owns the replacement scroll bars; it receives the messages WndProc passes on, size
        /// changes, and border style changes through the BorderStyle property.
        /// </summary>
        private readonly ScrollControl _scrollControl;
        private readonly ToolTipAdvanced _customTooltip;
        private volatile bool _inUpdateMode;
        /// <summary>
        /// Set while a selection notification is pending: OnSelectionComplete sets it and
        /// SelectionTimer_Tick clears it after raising SelectionComplete.
        /// </summary>
        private volatile bool _isSelectionProcessed;
        /// <summary>
        /// Direction of the last vertical scroll, set in WndProc from wheel or scroll bar messages;
        /// when true, DrawGridLines draws its horizontal lines from the bottom upward.
        /// </summary>
        protected bool _scrollDown;
        /// <summary>
        /// Item whose tooltip is currently shown, so repeated hovers over the same item don't
        /// reshow it.
        /// </summary>
        private ListViewItem _hoverItem;

        /// <summary>
        /// Thumb position from the previous WM_VSCROLL, compared with the next one to set
        /// _scrollDown.
        /// </summary>
        protected int _lastScroll;
        /// <summary>
        /// Header window currently subclassed by ColumnHeaders; it is also the window
        /// WmNcDrawLastColumn paints on during WM_NCPAINT and WM_NCCALCSIZE.
        /// </summary>
        protected IntPtr CacheHeaderHandle;

        private int _imageSize;

        #endregion

        #region Fields

        /// <summary>
        /// Debounce timer for SelectionComplete: started by OnSelectionComplete and stopped on its
        /// first tick, 400 ms later.
        /// </summary>
        protected readonly Timer SelectionTimer;
        /// <summary>
        /// Rechecks the item under the pointer 450 ms after a hover, so the tooltip can follow the
        /// pointer between items without a fresh native hover.
        /// </summary>
        protected readonly Timer ItemMouseHoverTimer;

        #endregion

        #region Properties

        protected HimageList LargeHImageList { get; private set; }
        protected HimageList SmallHImageList { get; private set; }

        #endregion Properties

        #region Events

        /// <summary>
        /// Raised once per burst of OnSelectionComplete calls, on the UI thread, when the selection
        /// timer elapses.
        /// </summary>
        public event EventHandler SelectionComplete;

        #endregion Events

        /// <summary>
        /// Initializes a new instance of the <see cref="ScrollListView"/> class.
        /// </summary>
        protected ScrollListView()
        {
            // The control starts borderless, and that style is handed to ScrollControl; a later
            // change to BorderStyle updates both through the property below.
            BorderStyle = BorderStyle.None;
            _scrollControl = new ScrollControl(this, BorderStyle);

            if (DesignMode)
            {
                return;
            }

            // The native grid lines are turned off and this class's own GridLines flag turned on,
            // so lines come only from DrawGridLines after each WM_PAINT.
            base.GridLines = false;
            GridLines = true;

            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

            // Both are Windows Forms timers, so their ticks run on the UI thread.
            SelectionTimer = new Timer { Interval = 400 };
            ItemMouseHoverTimer = new Timer { Interval = 450 };

            SelectionTimer.Tick += SelectionTimer_Tick;
            ItemMouseHoverTimer.Tick += ItemMouseHoverTimer_Tick;

            _customTooltip = new ToolTipAdvanced
            {
                UseAnimation = true,
                UseFading = true
            };

            // Any scroll from the replacement scroll bars drops the visible items cache.
            _scrollControl.ScrollEvent += _scrollControl_ScrollEvent;
        }

        private void _scrollControl_ScrollEvent(object sender, CustomScrollEventArgs e)
        {
            // Clearing leaves the list's Count at zero, which fails the cache check in
            // GetVisibleItems and forces a fresh scan.
            _visibleItemsCache.VisibleItems?.Clear();
        }

        private void SelectionTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped before raising, so each burst of OnSelectionComplete calls
            // raises at most one event.
            SelectionTimer.Stop();

            if (Disposing || IsDisposed)
            {
                return;
            }

            // The flag is cleared only after handlers return; a call to OnSelectionComplete from a
            // handler still starts the timer, because the timer is already stopped.
            this.InvokeIfNeeded(() =>
            {
                SelectionComplete?.Invoke(this, e);
                _isSelectionProcessed = false;
            });
        }

        /// <summary>
        /// Gets or sets the height and width of an item icon.
        /// </summary>
        /// <value>The height and width of an item icon.</value>

        public virtual int ImageSize
        {
            get => _imageSize;
            set
            {
                // Only the large image list is resized. Before the handle exists LargeHImageList
                // is null, and the value is only stored until OnHandleCreated applies it.
                _imageSize = value;
                if (LargeHImageList != null)
                {
                    LargeHImageList.ImageSize = new Size(value, value);
                }
            }
        }

        /// <summary>
        /// Subclass of the current header window, replaced by UpdateColumnHeaders when the header
        /// handle changes.
        /// </summary>
        private ListViewColumnHeaders ColumnHeaders { get; set; }

        /// <summary>
        /// Hides ListView.GridLines: the native flag stays off, and this value only decides whether
        /// DrawGridLines paints.
        /// </summary>
        public bool GridLines { get; set; }

        /// <summary>
        /// Hides ListView.BorderStyle so that a change also reaches ScrollControl; the null check
        /// covers the assignment made in the constructor before _scrollControl exists.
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
        /// Gets whether is in update state.
        /// </summary>
        /// <value>A value indicating whether ListView is in update state.</value>
        public bool InUpdateMode { get; protected set; }

        #region Overrides

        public override string ToString()
        {
            return base.ToString() + " [" + Name + "]";
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // The large list takes the ImageSize stored before the handle existed. An empty size,
            // which HimageList ignores, leaves a list without a native list until a size is set.
            LargeHImageList = new HimageList(this, new Size(_imageSize, _imageSize), ListViewApi.ImageListType.Large);
            // The small list always starts with an empty size, so no native small list exists and
            // its ImageSize.Width reads 0 until a size is set.
            SmallHImageList = new HimageList(this, Size.Empty, ListViewApi.ImageListType.Small);

        }

        /// <summary>
        /// Raises the <see cref="Control.VisibleChanged" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (DesignMode || Columns.Count <= 0)
            {
                return;
            }

            // A width of -2 makes the last column size itself to fill the remaining width of the
            // list view.
            Columns[Columns.Count - 1].Width = -2;

            // Re-subclasses the header if its handle has changed since the last call.
            UpdateColumnHeaders();
        }

        private void UpdateColumnHeaders()
        {
            // Header window of the list view; when it is zero, the current subclass is kept as it
            // is.
            var headerHandle = ListViewApi.GetHeaderHandle(Handle);
            if (headerHandle != IntPtr.Zero)
            {
                // The old subclass is released first so that only one NativeWindow is attached;
                // the new one assigns itself to the current header handle.
                if (CacheHeaderHandle == IntPtr.Zero || CacheHeaderHandle != headerHandle)
                {
                    ColumnHeaders?.ReleaseHandle();
                    ColumnHeaders = null;

                    CacheHeaderHandle = headerHandle;
                    ColumnHeaders = new ListViewColumnHeaders(this);
                }
            }
        }

        /// <summary>
        /// Paints the header area right of the last column in the header's window DC, with a darker
        /// fill and a BackColor line near its bottom; it only runs for owner-drawn, visible Details
        /// views that show a header.
        /// </summary>
        protected void WmNcDrawLastColumn(IntPtr handle, int lastColumnRight = -1)
        {
            if (handle == IntPtr.Zero || !OwnerDraw || !Visible || View != View.Details || Columns.Count <= 0 ||
                HeaderStyle == ColumnHeaderStyle.None)
            {
                return;
            }

            // -1 means the start is computed as the sum of column widths; for example, columns 120
            // and 80 wide give a fill starting at x 200.
            if (lastColumnRight == -1)
            {
                lastColumnRight = 0;
                foreach (ColumnHeader column in Columns)
                {
                    lastColumnRight += column.Width;
                }
            }

            // When the columns already reach past the control's width, there is nothing to the
            // right of them to fill.
            if (lastColumnRight > Width)
            {
                return;
            }

            var hdc = User32.GetWindowDC(handle);
            if (hdc == IntPtr.Zero)
            {
                // Without a DC nothing is drawn; UpdateColumnHeaders re-reads the header handle so
                // that the next call uses the current one.
                UpdateColumnHeaders();
                return;
            }

            // The fill color is BackColor shifted by an offset of -35 through ColorTheme.
            var borderColor = VisualStyles.ColorTheme.GetOffsetColor(BackColor, -35);

            using (var g = Graphics.FromHdc(hdc))
            {
                // The full control width is used as the rectangle's width whatever its start; the
                // DC clips anything beyond the header.
                var rect = new RectangleF(lastColumnRight, 0, Width, g.VisibleClipBounds.Height);

                using (var brush = new SolidBrush(borderColor))
                {
                    g.FillRectangle(brush, rect);
                }

                using (var topBrush = new Pen(BackColor))
                {
                    var bottom = new PointF[2];

                    rect.Inflate(0, -2);
                    
                    bottom[0] = new PointF(rect.X, rect.Bottom);
                    bottom[1] = new PointF(rect.Right, rect.Bottom);
                    
                    g.DrawLines(topBrush, bottom);
                }
            }

            // The DC from GetWindowDC is released after the Graphics built on it is disposed.
            User32.ReleaseDC(handle, hdc);
        }

        /// <summary>
        /// Draws the frame in the list view's window DC, inset by the border width and colored from
        /// the parent's background.
        /// </summary>
        private void WmNcDrawBorder(IntPtr handle)
        {
            if (handle == IntPtr.Zero || Parent == null)
            {
                return;
            }

            // BorderStyle.None leaves this at zero, so a borderless control draws nothing here.
            var borderSize = 0;

            switch (BorderStyle)
            {
                case BorderStyle.FixedSingle:
                    borderSize = SystemInformation.BorderSize.Width;
                    break;
                case BorderStyle.Fixed3D:
                    borderSize = SystemInformation.Border3DSize.Width;
                    break;
            }

            if (borderSize == 0)
            {
                return;
            }

            var hdc = User32.GetWindowDC(handle);
            if (hdc == IntPtr.Zero)
            {
                return;
            }

            using (var g = Graphics.FromHdc(hdc))
            {
                var borderRect = g.VisibleClipBounds;
                // For example, FixedSingle with a 1 px border on a 200x100 window gives a
                // rectangle at 1,1 sized 198x98.
                borderRect.Inflate(-borderSize, -borderSize);
                var borderRectangle = new Rectangle((int)borderRect.X, (int)borderRect.Y, (int)borderRect.Width, (int)borderRect.Height);

                var borderColor = VisualStyles.ColorTheme.GetBorderColor(Parent.BackColor);
                using (var borderPen = new Pen(borderColor, borderSize))
                {
                    g.DrawRectangle(borderPen, borderRectangle);
                }
            }

            User32.ReleaseDC(handle, hdc);
        }

        /// <summary>
        /// Paints grid lines on top of the base paint, using the first item's bounds as the row
        /// grid.
        /// </summary>
        private void DrawGridLines()
        {
            if (!GridLines || View != View.Details || !Visible || InUpdateMode || 
                IsDisposed || Items.Count <= 0)
            {
                return;
            }

            try
            {
                var item = Items[0];
                if (item == null || item.Bounds.Height <= 0)
                {
                    return;
                }

                using (var g = CreateGraphics())
                {
                    var firstItemBounds = item.Bounds;

                    var borderColor = VisualStyles.ColorTheme.GetGridLineColor(BackColor);
                    using (var borderPen = new Pen(borderColor))
                    {
                        // Scroll bar 0 is the horizontal one, so the vertical lines shift left as
                        // the view scrolls right; each line sits at the running total of column
                        // widths.
                        var offset = -ListViewApi.GetScrollPos(Handle, 0);
                        for (var col = 0; col < Columns.Count; col++)
                        {
                            offset += Columns[col].Width;
                            g.DrawLine(borderPen, new Point(offset, 0), new Point(offset, ClientSize.Height));
                        }

                        // Horizontal lines start at the first item's last pixel row and repeat
                        // every row height.
                        var start = firstItemBounds.Bottom - 1;

                        var height = Height - firstItemBounds.Y;
                        var rowHeight = firstItemBounds.Height;

                        // When scrolling down, drawing starts from the lowest whole row and steps
                        // upward. Example: first item at y 24 and 17 px high, with a control
                        // height of 200, gives start 40 and height 176; 176/17 is 10 in integer
                        // division, so lines run from 210 up to 40 in 17 px steps.
                        var startY = _scrollDown ? start + (height / rowHeight * rowHeight) : start;
                            

                        for (var vpos = startY; _scrollDown ? vpos >= start : vpos < height && rowHeight > 0; vpos += _scrollDown? - rowHeight :rowHeight)
                        {
                            g.DrawLine(borderPen, new Point(0, vpos), new Point(ClientSize.Width, vpos));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while drawing is written to the console, and the frame is left as
                // the base painted it.
                Console.WriteLine("DrawGridLines " + ex.Message);
            }
        }

        #endregion Overrides

        #region Virtual Mode

        /// <summary>
        /// Runs 450 ms after a hover. It re-reads the item under the pointer, raises the base
        /// ItemMouseHover for it without this class's restart logic, and shows or hides the
        /// tooltip.
        /// </summary>
        private void ItemMouseHoverTimer_Tick(object sender, EventArgs e)
        {
            ItemMouseHoverTimer.Stop();

            if (!Visible)
            {
                return;
            }

            if (Disposing || IsDisposed)
            {
                return;
            }

            // While the right button is down, the tooltip is hidden and the hover target
            // forgotten.
            if (MouseButtons == MouseButtons.Right)
            {
                _customTooltip.Hide();
                _hoverItem = null;
                return;
            }

            var point = PointToClient(MousePosition);

            var item = GetItemAt(point.X, point.Y);

            if (item != null)
            {
                base.OnItemMouseHover(new ListViewItemMouseHoverEventArgs(item));
                
                if (ShowItemToolTips && !string.IsNullOrEmpty(item.ToolTipText))
                {
                    // Same item with its tooltip still up: there is nothing to redo.
                    if (item == _hoverItem && _customTooltip.Visible)
                    {
                        return;
                    }

                    if (_customTooltip.Visible)
                    {
                        _customTooltip.Hide();
                    }

                    var form = FindForm();
                    if (form != null)
                    {
                        // The tooltip is shown on the form, so the pointer position is converted
                        // to form coordinates and moved 15 px right and down.
                        point = form.PointToClient(MousePosition);
                        point.Offset(15, 15);
                        _customTooltip.Show(item.ToolTipText, form, point, _customTooltip.AutoPopDelay);
                        _hoverItem = item;
                    }
                    
                }
                else
                {
                    _customTooltip.Hide();

                    // Items without tooltip text keep the timer polling until the pointer reaches
                    // an item that has one; with ShowItemToolTips off, the polling stops here.
                    if (string.IsNullOrEmpty(item.ToolTipText))
                    {
                        ItemMouseHoverTimer.Start();
                    }
                }
            }
            else
            {
                _customTooltip.Hide();
            }
        }

        #endregion Virtual Mode

        #region Methods

        /// <summary>
        /// Debounces selection changes: the first call starts the 400 ms timer, and later calls
        /// while it runs return, so SelectionComplete fires 400 ms after the first call of a burst,
        /// not after the last.
        /// </summary>
        protected void OnSelectionComplete()
        {
            if (_isSelectionProcessed && SelectionTimer.Enabled)
            {
                return;
            }

            _isSelectionProcessed = true;
            SelectionTimer.Start();
        }

        #endregion Methods

        #region Overrides

        protected override void OnLostFocus(EventArgs e)
        {
            if (_customTooltip.Visible)
            {
                _customTooltip.Hide();
                _hoverItem = null;
            }

            base.OnLostFocus(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (_customTooltip.Visible)
            {
                // The tooltip is hidden only when the pointer really is outside the client
                // rectangle; a leave raised while the pointer is still over the control keeps it.
                var point = PointToClient(MousePosition);

                if (!ClientRectangle.Contains(point))
                {
                    _customTooltip.Hide();
                    _hoverItem = null;
                }
            }

            base.OnMouseLeave(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                ItemMouseHoverTimer.Stop();
                _customTooltip.Hide();
                _hoverItem = null;
            }

            base.OnMouseClick(e);
        }
        
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_customTooltip.Visible)
            {
                var item = GetItemAt(e.X, e.Y);

                // In Details view tooltips belong to the first column only, so pointing at any
                // other column counts as no item.
                if (item != null && View == View.Details && e.X > Columns[0].Width)
                {
                    item = null;
                }

                if (item == null)
                {
                    _customTooltip.Hide();
                    _hoverItem = null;
                }
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Native hover entry point: shows the custom tooltip for the hovered item, then makes sure
        /// ItemMouseHoverTimer runs to keep tracking the pointer.
        /// </summary>
        protected override void OnItemMouseHover(ListViewItemMouseHoverEventArgs e)
        {
            if (e.Item == null)
            {
                _customTooltip.Hide();
                return;
            }

            if (ShowItemToolTips && !string.IsNullOrEmpty(e.Item.ToolTipText))
            { 
                if (View == View.Details && PointToClient(MousePosition).X > Columns[0].Width)
                {
                    _customTooltip.Hide();
                    _hoverItem = null;
                    return;
                }

                if (e.Item == _hoverItem && _customTooltip.Visible)
                {
                    return;
                }

                var form = FindForm();
                if (form != null)
                {
                    var point = form.PointToClient(MousePosition);
                    _hoverItem = e.Item;

                    point.Offset(15, 15);

                    _customTooltip.Show(e.Item.ToolTipText, form, point, _customTooltip.AutoPopDelay);
                }

                // Subscribers get ItemMouseHover only on this path: for items with tooltip text
                // while tooltips are on, and not past the first column or while that item's
                // tooltip is already up.
                base.OnItemMouseHover(e);
            }
            else
            {
                _customTooltip.Hide();
            }

            // A timer that is already running is left alone, so repeated hovers don't push its
            // tick back.
            if (ItemMouseHoverTimer.Enabled)
            {
                return;
            }

            ItemMouseHoverTimer.Start();
        }

        #endregion Overrides
        
        #region VisibleItemsCache

        /// <summary>
        /// Snapshot of the last GetVisibleItems result and of each input it depended on; any
        /// mismatch forces a fresh scan.
        /// </summary>
        private struct VisibleItemsCache
        {
            public System.Collections.Generic.List<ListViewItem> VisibleItems;
            public int NumItems;
            public int LargeImageSize;
            public int SmallImageSize;
            public View View;
            public Rectangle ClientRectangle;
        }

        private VisibleItemsCache _visibleItemsCache;

        /// <summary>
        /// Returns a complete array of visible items
        /// </summary>
        /// <returns>An array of ListViewItems that ranges from the first visible item to the last visible item.</returns>
        [Category("Behavior")]
        [Description("Array of visible items in the list")]
        [DefaultValue(null)]
        public System.Collections.Generic.List<ListViewItem> GetVisibleItems()
        {
            // Returns an empty list when the control is hidden, empty or without a handle; the
            // handle check also means both image lists exist before their sizes are read below.
            var visibleItems = new System.Collections.Generic.List<ListViewItem>();
            if (!Visible || Items.Count == 0 || !IsHandleCreated)
            {
                return visibleItems;
            }

            var clientRect = ClientRectangle;

            // use the cached result if possible
            if (_visibleItemsCache.VisibleItems != null && _visibleItemsCache.VisibleItems.Count > 0 &&
                _visibleItemsCache.NumItems == Items.Count &&
                _visibleItemsCache.LargeImageSize == LargeHImageList.ImageSize.Width &&
                _visibleItemsCache.SmallImageSize == SmallHImageList.ImageSize.Width &&
                _visibleItemsCache.View == View && _visibleItemsCache.ClientRectangle == clientRect &&
                _visibleItemsCache.VisibleItems.TrueForAll(item => Items.IndexOf(item) >= 0))
            {
                // Callers get a copy, so changing the returned list can't alter the cache; the
                // TrueForAll check above rejects the cache if any cached item has left Items.
                return new System.Collections.Generic.List<ListViewItem>(_visibleItemsCache.VisibleItems);
            }

            var first = -1;
            // The scan starts at an estimated first visible index rather than at 0.
            var firstVisibleIndex = GetFirstVisibleItemIndex();
            for (var i = firstVisibleIndex; i < Items.Count; i++)
            {
                var item = Items[i];
                if (item == null)
                {
                    continue;
                }

                var bounds = item.Bounds;

                // Items are collected while their bounds touch the client rectangle, and the first
                // miss after a hit ends the scan.
                if (item.Index > -1 && (clientRect.Contains(bounds) || clientRect.IntersectsWith(bounds)))
                {
                    visibleItems.Add(item);
                    if (first == -1)
                    {
                        first = item.Index;
                    }
                }
                else if (first >= 0)
                {
                    break;
                }
            }
            
            // The list itself is cached along with its inputs; an empty result is stored too but
            // never reused, because the check requires a non-empty list.
            _visibleItemsCache = new VisibleItemsCache
            {
                VisibleItems = visibleItems,
                NumItems = Items.Count,
                LargeImageSize = LargeHImageList.ImageSize.Width,
                SmallImageSize = SmallHImageList.ImageSize.Width,
                View = View,
                ClientRectangle = clientRect,
            };

            return new System.Collections.Generic.List<ListViewItem>(visibleItems);
        }

        /// <summary>
        /// Estimates the index of the first on-screen item from item 0's Y and the pitch between
        /// rows.
        /// </summary>
        private int GetFirstVisibleItemIndex()
        {
            if (!Visible || Items.Count == 0)
            {
                return 0;
            }

            var firstVisibleIndex = 0;
            var firstItem = Items[0];

            if (firstItem == null)
            {
                return firstVisibleIndex;
            }

            var firstItemBounds = firstItem.Bounds;

            for (var i = 1; i < Items.Count; i++)
            {
                // according the first visible one, calc the firstVisibleIndex
                var item = Items[i];
                if (item == null || item.Index <= -1)
                {
                    continue;
                }

                var bounds = item.Bounds;
                // Items sharing item 0's Y lie in the same row, so the first item with a different
                // Y gives i equal to the number of items per row.
                if (firstItemBounds.Y == bounds.Y)
                {
                    continue;
                }

                var interval = i;

                double offset = Math.Abs((firstItemBounds.Y - bounds.Y));

                // Example: in Details view scrolled so that item 0 is at y -170 and item 1 at
                // -153, i is 1 and the pitch 17; 170/17*1 is 10, and subtracting one row gives 9,
                // one row before the first visible item at 10.
                firstVisibleIndex = (int)Math.Abs((firstItemBounds.Y / offset * interval));
                // An estimate under one row is returned unchanged; otherwise one row is
                // subtracted, so item 0 at y 24 with a 17 px pitch gives 1 and then 0.
                if (firstVisibleIndex < interval)
                {
                    break;
                }

                firstVisibleIndex = firstVisibleIndex - interval;

                break;
            }

            return firstVisibleIndex;
        }

        #endregion

        #region Native Methods

        /// <summary>
        /// Processes Windows messages.
        /// </summary>
        /// <param name="message"></param>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message message)
        {
            // In the designer every message goes straight to the base.
            if (DesignMode)
            {
                base.WndProc(ref message);
                return;
            }

            // While item tooltips are on, the native info tip request is swallowed so that only
            // the custom tooltip appears.
            if (message.Msg == OCM_NOTIFY && ShowItemToolTips)
            {
                var nmhdr = (ListViewApi.NMHDR)Marshal.PtrToStructure(message.LParam, typeof(ListViewApi.NMHDR));
                if (nmhdr.code == ListViewApi.LVN_GETINFOTIP)
                {
                    return;
                }
            }

            bool baseWnd = true;

            // Scroll direction is only tracked while this class is drawing grid lines.
            if (GridLines && !InUpdateMode && View == View.Details && Items.Count > 0)
            {
                switch (message.Msg)
                {
                    case (int)WinMessages.WM_MOUSEWHEEL:
                        {
                            // The high word of WParam is the signed wheel delta; a negative value
                            // means the wheel turned toward the user, scrolling down.
                            _scrollDown = (short)((message.WParam.ToInt64() >> 16) & 0xFFFF) < 0;

                            break;
                        }
                    case (int)WinMessages.WM_VSCROLL:
                        {
                            // The high word holds the thumb position; a larger one than last time
                            // counts as scrolling down.
                            var thumbPosition = message.WParam.ToInt32() >> 16;
                            
                            _scrollDown = thumbPosition > _lastScroll;
                            _lastScroll = thumbPosition;

                            break;
                        }
                }
            }

            switch (message.Msg)
            {
                // Disabling suspends drawing; enabling sends WM_SETREDRAW with a nonzero flag to
                // resume it. The base still handles WM_ENABLE afterward.
                case WM_ENABLE:
                    {
                        if (message.WParam == IntPtr.Zero)
                        {
                            this.SuspendDrawing();
                        }
                        else
                        {
                            User32.SendMessage(Handle, (uint)WinMessages.WM_SETREDRAW, -1, 0); 
                        }
                    }
                    break;

                // The header filler and border replace the default non-client paint; Result 1 with
                // baseWnd false keeps the base from drawing the frame.
                case (int)WinMessages.WM_NCPAINT:
                    WmNcDrawLastColumn(CacheHeaderHandle);
                    WmNcDrawBorder(message.HWnd);

                    message.Result = (IntPtr)1;
                    baseWnd = false;
                    break;

                case (int)WinMessages.WM_ERASEBKGND:
                    {
                        WmNcDrawBorder(message.HWnd);
                        break;
                    }
                case WM_SYSCOMMAND:
                    WmNcDrawBorder(message.HWnd);
                    break;
                // The window rectangle, in screen coordinates, is compared with cachedBounds so
                // that ScrollControl is only moved when the rectangle actually changed; its
                // location is converted to client coordinates before being passed on.
                case (int)WinMessages.WM_SIZE:
                case (int)WinMessages.WM_WINDOWPOSCHANGED:
                case (int)WinMessages.WM_WINDOWPOSCHANGING:

                    if (_scrollControl != null)
                    {
                        _scrollControl.UpdateScrollVisibility(message.HWnd);

                        if (User32.GetWindowRect(message.HWnd, out var rt))
                        {
                            Rectangle newBounds = rt.ToRectangle();

                            if (cachedBounds != newBounds)
                            {
                                cachedBounds = newBounds;
                                newBounds.Location = PointToClient(newBounds.Location);

                                _scrollControl.UpdateBounds(newBounds);

                                WmNcDrawBorder(message.HWnd);
                            }
                        }
                    }
                    
                    break;
                // A non-client size recalculation refreshes the header filler and scroll bar
                // visibility, and the base still computes the sizes.
                case WM_NCCALCSIZE:

                    if (_scrollControl != null)
                    {
                        WmNcDrawLastColumn(CacheHeaderHandle);
                        _scrollControl.UpdateScrollVisibility(message.HWnd);
                    }
                    break;
            }

            if (baseWnd)
            {
                base.WndProc(ref message);

                // Grid lines are drawn over the base paint, so this must follow base.WndProc.
                if (message.Msg == (int)WinMessages.WM_PAINT)
                {
                    DrawGridLines();
                }
            }

            // ScrollControl sees each message after base processing, including the ones the base
            // was skipped for.
            if (_scrollControl != null && Scrollable)
            {
                _scrollControl.ParentWndProc(message);
            }

            // A horizontal scroll moves the column positions, so a full Refresh redraws the grid
            // lines and header filler at the new offset.
            if (message.Msg == WM_HSCROLL && View == View.Details && !InUpdateMode)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Subclasses the header window so that header repaints also repaint the owner's non-client
        /// area, where the header filler is drawn.
        /// </summary>
        private sealed class ListViewColumnHeaders : NativeWindow
        {
            private readonly ListView owner;

            public ListViewColumnHeaders(ListView parentListView)
            {
                owner = parentListView;
                var headerHandle = ListViewApi.GetHeaderHandle(parentListView.Handle);
                AssignHandle(headerHandle);
            }

            protected override void WndProc(ref Message message)
            {
                // Header background erases are not passed to the default handler; the owner
                // repaints its non-client area instead.
                if (message.Msg == (int)WinMessages.WM_ERASEBKGND) 
                {
                    User32.SendMessage(owner.Handle, (uint)WinMessages.WM_NCPAINT, 0,0);
                }
                else
                {
                    base.WndProc(ref message);
                }

                switch (message.Msg)
                {
                    case (int)WinMessages.WM_PAINT:
                        User32.SendMessage(owner.Handle, (uint)WinMessages.WM_NCPAINT, 0, 0);
                        break;
                    // The header's client area, narrowed to the total column width, is invalidated
                    // on the owner with its children; columns 120 and 80 wide under a 24 px header
                    // invalidate 200x24.
                    case WM_SETCURSOR:
                        if (User32.GetClientRect(Handle, out var rect))
                        {
                            var width = 0;
                            foreach (ColumnHeader column in owner.Columns)
                            {
                                width += column.Width;
                            }
                            var rt = rect.ToRectangle();
                            rt.Size = new Size(width, rt.Height);
                            
                            owner.Invalidate(rt, true);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Owns one comctl32 image list attached to the owner as its large or small list; setting
        /// ImageSize replaces the native list.
        /// </summary>
        protected sealed class HimageList : IDisposable
        {
            #region Fields

            private readonly ListView owner;

            private const uint ILC_COLOR4 = 0x00000004;
            private Size _imageSize;

            #endregion Fields

            #region Constructors

            public HimageList(ListView owner, Size size, ListViewApi.ImageListType type)
            {
                this.owner = owner;
                Type = type;
                ImageSize = size;
            }

            #endregion Constructors

            #region Properties

            public IntPtr Handle { get; private set; }

            public ListViewApi.ImageListType Type { get; }

            public Size ImageSize
            {
                get => _imageSize;

                set
                {
                    // Setting the same size, an empty size, or setting it while the owner is
                    // disposed or has no handle changes nothing, so ImageSize stays as it was.
                    if (_imageSize == value || owner.IsDisposed || !owner.IsHandleCreated || value.IsEmpty)
                    {
                        return;
                    }

                    var oldHandle = Handle;
                    // The new list uses 4-bit color, starts with room for 1 image and grows by 2.
                    Handle = ImageList_Create(value.Width, value.Height,
                        ILC_COLOR4, 1, 2);
                    // If creation fails, the stored size is not updated and the old list is not
                    // destroyed.
                    if (Handle == IntPtr.Zero)
                    {
                        return;
                    }

                    // The new list is attached between BeginUpdate and EndUpdate, and the old one
                    // is destroyed only after it has been replaced in the list view.
                    owner.BeginUpdate();
                    ListViewApi.SetImageList(owner.Handle, Type, Handle);
                    if (Type == ListViewApi.ImageListType.Large && owner.AutoArrange)
                    {
                        // Icon spacing adds 12 px across and 24 px down, so 32x32 images give
                        // 44x56 cells.
                        ListViewApi.SetIconSpacing(owner.Handle, value.Width + 12, value.Height + 24);
                    }
                    _imageSize = value;
                    owner.EndUpdate();

                    if (oldHandle != IntPtr.Zero)
                    {
                        ImageList_Destroy(oldHandle);
                    }
                }
            }

            #endregion Properties

            #region Methods

            [DllImport("comctl32.dll", SetLastError = true)]
            private static extern IntPtr ImageList_Create(int cx, int cy, uint flags, int cInitial, int cGrow);

            [DllImport("comctl32.dll", SetLastError = true)]
            private static extern IntPtr ImageList_Destroy(IntPtr HIMAGELIST);

            /// <summary>
            /// Destroys the current native list; the owner's Dispose calls this for both lists.
            /// </summary>
            public void Dispose()
            {
                if (Handle != IntPtr.Zero)
                {
                    ImageList_Destroy(Handle);
                }
            }

            #endregion Methods

        }

        #endregion Native Methods

        /// <summary>
        /// Passes the control's size at origin 0,0 to ScrollControl, whereas WndProc passes the
        /// window rectangle converted to client coordinates.
        /// </summary>
        protected void UpdateScrollBounds()
        {
            if (_scrollControl != null)
            {
                var bound = Bounds;
                bound.Location = new Point(0, 0);
                _scrollControl.UpdateBounds(bound);
            }
        }

        /// <summary>
        /// Last window rectangle in screen coordinates seen by WndProc, used to skip repeated
        /// bounds updates.
        /// </summary>
        private Rectangle cachedBounds;

        #region Dispose

        /// <summary>
        /// Releases the header subclass before the base tears down the control, detaches and stops
        /// both timers, then frees the native image lists and the tooltip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (ColumnHeaders != null)
            {
                ColumnHeaders.ReleaseHandle();
                ColumnHeaders = null;
            }

            SelectionTimer.Tick -= new EventHandler(SelectionTimer_Tick);
            ItemMouseHoverTimer.Tick -= new EventHandler(ItemMouseHoverTimer_Tick);
            SelectionTimer.Stop();
            ItemMouseHoverTimer.Stop();

            LargeHImageList?.Dispose();
            SmallHImageList?.Dispose();

            _customTooltip?.Dispose();

            base.Dispose(disposing);
        }
        #endregion Dispose
    }
}
