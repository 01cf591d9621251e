/*
 * Collects window messages, style bits, hit-test codes and show codes beside the P/Invoke
 * declarations that take them, plus a few helpers that combine calls. SetWindowLongPtr picks the
 * 64-bit or 32-bit export by IntPtr.Size. UpdateCompositeFlag reads the extended style before
 * writing it back. A DC from GetWindowDC goes back through ReleaseDC on the same window.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Prinotix.Sweep.WinApi.Drawing;

namespace Prinotix.Sweep.WinApi
{
    /// <summary>
    /// user32 (and the uxtheme / shlwapi calls made beside it) as the Sweep and Fusion controls use it.
    /// </summary>
    public static class User32
    {
        /// <summary>
        /// Index for the owner window; passed to SetWindowLongPtr it changes a top-level window's
        /// owner, not its parent.
        /// </summary>
        public const int GWL_HWNDPARENT = -8;
        /// <summary>
        /// The style indexes stay private; callers reach them through GetWindowStyleFlags and
        /// UpdateCompositeFlag.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;

        /// <summary>
        /// Values a WM_NCHITTEST handler returns to say which part of the non-client area lies
        /// under the mouse.
        /// </summary>
        public const int HTCAPTION = 2;
        public const int HTMINBUTTON = 8;
        public const int HTMAXBUTTON = 9;
        public const int HTCLOSE = 20;

        /// <summary>
        /// MF_ENABLED and SC_CLOSE go to EnableMenuItem on the GetSystemMenu handle to enable the
        /// Close command.
        /// </summary>
        public const int MF_ENABLED = 0;
        public const int SC_CLOSE = 0xF060;
        /// <summary>
        /// The get form writes the current full-window-drag BOOL into GetSystemParametersInfo's
        /// value; the set form takes the new setting in the param argument of
        /// SetSystemParametersInfo.
        /// </summary>
        public const int SPI_SETDRAGFULLWINDOWS = 0x0025;
        public const int SPI_GETDRAGFULLWINDOWS = 0x0026;

        /// <summary>
        /// Show commands, the same codes found in WINDOWPLACEMENT.showCmd; SW_SHOWNOACTIVATE and
        /// SW_SHOWNA show a window without activating it.
        /// </summary>
        public const int SW_SHOWNORMAL = 1;
        public const int SW_SHOWNOACTIVATE = 4;
        public const int SW_SHOW = 5;
        public const int SW_SHOWNA = 8;
        public const int SW_RESTORE = 9;

        /// <summary>
        /// Flags for SetWindowSize; combined, they make 0x0016.
        /// </summary>
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_NOACTIVATE = 0x0010;

        public const int WM_MOVE = 0x0003;
        public const int WM_SIZE = 0x0005;
        public const int WM_ACTIVATE = 0x0006;
        public const int WM_SETREDRAW = 0x000B;
        public const int WM_PAINT = 0x000F;
        public const int WM_ERASEBKGND = 0x0014;
        public const int WM_ACTIVATEAPP = 0x001C;
        public const int WM_SETCURSOR = 0x0020;
        public const int WM_MOUSEACTIVATE = 0x0021;
        public const int WM_CHILDACTIVATE = 0x0022;
        public const int WM_WINDOWPOSCHANGING = 0x0046;
        public const int WM_WINDOWPOSCHANGED = 0x0047;
        public const int WM_CONTEXTMENU = 0x007B;
        public const int WM_NCCALCSIZE = 0x0083;
        public const int WM_NCHITTEST = 0x0084;
        public const int WM_NCPAINT = 0x0085;
        public const int WM_NCACTIVATE = 0x0086;
        public const int WM_NCMOUSEMOVE = 0x00A0;
        public const int WM_NCLBUTTONDOWN = 0x00A1;
        public const int WM_NCLBUTTONUP = 0x00A2;
        public const int WM_NCLBUTTONDBLCLK = 0x00A3;
        public const int WM_SYSCOMMAND = 0x0112;
        public const int WM_HSCROLL = 0x0114;
        public const int WM_VSCROLL = 0x0115;
        public const int WM_INITMENU = 0x0116;
        public const int WM_INITMENUPOPUP = 0x0117;
        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_LBUTTONUP = 0x0202;
        public const int WM_MOUSEWHEEL = 0x020A;
        public const int WM_PARENTNOTIFY = 0x0210;
        public const int WM_CAPTURECHANGED = 0x0215;
        public const int WM_MOVING = 0x0216;
        public const int WM_EXITSIZEMOVE = 0x0232;
        public const int WM_NCMOUSEHOVER = 0x02A0;
        public const int WM_NCMOUSELEAVE = 0x02A2;

        public const int WS_SYSMENU = 0x00080000;
        public const int WS_CLIPSIBLINGS = 0x04000000;
        /// <summary>
        /// Extended style bit toggled by UpdateCompositeFlag; it makes a window paint its
        /// descendants bottom to top with double buffering.
        /// </summary>
        public const int WS_EX_COMPOSITED = 0x02000000;

        /// <summary>
        /// Names only the scroll-bar style bits; HSCROLL and VSCROLL are aliases with the same
        /// values, so a cast style value also carries unnamed bits.
        /// </summary>
        [Flags]
        public enum WindowStyleFlags
        {
            WS_HSCROLL = 0x00100000,
            WS_VSCROLL = 0x00200000,
            HSCROLL = WS_HSCROLL,
            VSCROLL = WS_VSCROLL
        }

        /// <summary>Message numbers under the names the Fusion controls use.</summary>
        public static class WindowsMessages
        {
            /// <summary>
            /// Same numbers as the outer constants, e.g. WM_SETREDRAW is 0x000B in both.
            /// </summary>
            public const int WM_SETREDRAW = 0x000B;
            public const int WM_CHILDACTIVATE = 0x0022;
            public const int WM_HSCROLL = 0x0114;
            public const int WM_VSCROLL = 0x0115;
            public const int LVM_ENSUREVISIBLE = 0x1013;
            public const int TVM_ENSUREVISIBLE = 0x1114;
            public const int TVM_ENDEDITLABELNOW = 0x1116;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            /// <summary>
            /// Set to the struct size before GetWindowPlacement; rcNormalPosition holds the
            /// restored bounds even while the window is minimized or maximized.
            /// </summary>
            public int length;
            public int flags;
            public int showCmd;
            public POINT ptMinPosition;
            public POINT ptMaxPosition;
            public RECT rcNormalPosition;
        }

        /// <summary>
        /// Every overload binds to SendMessageW, and C# picks one by the argument types: IntPtr
        /// arguments reach the pointer-sized form, ints the 32-bit one.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, bool wParam, int lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        public static extern bool ScreenToClient(IntPtr hWnd, ref POINT point);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int flags);

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        /// <summary>
        /// Either argument may be null to match any class or any title.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

        /// <summary>
        /// The DC covers the whole window, non-client area included, and must be freed with
        /// ReleaseDC.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// UpdateCompositeFlag and GetWindowStyleFlags call this with GWL_EXSTYLE and GWL_STYLE to
        /// read the 32-bit style value.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
        public static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
        private static extern int SetWindowLong(IntPtr hWnd, int index, int value);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int index, IntPtr value);

        /// <summary>user32 exports SetWindowLongPtrW only in 64-bit Windows.</summary>
        public static IntPtr SetWindowLongPtr(IntPtr hWnd, int index, IntPtr value)
        {
            // In a 32-bit process IntPtr.Size is 4, so the value is narrowed with ToInt32, and
            // SetWindowLongW's int result, the previous value, is widened back into an IntPtr.
            return IntPtr.Size == 8
                ? SetWindowLongPtr64(hWnd, index, value)
                : new IntPtr(SetWindowLong(hWnd, index, value.ToInt32()));
        }

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW")]
        public static extern bool GetSystemParametersInfo(int action, int param, out int value, int winIni);

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW")]
        public static extern bool SetSystemParametersInfo(int action, int param, int value, int winIni);

        [DllImport("user32.dll")]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool revert);

        [DllImport("user32.dll")]
        public static extern bool EnableMenuItem(IntPtr hMenu, int item, int enable);

        [DllImport("user32.dll")]
        public static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT placement);

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        public static extern int SetWindowTheme(IntPtr hWnd, string subAppName, string subIdList);

        /// <summary>
        /// Compares runs of digits by numeric value, so "file2" sorts before "file10"; returns
        /// below, equal to or above zero.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int StrCmpLogicalW(string x, string y);

        /// <summary>Resizes the window without moving, reordering or activating it.</summary>
        public static void SetWindowSize(IntPtr hWnd, Size size)
        {
            // With SWP_NOMOVE and SWP_NOZORDER set, the zero x and y and the IntPtr.Zero
            // insert-after arguments are ignored.
            SetWindowPos(hWnd, IntPtr.Zero, 0, 0, size.Width, size.Height, SWP_NOMOVE | SWP_NOZORDER | SWP_NOACTIVATE);
        }

        /// <summary>Sets or clears WS_EX_COMPOSITED; a null control or one without a handle is left alone.</summary>
        public static void UpdateCompositeFlag(Control control, bool enable)
        {
            // Reading Handle on a control that has none would create one, so that case returns
            // early.
            if (control == null || !control.IsHandleCreated)
                return;

            int style = GetWindowLong(control.Handle, GWL_EXSTYLE);
            int newStyle = enable ? style | WS_EX_COMPOSITED : style & ~WS_EX_COMPOSITED;
            // Writes only on a real change: style 0x00000100 with enable set gives 0x02000100 and
            // is written, while a second call computes the same value and skips SetWindowLong.
            if (newStyle != style)
                SetWindowLong(control.Handle, GWL_EXSTYLE, newStyle);
        }

        public static WindowStyleFlags GetWindowStyleFlags(IntPtr hWnd)
        {
            // The whole style is cast, so test bits with HasFlag or &; for example 0x10200000 has
            // VSCROLL but not HSCROLL.
            return (WindowStyleFlags)GetWindowLong(hWnd, GWL_STYLE);
        }
    }
}
