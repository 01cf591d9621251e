using System;
using System.Windows.Forms;
using Prinotix.Sweep.WinApi;

namespace Prinotix.Fusion
{
	/// <summary>
	/// Safe Window Wrapper
	/// </summary>
	public class WindowWrapper : IWin32Window
	{
		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="handle">a given IntPtr for a window to wrap</param>
		public WindowWrapper(IntPtr handle)
		{
			Handle = handle;
		}

		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="handle">a given int32 for a window to wrap</param>
		public WindowWrapper(Int32 handle)
		{
			// The int handle is widened to IntPtr.
			Handle = (IntPtr)handle;
		}

		/// <summary>
		/// .ctor, by default creates wrapper of the foreground window
		/// </summary>
		public WindowWrapper()
		{
			// The foreground window may belong to another process.
			Handle = User32.GetForegroundWindow();
		}

		/// <summary>
		/// .ctor
		/// </summary>
		public WindowWrapper(bool fromCurrentProcess)
		{
			if (fromCurrentProcess)
				Handle = GetCurrentProcessHandle();
			else
				Handle = User32.GetForegroundWindow();
		}

		/// <summary>
		/// Return the Underlying window handle
		/// </summary>
		public IntPtr Handle { get; private set; }

		/// <summary>
		/// This method gets the main window handle of the current process
		/// </summary>
		private static IntPtr GetCurrentProcessHandle()
		{
			// MainWindowHandle is IntPtr.Zero when the process has no main window, so Handle can
			// be zero.
			return System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
		}
	}
}
