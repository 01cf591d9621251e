/*
 * Provides a double-buffered tree view that carries a ScrollControl. It scales row height to the
 * screen DPI and turns on native double buffering once its handle exists. In WndProc it skips the
 * default non-client paint on Windows and keeps ScrollControl's bounds and visibility in step with
 * size changes. It then forwards each message to ScrollControl.ParentWndProc.
 */
namespace Prinotix.Sweep.ScrollControls
{
    #region

    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Resources;
    using WinApi;

    #endregion

    /// <summary>
    /// Represents a Windows tree view control.
    /// </summary>
    public class ScrollTreeView : TreeView
    {
        #region Constants

        private const int WM_NCCALCSIZE = 0x0083;

        #endregion

        #region Private Fields

        private readonly ScrollControl _scrollControl;

        #endregion

        #region Constructors

        public ScrollTreeView()
        {
            // The current border style is passed in; later changes reach ScrollControl through the
            // BorderStyle property below.
            _scrollControl = new ScrollControl(this, BorderStyle);

            SetStyle(
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.EnableNotifyMessage |
                ControlStyles.OptimizedDoubleBuffer,
                true);

            // 18 px rows are scaled by the DPI factor, so a factor of 1.5 gives 27 px.
            ItemHeight = (int)(18 * Images.GetDpiScaleFactor());
            HandleCreated += this.ScrollTreeView_HandleCreated;
        }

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

        #endregion Constructors

        private void ScrollTreeView_HandleCreated(object sender, EventArgs e)
        {
            // TVM_SETEXTENDEDSTYLE takes a mask and a value; passing the flag as both turns on
            // only native double buffering and leaves the other extended styles alone.
            User32.SendMessage(Handle, (uint)TVwin.TVM_SETEXTENDEDSTYLE, (IntPtr)TVwin.TVS_EX_DOUBLEBUFFER, (IntPtr)TVwin.TVS_EX_DOUBLEBUFFER);
        }

        #region Native Methods

        /// <summary>
        /// Processes Windows messages.
        /// </summary>
        /// <param name="message"></param>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message message)
        {
            var baseWnd = true;
            switch (message.Msg)
            {
                // Non-client painting is suppressed on Windows: base is skipped, so the default
                // frame is not drawn. Mono's X11 driver needs it, or scrolled rows are left stale.
                case (int)WinMessages.WM_NCPAINT when Environment.OSVersion.Platform == PlatformID.Win32NT:
                    message.Result = (IntPtr)1;
                    baseWnd = false;
                    break;

                case (int)WinMessages.WM_SIZE:
                case (int)WinMessages.WM_WINDOWPOSCHANGED:
                case (int)WinMessages.WM_WINDOWPOSCHANGING:

                    if (_scrollControl != null)
                    {
                        
                        _scrollControl.UpdateScrollVisibility(message.HWnd);

                        // The window rectangle, in screen coordinates, is compared with
                        // cachedBounds so ScrollControl is only moved on a real change, with its
                        // location converted to client coordinates.
                        if (User32.GetWindowRect(message.HWnd, out var rt))
                        {
                            var newBounds = rt.ToRectangle();

                            if (cachedBounds != newBounds)
                            {
                                cachedBounds = newBounds;
                                newBounds.Location = PointToClient(newBounds.Location);
                                _scrollControl.UpdateBounds(newBounds);
                            }
                        }
                    }
                    break;

                // A non-client size recalculation refreshes scroll bar visibility; the base still
                // computes the sizes.
                case WM_NCCALCSIZE:

                    if (_scrollControl != null)
                    {
                        _scrollControl.UpdateScrollVisibility(message.HWnd);
                    }

                    break;
            }
            
            if (baseWnd)
            {
                // If the base handler throws, the exception is swallowed and the message then
                // skips ScrollControl as well.
                try
                {
                    base.WndProc(ref message);
                }
                catch (Exception)
                {
                    return; // ignore
                }
            }

            // ScrollControl sees each message after base processing, including the non-client
            // paints the base skipped.
            if (_scrollControl != null && Scrollable)
            {
                _scrollControl.ParentWndProc(message);
            }
        }

        #endregion Native Methods
        
        /// <summary>
        /// Last window rectangle in screen coordinates seen by WndProc, used to skip bounds updates
        /// when it has not changed.
        /// </summary>
        private Rectangle cachedBounds;

    }
}
