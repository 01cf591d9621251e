/*
 * Base for components that reshape a standard message box after it appears. A derived class finds
 * the box window and implements DecorateMessageBox, which passes EnumChildren to EnumChildWindows.
 * Each child found is recorded with its class name, screen rectangle, style and control ID in the
 * shared _dialogChildWindowList. That collection sorts children as they are added: buttons into
 * Buttons, an icon static into Icon and other statics into Text, while every child also stays in
 * the list itself. NativeMethods supplies the user32 imports, control IDs and window-placement
 * helpers used to read and move the children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using WinApi = Prinotix.Sweep.WinApi;

namespace Prinotix.Sweep
{
    public abstract class SystemDialogManagerBase : Component
    {
        /// <summary>
        /// Owner window handle; it stays IntPtr.Zero when none is given.
        /// </summary>
        protected IntPtr ParentHwnd;
        /// <summary>
        /// Created once and reused, so a derived class must clear it before each enumeration or
        /// children of earlier boxes remain.
        /// </summary>
        protected readonly MessageBoxChildCollection _dialogChildWindowList;

        protected int HeightIncreasement;
        /// <summary>
        /// Polling timer, created and wired by the derived class's InitializeComponent.
        /// </summary>
        protected Timer timer1;

        protected abstract void DecorateMessageBox(IntPtr hWndMsgBox);

        protected SystemDialogManagerBase()
            : this(IntPtr.Zero)
        {
        }

        protected SystemDialogManagerBase(IntPtr parentHwnd)
        {
            this.ParentHwnd = parentHwnd;
            _dialogChildWindowList = new MessageBoxChildCollection();
        }

        /// <summary>
        /// EnumChildWindows callback: it reads up to 1024 characters of class name, the screen
        /// rectangle, the style and the control ID, and stores them. Returning true lets
        /// enumeration go on through every child.
        /// </summary>
        protected bool EnumChildren(IntPtr hWnd, IntPtr param)
        {
            WinApi.Drawing.RECT rectangle;

            StringBuilder className = new StringBuilder(1024);
            NativeMethods.GetClassName(hWnd, className, 1024);

            WinApi.User32.GetWindowRect(hWnd, out rectangle);
            int style = WinApi.User32.GetWindowLong(hWnd, NativeMethods.GWL_STYLE);
            int id = WinApi.User32.GetWindowLong(hWnd, NativeMethods.GWL_ID);

            this._dialogChildWindowList.Add(
                new MessageBoxChild(hWnd, className.ToString(), rectangle, style, id)
            );

            return true;
        }

        /// <summary>
        /// Holds all children plus typed views. The new Add, Remove and Clear hide the List
        /// methods, so the views stay in step only when calls go through this type, not through a
        /// List&lt;MessageBoxChild&gt; reference.
        /// </summary>
        protected sealed class MessageBoxChildCollection : List<MessageBoxChild>
        {
            public MessageBoxChildCollection()
            {
                this.Buttons = new List<MessageBoxChild>(4);
            }

            /// <summary>
            /// Class names are matched upper-cased, so "Button" and "BUTTON" both count. A static
            /// is taken as the Icon when its style has both SS_ICON bits set, otherwise as the
            /// Text; with several statics, the last one added wins.
            /// </summary>
            public new void Add(MessageBoxChild child)
            {
                switch (child.ClassName.ToUpper())
                {
                    case "BUTTON":
                        this.Buttons.Add(child);
                        break;

                    case "STATIC":
                        if ((child.Style & NativeMethods.SS_ICON) == NativeMethods.SS_ICON)
                        {
                            this.Icon = child;
                        }
                        else
                        {
                            this.Text = child;
                        }
                        break;

                    default:
                        break;
                }

                base.Add(child);
            }

            /// <summary>
            /// Matching uses MessageBoxChild.Equals, so any child with the same handle removes the
            /// entry.
            /// </summary>
            public new bool Remove(MessageBoxChild child)
            {
                if (child.Equals(Icon))
                {
                    Icon = null;
                }
                else if (child.Equals(Text))
                {
                    Text = null;
                }

                Buttons.Remove(child);
                return base.Remove(child);
            }

            public new void Clear()
            {
                Icon = null;
                Text = null;
                Buttons.Clear();
                base.Clear();
            }

            public MessageBoxChild Icon { get; private set; }
            public MessageBoxChild Text { get; private set; }
            public List<MessageBoxChild> Buttons { get; private set; }

            /// <summary>
            /// Maps a dialog result to its standard control ID and returns the first button with
            /// that ID; None and other results map to 0 and return null.
            /// </summary>
            public MessageBoxChild GetButton(DialogResult result)
            {
                int id;
                switch (result)
                {
                    case DialogResult.Abort:
                        id = NativeMethods.IDABORT;
                        break;
                    case DialogResult.Cancel:
                        id = NativeMethods.IDCANCEL;
                        break;
                    case DialogResult.Ignore:
                        id = NativeMethods.IDIGNORE;
                        break;
                    case DialogResult.No:
                        id = NativeMethods.IDNO;
                        break;
                    case DialogResult.OK:
                        id = NativeMethods.IDOK;
                        break;
                    case DialogResult.Retry:
                        id = NativeMethods.IDRETRY;
                        break;
                    case DialogResult.Yes:
                        id = NativeMethods.IDYES;
                        break;
                    default:
                        id = 0;
                        break;
                }

                if (id > 0)
                {
                    foreach (MessageBoxChild button in Buttons)
                    {
                        if (button.Id == id)
                        {
                            return button;
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Selects by position in Buttons: Button1 is index 0, Button2 index 1 and Button3
            /// index 2. An index past the end falls back to the first button, so Button3 with two
            /// buttons gives the first; an empty list gives null.
            /// </summary>
            public MessageBoxChild GetButton(MessageBoxDefaultButton button)
            {
                int index = 0;

                if (button == MessageBoxDefaultButton.Button2)
                {
                    index = 1;
                }
                else if (button == MessageBoxDefaultButton.Button3)
                {
                    index = 2;
                }

                if (index >= Buttons.Count)
                {
                    index = 0;
                }

                if (Buttons.Count > index)
                {
                    return Buttons[index];
                }

                return null;
            }
        }

        /// <summary>
        /// Snapshot of one child window taken during enumeration; the rectangle is in screen
        /// coordinates and does not follow later moves.
        /// </summary>
        protected sealed class MessageBoxChild : IWin32Window
        {
            public MessageBoxChild(IntPtr handle, string className, WinApi.Drawing.RECT rect, int style, int id)
            {
                Handle = handle;
                ClassName = className;
                Rectangle = rect;
                Style = style;
                Id = id;
            }

            public int Id { get; private set; }
            public int Style { get; private set; }
            public IntPtr Handle { get; private set; }
            public string ClassName { get; private set; }
            public WinApi.Drawing.RECT Rectangle { get; private set; }

            /// <summary>
            /// Two children are equal when they wrap the same window handle, and GetHashCode uses
            /// the handle to match.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }

                return ((MessageBoxChild)obj).Handle == Handle;
            }

            public override int GetHashCode()
            {
                return Handle.GetHashCode();
            }

            #region IWin32Window Members (explicit)

            IntPtr IWin32Window.Handle
            {
                get { return Handle; }
            }

            #endregion
        }

        protected sealed class NativeMethods
        {
            #region Constants
            public const int WM_COMMAND = 0x111;
            public const string CLS_BUTTON = "BUTTON";
            public const string CLS_STATIC = "STATIC";
            /// <summary>
            /// Tested as a mask in MessageBoxChildCollection.Add.
            /// </summary>
            public const int SS_ICON = 0x3;
            public const int GWL_STYLE = (-16);
            public const int GWL_ID = (-12);
            public const int SWP_NOSIZE = 0x1;
            public const int SWP_NOMOVE = 0x2;
            public const int SWP_NOZORDER = 0x4;
            public const int SWP_NOREDRAW = 0x8;
            public const int SWP_NOACTIVATE = 0x10;
            public const int SWP_FRAMECHANGED = 0x20;    /* The frame changed: send WM_NCCALCSIZE */
            public const int SWP_SHOWWINDOW = 0x40;
            public const int SWP_HIDEWINDOW = 0x80;
            public const int SWP_NOCOPYBITS = 0x100;
            public const int SWP_NOOWNERZORDER = 0x200;
            public const int SWP_NOSENDCHANGING = 0x0400;

            /// <summary>
            /// Control IDs of the standard dialog buttons, compared with the results of
            /// GetDlgCtrlID and GWL_ID.
            /// </summary>
            public const int IDOK = 1;
            public const int IDCANCEL = 2;
            public const int IDABORT = 3;
            public const int IDRETRY = 4;
            public const int IDIGNORE = 5;
            public const int IDYES = 6;
            public const int IDNO = 7;
            public const int IDCLOSE = 8;
            public const int IDHELP = 9;
            public const int IDTRYAGAIN = 10;
            public const int IDCONTINUE = 11;
            #endregion

            [DllImport("user32.dll")]
            static internal extern int GetDlgCtrlID(IntPtr hwndCtl);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            static internal extern bool SetWindowText(IntPtr hWnd, string lpString);

            [DllImport("user32.dll")]
            static internal extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

            [DllImport("user32.dll")]
            static internal extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

            #region Nested Types

            internal struct WINDOWPLACEMENT
            {
                public int length;
                public int flags;
                public int showCmd;
                public WinApi.Drawing.POINT ptMinPosition;
                public WinApi.Drawing.POINT ptMaxPosition;
                public WinApi.Drawing.RECT rcNormalPosition;
            }

            #endregion

            #region DLL Imports
            internal const int WH_CALLWNDPROCRET = 12;
            internal const int WM_DESTROY = 0x0002;
            internal const int WM_INITDIALOG = 0x0110;
            internal const int WM_TIMER = 0x0113;
            internal const int WM_USER = 0x0400;
            internal const int DM_GETDEFID = WM_USER + 0;

            internal const int MBOK = 1;
            internal const int MB_CANCEL = 2;
            internal const int MB_ABORT = 3;
            internal const int MB_RETRY = 4;
            internal const int MB_IGNORE = 5;
            internal const int MB_YES = 6;
            internal const int MB_NO = 7;
            public const int BN_CLICKED = 0;

            public delegate bool EnumChildProc(IntPtr hWnd, IntPtr param);

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern bool EnumChildWindows(IntPtr hWndParent, EnumChildProc callback, IntPtr param);

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern bool EnumWindows(EnumChildProc callback, IntPtr param);

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);
            #endregion

            /// <summary>
            /// Returns the window's normal-state rectangle from its placement; length must be set
            /// to the structure size before GetWindowPlacement will fill it.
            /// </summary>
            internal static WinApi.Drawing.RECT GetPosition(IntPtr hWnd)
            {
                WINDOWPLACEMENT windowplacement = new WINDOWPLACEMENT();
                windowplacement.length = Marshal.SizeOf(windowplacement);

                GetWindowPlacement(hWnd, ref windowplacement);

                return windowplacement.rcNormalPosition;
            }

            /// <summary>
            /// Reads the current placement first so flags and show state are kept, then replaces
            /// only the normal-state rectangle.
            /// </summary>
            internal static void SetPosition(IntPtr hWnd, WinApi.Drawing.RECT position)
            {
                WINDOWPLACEMENT windowplacement = new WINDOWPLACEMENT();
                windowplacement.length = Marshal.SizeOf(windowplacement);

                GetWindowPlacement(hWnd, ref windowplacement);

                windowplacement.rcNormalPosition = position;
                SetWindowPlacement(hWnd, ref windowplacement);
            }

            /// <summary>
            /// Size of the normal-state rectangle; MessageBoxEx splits this width among fitted
            /// buttons.
            /// </summary>
            internal static Size GetSize(IntPtr hWnd)
            {
                return GetPosition(hWnd).Size;
            }

            /// <summary>
            /// Packs two 16-bit values into a WPARAM, with the low word masked to 16 bits:
            /// MakeWParam(6, 0) gives 6, and MakeWParam(1, 2) gives 0x20001.
            /// </summary>
            public static IntPtr MakeWParam(int lowWord, int highWord)
            {
                return new IntPtr((highWord << 16) | (lowWord & 0xffff));
            }
        }
    }
}
