/*
 * Draws a custom caption bar over the window's non-client area: title, icon, a header menu and its
 * own close, maximize and minimize buttons, plus a thin border. WndProc intercepts non-client
 * mouse, activation and paint messages, swallows presses on the drawn buttons, acts on the
 * matching release, and calls DrawHeader before or after the base handler for most messages. The
 * bounds properties derive every header rectangle from the window width and the frame width, and
 * GetMouseLocationOnHeader maps the cursor into those same coordinates. IsMouseDown, IsDragHeader
 * and _isWindowActive carry state between messages.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using JetBrains.Annotations;
using Prinotix.Sweep.Resources;
using Prinotix.Sweep.VisualStyles;
using Prinotix.Sweep.WinApi;
using ManagedServices;

namespace Prinotix.Sweep
{
    /// <summary>
    /// Base form whose caption area is painted by DrawHeader and whose caption buttons are
    /// hit-tested by WndProc instead of by the system.
    /// </summary>
    public class MetroForm : WrapperForm
    {
        /// <summary>
        /// Set when a press lands on a drawn caption button, so that a later release or move counts
        /// as a click only if the press was seen first.
        /// </summary>
        private bool IsMouseDown;
        /// <summary>
        /// Font used by DrawHeader to draw the caption button labels; the BUTTON_* strings are
        /// drawn with it.
        /// </summary>
        private readonly Font controlButtonsFont = new Font("Webdings", 10.25F);
        /// <summary>Indicates if the form is loading It shall be set to false when the form is loaded</summary>
        protected bool BeforeLoad { get; private set; }
        /// <summary>
        /// True while a non-client press outside the drawn buttons may be dragging the window;
        /// DrawHeader then skips its second border pass.
        /// </summary>
        protected bool IsDragHeader;
        /// <summary>
        /// Updated from WM_ACTIVATE's WParam; picks brighter or dimmer colours for the border and
        /// title text.
        /// </summary>
        private bool _isWindowActive;
        private bool _useDarkTheme;
        private const string BUTTON_MAXIMIZE = "2";
        private const string BUTTON_MINIMIZE = "0";
        private const string BUTTON_RESTORE = "1";
        private const string BUTTON_CLOSE = "r";
        /// <summary>
        /// Pixel gap between adjacent caption buttons, used by MaximizeBoxBounds and
        /// MinimizeBoxBounds.
        /// </summary>
        private const int OFFSET_BUTTONS = 1;
        private IContainer components;
        protected Panel HeaderPanel;

        /// <summary>
        /// Separate from Form.ControlBox, which the constructor turns off; this flag only decides
        /// whether DrawHeader paints the buttons and WndProc hit-tests them.
        /// </summary>
        [DefaultValue(true)]
        public bool ControlBox { get; set; } = true;
        [DefaultValue(true)]
        public bool ShowIcon { get; set; } = true;
        [DefaultValue(true)]
        public bool ShowText { get; set; } = true;

        /// <summary>
        /// HeaderMenu must exist before InitializeComponent, and BeforeLoad is set before
        /// MetroFormLoad so that CreateParams adds the composited style until OnShown clears it.
        /// </summary>
        protected MetroForm()
        {
            HeaderMenu = new HeaderMenu(this);

            InitializeComponent();

            HeaderFont = Font;
            BeforeLoad = true;
            base.ControlBox = false;
            // MetroFormLoad replaces the HeaderFont just assigned with a font 1.1 times as large.
            MetroFormLoad();
        }

        /// <summary>
        /// Sets paint styles, then, outside design mode, sets the icon, resizes the window and
        /// wires the header panel and deactivation handlers.
        /// </summary>
        private void MetroFormLoad()
        {
            HeaderFont = new Font(Font.FontFamily, Font.SizeInPoints * 1.1F);

            SizeGripStyle = SizeGripStyle.Hide;

            // UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer makes the client area
            // paint in one buffered pass.
            SetStyle(
              ControlStyles.UserPaint |
              ControlStyles.AllPaintingInWmPaint |
              ControlStyles.OptimizedDoubleBuffer, true);

            //Stops the Draw Events because the code gets run in design mode
            if (DesignMode)
            {
                return;
            }

            Icon = Resources.Properties.Resources.logo_20x20_white;

            Images.UseDarkIcons = !ColorTheme.UseDarkTheme;

            var clientSize = ClientSize;
            // The former client size becomes the whole outer size, so the client area shrinks by
            // the frame thickness.
            Size = clientSize;

            HeaderPanel.BackColorChanged += HeaderPanel_BackColorChanged;
            // A left press on the header panel starts a window drag or toggles maximize through
            // CaptionMessage.
            HeaderPanel.MouseDown += CaptionMessage;

            Deactivate += MetroForm_Deactivate;
        }


        /// <summary>
        /// Keeps every control inside the header panel the same colour as the panel.
        /// </summary>
        private void HeaderPanel_BackColorChanged(object sender, EventArgs e)
        {
            SetBackColor(HeaderPanel, HeaderPanel.BackColor);
        }

        /// <summary>
        /// Recurses depth-first, so nested children at any depth get the colour, not just direct
        /// children.
        /// </summary>
        private static void SetBackColor(Control control, Color backColor)
        {
            foreach (Control childControl in control.Controls)
            {
                childControl.BackColor = backColor;
                SetBackColor(childControl, backColor);
            }
        }

        /// <summary>
        /// Setting the theme redraws the caption at once; reading Handle creates the window handle
        /// if it does not exist yet.
        /// </summary>
        public virtual bool UseDarkTheme
        {
            get { return _useDarkTheme; }
            set
            {
                _useDarkTheme = value;
                DrawHeader(Handle, WinApi.User32.WM_ACTIVATE);
            }
        }

        [CanBeNull]
        public HeaderMenu HeaderMenu { get; set; }
        public Font HeaderFont { get; set; }

        /// <summary>
        /// Hiding the panel leaves the header drawn in the non-client area, since DrawHeader paints
        /// that part itself.
        /// </summary>
        public void HideHeaderPanel()
        {
            HeaderPanel.Hide();
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            // Toggles between maximized and normal for the caption's maximize button; a normal
            // window without MaximizeBox and a minimized window are left unchanged.
            void SetWindowState()
            {
                switch (WindowState)
                {
                    case FormWindowState.Normal:
                        if (!MaximizeBox)
                        {
                            return;
                        }
                        WindowState = FormWindowState.Maximized;
                        Invalidate(true);
                        return;
                    case FormWindowState.Maximized:
                        WindowState = FormWindowState.Normal;
                        Invalidate(true);
                        return;
                    case FormWindowState.Minimized:
                        return;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // First pass: decides whether a non-client press belongs to a drawn button. Swallowing
            // it with Result 1 keeps the default handler from acting, so the action happens on
            // release in the second switch.
            switch (m.Msg)
            {
                case WinApi.User32.WM_NCACTIVATE:
                    // Returning without calling base stops the default non-client activation
                    // painting; DrawHeader draws the caption instead.
                    m.Result = (IntPtr)1;
                    return;
                case WinApi.User32.WM_NCLBUTTONDOWN:
                    if (!Disposing)
                    {
                        // Cleared first, so a press on any button never counts as a drag.
                        IsDragHeader = false;
                        if ((int)m.WParam == WinApi.User32.HTCLOSE)
                        {
                            IsMouseDown = true;
                            m.Result = (IntPtr)1;
                            return;
                        }
                        if ((int)m.WParam == WinApi.User32.HTMINBUTTON)
                        {
                            IsMouseDown = true;
                            m.Result = (IntPtr)1;
                            return;
                        }
                        if ((int)m.WParam == WinApi.User32.HTMAXBUTTON)
                        {
                            IsMouseDown = true;
                            m.Result = (IntPtr)1;
                            return;
                        }
                        // The drawn buttons are also tested by geometry, because the system's
                        // hit-test codes need not match where DrawHeader paints them.
                        var mouseLocationOnHeader = GetMouseLocationOnHeader();
                        Rectangle closeBoxBounds = CloseBoxBounds;
                        if (ControlBox && closeBoxBounds.Contains(mouseLocationOnHeader))
                        {
                            IsMouseDown = true;
                            m.Result = (IntPtr)1;
                            return;
                        }
                        if (ControlBox && MaximizeBox)
                        {
                            closeBoxBounds = MaximizeBoxBounds;
                            if (closeBoxBounds.Contains(mouseLocationOnHeader))
                            {
                                IsMouseDown = true;
                                m.Result = (IntPtr)1;
                                return;
                            }
                        }
                        if (ControlBox && MinimizeBox)
                        {
                            closeBoxBounds = MinimizeBoxBounds;
                            if (closeBoxBounds.Contains(mouseLocationOnHeader))
                            {
                                IsMouseDown = true;
                                m.Result = (IntPtr)1;
                                return;
                            }
                        }
                        // The press is not on a button, so it is treated as the start of a drag
                        // and passed on to the second switch and the base handler.
                        IsDragHeader = true;
                        break;
                    }
                    break;
            }

            // Second pass: redraws the caption and handles header menu and click logic before the
            // base handler runs.
            switch (m.Msg)
            {
                case WinApi.User32.WM_SYSCOMMAND:
                    DrawHeader(m.HWnd, m.Msg);
                    Rectangle menuBounds = MenuBounds;
                    // A system command issued while the cursor is over the header menu is
                    // swallowed, so the menu keeps the press.
                    if (menuBounds.Contains(GetMouseLocationOnHeader()))
                    {
                        m.Result = (IntPtr)0;
                        return;
                    }
                    // With a nonzero LParam and a minimized window, the command goes straight to
                    // the base handler without the sizing handling below.
                    if (m.LParam != IntPtr.Zero && WindowState == FormWindowState.Minimized)
                    {
                        break;
                    }
                    //Sizing command of the system menu
                    IntPtr wParam = m.WParam;
                    // Masking with 65520 clears the low four bits of WParam before comparing the
                    // command.
                    if ((wParam.ToInt32() & 65520) == 61440)
                    {
                        //Temporarily disable dragging of full windows
                        User32.GetSystemParametersInfo(User32.SPI_GETDRAGFULLWINDOWS, 0, out int dragFullWindows, 0);
                        if (dragFullWindows != 0)
                        {
                            User32.SetSystemParametersInfo(User32.SPI_SETDRAGFULLWINDOWS, 0, 0, 0);
                        }

                        DrawHeader(m.HWnd, 0);
                        // The base handler runs here with the full-window drag setting off; the
                        // setting is restored right after it returns, and the method returns so
                        // base.WndProc is not called twice.
                        base.WndProc(ref m);

                        //Restore dragging of full windows
                        if (dragFullWindows != 0)
                        {
                            User32.SetSystemParametersInfo(User32.SPI_SETDRAGFULLWINDOWS, 1, 0, 0);
                        }

                        return;
                    }
                    break;
                case WinApi.User32.WM_MOVE:
                case WinApi.User32.WM_SIZE:
                case WinApi.User32.WM_ACTIVATEAPP:
                case WinApi.User32.WM_SETCURSOR:
                case WinApi.User32.WM_MOUSEACTIVATE:
                case WinApi.User32.WM_NCCALCSIZE:
                case WinApi.User32.WM_NCHITTEST:
                case WinApi.User32.WM_NCPAINT:
                case WinApi.User32.WM_PARENTNOTIFY:
                case WinApi.User32.WM_CAPTURECHANGED:
                    DrawHeader(m.HWnd, m.Msg);
                    break;

                case WinApi.User32.WM_ERASEBKGND:
                    DrawHeader(m.HWnd, m.Msg);
                    m.Result = (IntPtr)1;
                    return;
                case WinApi.User32.WM_ACTIVATE:
                case WinApi.User32.WM_NCACTIVATE:
                    // A nonzero WParam means the window is becoming active; DrawHeader reads this
                    // flag for border and text colours.
                    _isWindowActive = m.WParam != IntPtr.Zero;
                    DrawHeader(m.HWnd, m.Msg);
                    break;

                case WinApi.User32.WM_NCLBUTTONDBLCLK:
                    DrawHeader(m.HWnd, m.Msg);
                    break;

                case WinApi.User32.WM_NCLBUTTONDOWN:
                case WinApi.User32.WM_LBUTTONDOWN:
                    DrawHeader(m.HWnd, m.Msg);
                    // A press on the header menu opens the drop-down of the item under the cursor
                    // and is not passed on.
                    if (HeaderMenu != null && HeaderMenu.Enabled)
                    {
                        menuBounds = MenuBounds;
                        if (menuBounds.Contains(GetMouseLocationOnHeader()))
                        {
                            m.Result = (IntPtr)0;
                            ShowDropDown(false);
                            return;
                        }
                    }
                    break;

                case WinApi.User32.WM_CONTEXTMENU:
                case WinApi.User32.WM_INITMENU:
                case WinApi.User32.WM_INITMENUPOPUP:
                    // Context and system menu messages over the header menu are swallowed;
                    // elsewhere the Close item of the system menu is re-enabled before the base
                    // handler builds the menu.
                    if (HeaderMenu != null && HeaderMenu.Enabled)
                    {
                        menuBounds = MenuBounds;
                        if (menuBounds.Contains(GetMouseLocationOnHeader()))
                        {
                            m.Result = (IntPtr)0;
                            return;
                        }
                    }
                    var systemMenu = User32.GetSystemMenu(m.HWnd, false);
                    if (systemMenu != IntPtr.Zero)
                    {
                        User32.EnableMenuItem(systemMenu, User32.SC_CLOSE, User32.MF_ENABLED);
                    }
                    break;

                case WinApi.User32.WM_NCMOUSEMOVE:
                case WinApi.User32.WM_NCLBUTTONUP:
                case WinApi.User32.WM_LBUTTONUP:
                    // Any move or release ends a header drag.
                    IsDragHeader = false;
                    if (HeaderMenu != null && HeaderMenu.Enabled)
                    {
                        menuBounds = MenuBounds;
                        if (menuBounds.Contains(GetMouseLocationOnHeader()))
                        {
                            // Hovering over the menu redraws it for the highlight; an open
                            // drop-down is re-targeted to the item now under the cursor.
                            if (m.Msg == WinApi.User32.WM_NCMOUSEMOVE)
                            {
                                DrawHeader(m.HWnd, m.Msg);
                                m.Result = (IntPtr)0;
                                if (HeaderMenu.Items.FirstOrDefault(itm => itm?.DropDown != null && itm.DropDown.Visible) != null)
                                {
                                    ShowDropDown(false);
                                }
                                return;
                            }
                            else
                            {
                                // A release over the menu runs ShowDropDown with click set, which
                                // calls OnClick on the item under the cursor.
                                ShowDropDown(true);
                            }
                        }
                    }

                    bool checkForClick = true;

                    // A move or client release only counts as a click when no mouse button is down
                    // now and a press was recorded; IsMouseDown then stays true while any button
                    // is held. A non-client release always counts as a click and clears
                    // IsMouseDown.
                    if (m.Msg == WinApi.User32.WM_NCMOUSEMOVE || m.Msg == WinApi.User32.WM_LBUTTONUP)
                    {
                        checkForClick = MouseButtons == MouseButtons.None && IsMouseDown;
                        IsMouseDown = MouseButtons != MouseButtons.None;
                    }
                    else
                    {
                        IsMouseDown = false;
                    }

                    if (checkForClick)
                    {
                        // The system hit-test code in WParam is checked first, then the drawn
                        // button rectangles, close before maximize before minimize.
                        if ((int)m.WParam == WinApi.User32.HTCLOSE)
                        {
                            Close();
                        }
                        else if ((int)m.WParam == WinApi.User32.HTMINBUTTON)
                        {
                            WindowState = FormWindowState.Minimized;
                        }
                        else if ((int)m.WParam == WinApi.User32.HTMAXBUTTON)
                        {
                            SetWindowState();
                        }
                        else if (ControlBox)
                        {
                            var mouseLocationOnHeader = GetMouseLocationOnHeader();
                            Rectangle closeBoxBounds = CloseBoxBounds;
                            if (closeBoxBounds.Contains(mouseLocationOnHeader))
                            {
                                Close();
                            }
                            else
                            {
                                if (MaximizeBox)
                                {
                                    closeBoxBounds = MaximizeBoxBounds;
                                    if (closeBoxBounds.Contains(mouseLocationOnHeader))
                                    {
                                        SetWindowState();
                                        // Leaves the switch so the maximize click is not also
                                        // tested against the minimize button; the base handler
                                        // still runs.
                                        break;
                                    }
                                }

                                if (MinimizeBox)
                                {
                                    closeBoxBounds = MinimizeBoxBounds;
                                    if (closeBoxBounds.Contains(mouseLocationOnHeader))
                                    {
                                        WindowState = FormWindowState.Minimized;
                                    }
                                }
                            }
                        }
                    }
                    break;
            }

            base.WndProc(ref m);

            // End of capture or of a move or resize loop ends any drag and redraws with message 0,
            // which lets DrawHeader draw the border on the window itself.
            if (m.Msg == WinApi.User32.WM_CAPTURECHANGED || m.Msg == WinApi.User32.WM_EXITSIZEMOVE)
            {
                IsDragHeader = false;
                DrawHeader(m.HWnd, 0);
            }

            // Third pass: redraws the caption after the base handler, which may have painted over
            // it.
            switch (m.Msg)
            {
                case WinApi.User32.WM_PAINT:
                case WinApi.User32.WM_ACTIVATEAPP:
                case WinApi.User32.WM_NCCALCSIZE:
                case WinApi.User32.WM_NCHITTEST:
                case WinApi.User32.WM_NCPAINT:
                case WinApi.User32.WM_NCMOUSEMOVE:
                case WinApi.User32.WM_SYSCOMMAND:
                case WinApi.User32.WM_PARENTNOTIFY:
                case WinApi.User32.WM_NCMOUSEHOVER:
                case WinApi.User32.WM_NCMOUSELEAVE:
                    DrawHeader(m.HWnd, m.Msg);
                    break;

                case WinApi.User32.WM_WINDOWPOSCHANGED:
                    // GetWindowPlacement needs the length field set to the struct size before the
                    // call.
                    var windowPlacement = new User32.WINDOWPLACEMENT
                    {
                        length = Marshal.SizeOf(typeof(User32.WINDOWPLACEMENT))
                    };
                    User32.GetWindowPlacement(Handle, ref windowPlacement);
                    // For shown or restored placements the header is redrawn with message 0 so the
                    // border pass runs; any other show state, such as minimized or maximized,
                    // passes the message, which skips it.
                    switch (windowPlacement.showCmd)
                    {
                        case User32.SW_SHOWNORMAL:
                        case User32.SW_SHOWNOACTIVATE:
                        case User32.SW_SHOW:
                        case User32.SW_SHOWNA:
                        case User32.SW_RESTORE:
                            DrawHeader(m.HWnd, 0);
                            break;

                        default:
                            DrawHeader(m.HWnd, m.Msg);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Lays the menu items out left to right like MenuBounds and opens, clicks or hides
        /// drop-downs depending on which item the cursor is over. With click set, OnClick is called
        /// on the item under the cursor.
        /// </summary>
        private void ShowDropDown(bool click)
        {
            if (HeaderMenu == null || !HeaderMenu.Enabled || HeaderMenu.Items.Count == 0)
            {
                return;
            }

            Point mouseLocationOnHeader = GetMouseLocationOnHeader();
            Rectangle menu = MenuBounds;
            // Each item starts 4 pixels after the previous one: with widths 30 and 40 the first
            // spans X 4 to 34 and the second X 38 to 78.
            int lastSize = 0;
            bool hideAll = false;
            foreach (HeaderMenuItem item in HeaderMenu.Items)
            {
                if (item == null)
                {
                    continue;
                }

                Size textSize = TextRenderer.MeasureText(item.Text, Font);
                menu.Width = textSize.Width;
                menu.X += lastSize + 4;

                if (click && menu.Contains(mouseLocationOnHeader))
                {
                    item.OnClick();
                }

                if (item.DropDown == null)
                {
                    // Only the last item without a drop-down decides hideAll, which is true when
                    // the cursor is over that item.
                    hideAll = menu.Contains(mouseLocationOnHeader);
                    lastSize = textSize.Width;
                    continue;
                }

                if (menu.Contains(mouseLocationOnHeader))
                {
                    // The drop-down under the cursor is already open, so nothing else changes.
                    if (item.DropDown.Visible)
                    {
                        return;
                    }

                    // Shifts the drop-down's anchor left by the frame width less 4 before showing
                    // it at that point relative to the form.
                    menu.X -= BorderWidth - 4;
                    item.DropDown.Show(this, menu.Location);

                    return;
                }

                lastSize = textSize.Width;
            }

            // Open drop-downs are hidden only when the cursor rests on an item that has none.
            if (!hideAll)
            {
                return;
            }
            foreach (HeaderMenuItem item in HeaderMenu.Items)
            {
                if (item?.DropDown != null && item.DropDown.Visible)
                {
                    item.DropDown.Hide();
                }
            }
        }

        /// <summary>
        /// Closes every open header drop-down when the form loses activation.
        /// </summary>
        private void MetroForm_Deactivate(object sender, EventArgs e)
        {
            foreach (HeaderMenuItem item in HeaderMenu.Items)
            {
                if (item?.DropDown != null && item.DropDown.Visible)
                {
                    item.DropDown.Hide();
                }
            }
        }
        /// <summary>
        /// PointToClient gives coordinates relative to the client area; adding the header height
        /// maps them to the window-relative frame used by HeaderBounds. A cursor 5 pixels above the
        /// client area with a 28-pixel header gives Y 23, inside the header.
        /// </summary>
        private Point GetMouseLocationOnHeader()
        {
            Point point = PointToClient(MousePosition);
            point.Y += HeaderBounds.Height;
            return point;
        }
        /// <summary>
        /// Spans from the header origin across every item's text width plus 4, plus the border
        /// width; it is empty when there are no items. Text is measured with Font, not HeaderFont,
        /// as in ShowDropDown and DrawHeader.
        /// </summary>
        private Rectangle MenuBounds
        {
            get
            {
                if (HeaderMenu == null || HeaderMenu.Items.Count == 0)
                {
                    return Rectangle.Empty;
                }

                var rect = HeaderBounds;
                rect.Width = 0;
                foreach (HeaderMenuItem item in HeaderMenu.Items)
                {
                    var textSize = TextRenderer.MeasureText(item.Text, Font);
                    int itemWidth = textSize.Width;

                    rect.Width += itemWidth + 4;
                }
                rect.Width += BorderWidth;
                return rect;

            }
        }
        /// <summary>
        /// Covers the full window width from the top-left corner; its height is the tool-window
        /// caption height plus one frame width.
        /// </summary>
        private Rectangle HeaderBounds
        {
            get
            {
                int height = SystemInformation.ToolWindowCaptionHeight + BorderWidth;
                return new Rectangle(0, 0, Width, height);
            }
        }

        /// <summary>
        /// A square as tall as the tool-window caption height: a 28-pixel header with an 8-pixel
        /// border gives 20 by 20.
        /// </summary>
        private Size HeaderButtonSize
        {
            get
            {
                int side = HeaderBounds.Height - BorderWidth;
                return new Size(side, side);
            }
        }

        /// <summary>
        /// Half the difference between outer and client widths, so a 596-wide window with a
        /// 580-wide client gives 8.
        /// </summary>
        private int BorderWidth => (Width - ClientSize.Width) / 2;

        /// <summary>
        /// Right-aligned inside the frame: with width 596, button 20 and border 8, X is 568 and Y
        /// is 8.
        /// </summary>
        private Rectangle CloseBoxBounds => new Rectangle(HeaderBounds.Width - (HeaderButtonSize.Width + BorderWidth), BorderWidth, HeaderButtonSize.Width, HeaderButtonSize.Height);
        private Rectangle MaximizeBoxBounds
        {
            get
            {
                Rectangle closeBoxBounds = CloseBoxBounds;
                // One button width plus the gap to the left of the close box: 568 - 21 = 547 in
                // the example above.
                closeBoxBounds.X = closeBoxBounds.X - (HeaderButtonSize.Width + OFFSET_BUTTONS);
                return closeBoxBounds;
            }
        }

        private Rectangle MinimizeBoxBounds
        {
            get
            {
                Rectangle closeBoxBounds = CloseBoxBounds;
                // Moves left one button plus gap, or two of them when a maximize box sits between:
                // 568 - 42 = 526 with it, 547 without.
                int headerButtonSize = HeaderButtonSize.Width + OFFSET_BUTTONS;
                if (MaximizeBox)
                {
                    headerButtonSize += headerButtonSize;
                }
                closeBoxBounds.X -= headerButtonSize;
                return closeBoxBounds;
            }
        }

        /// <summary>
        /// Releasing the panel's mouse capture first lets the system take over the press. A double
        /// click toggles maximized and normal; a single click on a non-maximized window sends a
        /// caption press so the system drags the window.
        /// </summary>
        public virtual void CaptionMessage(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            User32.ReleaseCapture();
            if (e.Clicks == 2)
            {
                if (WindowState != FormWindowState.Maximized)
                {
                    WindowState = FormWindowState.Maximized;
                    return;
                }
                WindowState = FormWindowState.Normal;
                return;
            }
            if (e.Clicks == 1 && WindowState != FormWindowState.Maximized)
            {
                User32.SendMessage(Handle, User32.WM_NCLBUTTONDOWN, User32.HTCAPTION, 0);
            }
        }

        /// <summary>
        /// Assigns Normal again when the form becomes visible in the normal state.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible && WindowState == FormWindowState.Normal)
            {
                WindowState = FormWindowState.Normal;
            }
        }

        /// <summary>
        /// Repaints the whole form once a resize or move ends, before Form raises ResizeEnd.
        /// </summary>
        protected override void OnResizeEnd(EventArgs e)
        {
            Refresh();
            base.OnResizeEnd(e);
        }

        protected static IntPtr GetMaxHWND()
        {
            return AppSDK.GetMaxHWND();
        }

        /// <summary>
        /// On each activation, sets the window's owner to the handle from GetMaxHWND if it differs
        /// from the current one.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            IntPtr maxHWND = GetMaxHWND();
            // GWL_HWNDPARENT holds the owner window for a top-level window.
            if (maxHWND != (IntPtr)User32.GetWindowLong(Handle, User32.GWL_HWNDPARENT))
            {
                User32.SetWindowLongPtr(Handle, User32.GWL_HWNDPARENT, maxHWND);

                //Forces redraw
                Location = new Point(Location.X - 1, Location.Y);
            }
        }

        /// <summary>
        /// Outside design mode, adds the system menu style and clips siblings. The composited
        /// extended style is added only while BeforeLoad is true, that is for handles created
        /// before OnShown.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                if (DesignMode)
                {
                    return base.CreateParams;
                }

                CreateParams createParams = base.CreateParams;
                createParams.Style |= User32.WS_SYSMENU;

                if (BeforeLoad)
                {
                    createParams.ExStyle |= User32.WS_EX_COMPOSITED;
                }

                createParams.Style |= User32.WS_CLIPSIBLINGS;
                return createParams;
            }
        }


        protected override void OnHandleCreated(EventArgs e)
        {
            // Empty strings for both theme names keep visual styles from being applied to the
            // window, so the system's themed frame does not paint over the drawn caption.
            User32.SetWindowTheme(Handle, string.Empty, string.Empty);
            HeaderPanel.SendToBack();
            // Each control added later pushes the header panel back to the bottom of the z-order
            // again.
            ControlAdded += MetroForm_ControlAdded;
            base.OnHandleCreated(e);
        }

        private void MetroForm_ControlAdded(object sender, ControlEventArgs e)
        {
            HeaderPanel.SendToBack();
        }

        protected override void OnShown(EventArgs e)
        {
            // Cleared before the base call, so handles created from here on no longer get the
            // composited style.
            BeforeLoad = false;
            base.OnShown(e);

            // Shrinks the window rectangle by 20 pixels on each side and moves the window to (0,
            // 0) if no screen's working area contains or overlaps what remains. A 596 by 400
            // window at (5000, 100) on a single 1920-wide screen becomes (5020, 120, 556, 360),
            // meets no screen, and is moved.
            Rectangle bounds = new Rectangle(Bounds.Location, Bounds.Size);
            bounds.Inflate(-20, -20);

            if (!Screen.AllScreens.Any(scr => scr.WorkingArea.Contains(bounds) || scr.WorkingArea.IntersectsWith(bounds)))
            {
                Location = new Point(0, 0);
            }

            User32.UpdateCompositeFlag(this, false);
            // Draws the caption once the window is visible, since DrawHeader does nothing while
            // the form is hidden.
            DrawHeader(Handle);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // The title is painted by DrawHeader, so changing Text needs a redraw.
            DrawHeader(Handle);
        }

        /// <summary>
        /// When EscapeClose is set, Escape with no modifier keys closes the form and is reported as
        /// handled.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (EscapeClose && ModifierKeys == Keys.None && keyData == Keys.Escape)
            {
                Close();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        protected bool EscapeClose { get; set; }

        /// <summary>
        /// Paints the whole caption into an off-screen buffer the size of the header, then renders
        /// it onto the window DC. msg only decides whether the thin border is drawn a second time
        /// directly on the window afterwards.
        /// </summary>
        private void DrawHeader(IntPtr hwnd, int msg = 0)
        {
            // Draws the frame from the header's bottom edge down: left, right and bottom sides in
            // the header colour at border width, then a 1-pixel rectangle 3 pixels inside the
            // window edges. A 596 by 400 window gives the inner rectangle (3, 3, 590, 394).
            void DrawThinBorder(
                Color headerColor,
                int borderWidth,
                Graphics hdcGraphics,
                Rectangle bounds)
            {
                // A minimized or borderless window gets no frame.
                if (WindowState == FormWindowState.Minimized || FormBorderStyle == FormBorderStyle.None)
                {
                    return;
                }

                Rectangle theScreen = new Rectangle(0, 0, bounds.Width, bounds.Height);
                theScreen.Inflate(-3, -3);
                Color thinBorderColor;
                if (_isWindowActive)
                {
                    // An active window uses a colour offset of 100 from BackColor, an inactive one
                    // 20.
                    thinBorderColor = ColorTheme.GetOffsetColor(BackColor, 100);
                }
                else
                {
                    thinBorderColor = ColorTheme.GetOffsetColor(BackColor, 20);
                }

                Rectangle borderBox = bounds;
                borderBox.Location = new Point(HeaderBounds.X, HeaderBounds.Height);
                borderBox.Height -= HeaderBounds.Height;

                ControlPaint.DrawBorder(
                    graphics: hdcGraphics,
                    bounds: borderBox,
                    leftColor: headerColor,
                    leftWidth: borderWidth,
                    leftStyle: ButtonBorderStyle.Solid,
                    topColor: headerColor,
                    topWidth: 0,
                    topStyle: ButtonBorderStyle.None,
                    rightColor: headerColor,
                    rightWidth: borderWidth,
                    rightStyle: ButtonBorderStyle.Solid,
                    bottomColor: headerColor,
                    bottomWidth: borderWidth,
                    bottomStyle: ButtonBorderStyle.Solid);

                using (Pen pen = new Pen(thinBorderColor, 1))
                {
                    hdcGraphics.DrawRectangle(pen, theScreen);
                }
            }


            //Just return if the window or Graphics Object is Null
            if (hwnd == IntPtr.Zero || !IsHandleCreated || !Visible)
            {
                return;
            }

            //Get the window DC
            IntPtr hdc = User32.GetWindowDC(hwnd);
            if (hdc == IntPtr.Zero)
            {
                return;
            }

            using (var bGraphContext = new BufferedGraphicsContext())
            using (Graphics graphicX = Graphics.FromHdc(hdc))
            {
                // The window size is read from the DC's visible clip, not from Bounds.
                Rectangle windowBounds = new Rectangle(0, 0, (int)graphicX.VisibleClipBounds.Width, (int)graphicX.VisibleClipBounds.Height);
                bGraphContext.MaximumBuffer = new Size(windowBounds.Width, this.HeaderBounds.Height);

                Rectangle headerBounds = new Rectangle(0, 0, windowBounds.Width, this.HeaderBounds.Height);
                // Computed the same way as BorderWidth.
                int borderWidth = (this.Width - this.ClientSize.Width) / 2;

                Color headerColor = this.BackColor;

                using (var bG = bGraphContext.Allocate(graphicX, headerBounds))
                using (var g = bG.Graphics)
                {
                    using (var b = new SolidBrush(headerColor))
                    {
                        g.FillRectangle(b, headerBounds);
                    }

                    DrawThinBorder(headerColor, borderWidth, g, windowBounds);


                    Color textColor = this.ForeColor;

                    // Inactive windows draw the title and button labels offset by -100 from
                    // ForeColor.
                    if (!_isWindowActive)
                    {
                        textColor = ColorTheme.GetOffsetColor(textColor, -100);
                    }


                    //Draw the icon and window title
                    Size textSize = Size.Empty;
                    if (ShowText && !string.IsNullOrWhiteSpace(this.Text))
                    {
                        textSize = TextRenderer.MeasureText(this.Text, this.HeaderFont);
                        Rectangle textBounds = headerBounds;
                        // The title is centred horizontally and vertically, moved down by half the
                        // border width.
                        textBounds.Y += borderWidth / 2;
                        TextRenderer.DrawText(g, this.Text, this.HeaderFont, textBounds,
                                             textColor, headerColor,
                                             TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
                    }

                    if (ShowIcon || this.WindowState == FormWindowState.Minimized)
                    {
                        if (this.Icon != null)
                        {
                            int iconSize = Math.Min(HeaderBounds.Height - (borderWidth + 4), this.Icon.Height);
                            // Places the icon just left of the centred title: header width 596,
                            // title width 100 and icon 16 give X = 248 - 18 = 230. With no title,
                            // the icon sits left of the centre. A minimized window puts it at (2,
                            // 2).
                            Point iconLocation = new Point((headerBounds.Width - textSize.Width) / 2 - (iconSize + 2), borderWidth + 2);
                            if (this.WindowState == FormWindowState.Minimized)
                            {
                                iconLocation = new Point(2, 2);
                            }

                            Rectangle iconBounds = new Rectangle(iconLocation, new Size(iconSize, iconSize));
                            g.DrawIcon(this.Icon, iconBounds);
                        }
                    }

                    Point ptMousePos = GetMouseLocationOnHeader();

                    if (this.HeaderMenu != null && this.HeaderMenu.Items.Count > 0)
                    {
                        Rectangle menu = this.MenuBounds;
                        // Lowers and shortens the menu strip by 1.5 border widths and indents it
                        // by one border width, so the painted items sit inside the frame.
                        menu.Y += (int)(borderWidth * 1.5);
                        menu.Height -= (int)(borderWidth * 1.5);
                        menu.X += borderWidth;
                        int lastSize = 0;
                        foreach (HeaderMenuItem item in HeaderMenu.Items)
                        {
                            textSize = TextRenderer.MeasureText(item.Text, Font);
                            menu.Width = textSize.Width;
                            menu.X += lastSize + 4;

                            lastSize = textSize.Width;

                            Color back = headerColor;
                            Color fore = ForeColor;
                            // An enabled menu highlights the item under the cursor with an offset
                            // of 50 from BackColor; a disabled menu draws every item in the
                            // disabled colour.
                            if (HeaderMenu.Enabled)
                            {
                                if (menu.Contains(ptMousePos))
                                {
                                         back = ColorTheme.GetOffsetColor(this.BackColor, 50);
                                        using var b2 = new SolidBrush(back);
                                        g.FillRectangle(b2, menu);
                                }
                            }
                            else
                            {
                                fore = ColorTheme.GetDisabledColor(ForeColor, back);
                            }

                            TextRenderer.DrawText(g, item.Text, Font, menu, fore, back, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
                        }
                    }

                    //Draw the close, minimize and maximize boxes
                    if (this.ControlBox)
                    {
                        string maxButton;

                        //Close button
                        if (DrawCloseButton(out Color closeForeColor, out Color backColor, this.CloseBoxBounds, ptMousePos, headerColor, textColor))
                        {
                            using var b2 = new SolidBrush(backColor);
                            g.FillRectangle(b2, this.CloseBoxBounds);
                        }

                        //Draw the label that will represent the box
                        using (var brush1 = new SolidBrush(closeForeColor))
                        {
                            g.DrawString(BUTTON_CLOSE, this.controlButtonsFont, brush1, this.CloseBoxBounds);
                        }

                        //Maximize / Restore button
                        if (this.MaximizeBox)
                        {
                            // The maximize button shows BUTTON_RESTORE in the normal state and
                            // BUTTON_MAXIMIZE otherwise.
                            if (this.WindowState == FormWindowState.Normal)
                            {
                                maxButton = BUTTON_RESTORE;
                            }
                            else
                            {
                                maxButton = BUTTON_MAXIMIZE;
                            }

                            if (DrawCloseButton(out closeForeColor, out backColor, this.MaximizeBoxBounds, ptMousePos, headerColor, textColor))
                            {
                                using var b2 = new SolidBrush(backColor);
                                g.FillRectangle(b2, this.MaximizeBoxBounds);
                            }

                            using var brush1 = new SolidBrush(closeForeColor);
                            g.DrawString(maxButton, this.controlButtonsFont, brush1, this.MaximizeBoxBounds);
                        }

                        //Minimize button
                        if (this.MinimizeBox)
                        {
                            if (DrawCloseButton(out closeForeColor, out backColor, this.MinimizeBoxBounds, ptMousePos, headerColor, textColor))
                            {
                                using var b2 = new SolidBrush(backColor);
                                g.FillRectangle(b2, this.MinimizeBoxBounds);
                            }
                            using var brush1 = new SolidBrush(closeForeColor);
                            g.DrawString(BUTTON_MINIMIZE, this.controlButtonsFont, brush1, this.MinimizeBoxBounds);
                        }
                    }

                    // Everything above went into the buffer; this copies it onto the window DC in
                    // one step.
                    bG.Render(graphicX);

                    // The border is drawn directly on the window again only when no drag is in
                    // progress and the message is not one of those listed, so a redraw with
                    // message 0 always draws it.
                    if (!IsDragHeader
                        && msg != WinApi.User32.WM_NCMOUSEMOVE
                        && msg != WinApi.User32.WM_SETCURSOR
                        && msg != WinApi.User32.WM_NCHITTEST
                        && msg != WinApi.User32.WM_PARENTNOTIFY
                        && msg != WinApi.User32.WM_CAPTURECHANGED
                        && msg != WinApi.User32.WM_WINDOWPOSCHANGING
                        && msg != WinApi.User32.WM_WINDOWPOSCHANGED
                        && msg != WinApi.User32.WM_MOVING
                        && msg != WinApi.User32.WM_NCACTIVATE
                        && msg != WinApi.User32.WM_SYSCOMMAND
                        && msg != WinApi.User32.WM_NCLBUTTONDOWN
                        && msg != WinApi.User32.WM_MOUSEACTIVATE)
                    {
                        DrawThinBorder(headerColor, borderWidth, graphicX, windowBounds);
                    }
                }
            }

            // Reached only after the Graphics built on the DC has been disposed, so the DC is not
            // released while still in use.
            User32.ReleaseDC(hwnd, hdc);
        }

        /// <summary>
        /// Returns true and gives ForeColor on the header colour offset by 40 when the point lies
        /// inside bounds; otherwise gives the text colour on the plain header colour and returns
        /// false.
        /// </summary>
        private bool DrawCloseButton(out Color foreColor,
                                        out Color backColor,
                                        Rectangle bounds,
                                        Point mousePoint,
                                        Color headerColor,
                                        Color textColor)
        {
            if (bounds.Contains(mousePoint))
            {
                foreColor = this.ForeColor;
                backColor = ColorTheme.GetOffsetColor(headerColor, 40);
                return true;
            }

            foreColor = textColor;
            backColor = headerColor;
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The header panel is docked to the top with zero height, and the form gets a sizable
        /// border with a 4-pixel top padding.
        /// </summary>
        private void InitializeComponent()
        {
            HeaderPanel = new Panel();
            SuspendLayout();
            // 
            // HeaderPanel
            // 
            HeaderPanel.Dock = DockStyle.Top;
            HeaderPanel.Location = new Point(0, 0);
            HeaderPanel.Margin = new Padding(0);
            HeaderPanel.Name = "HeaderPanel";
            HeaderPanel.Size = new Size(580, 0);
            HeaderPanel.BackgroundImageLayout = ImageLayout.Center;
            HeaderPanel.TabStop = false;
            // 
            // MetroForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(580, 372);
            Padding = new Padding(0, 4, 0, 0);
            Controls.Add(HeaderPanel);
            Cursor = Cursors.Default;
            DoubleBuffered = true;
            FormBorderStyle = FormBorderStyle.Sizable;
            Name = "MetroForm";
            ResumeLayout(false);
        }
    }
}
