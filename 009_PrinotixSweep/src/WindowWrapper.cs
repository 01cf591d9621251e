/*
 * Presents a raw window handle as an IWin32Window, built from an IntPtr, an int, or, with the
 * parameterless constructor, the current foreground window. The handle cannot change after
 * construction.
 */
using System;
using System.Diagnostics;
using System.Security.Permissions;
using System.Windows.Forms;
using Prinotix.Sweep.WinApi;

namespace Prinotix.Sweep
{
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public WindowWrapper(int handle)
        {
            Handle = (IntPtr)handle;
        }

        public WindowWrapper()
        {
            Handle = User32.GetForegroundWindow();
        }

        public IntPtr Handle { get; private set; }

        private static IntPtr GetCurrentProcessHandle()
        {
            return Process.GetCurrentProcess().MainWindowHandle;
        }
    }
}
