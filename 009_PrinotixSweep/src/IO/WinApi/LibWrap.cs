using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Prinotix.Sweep.IO.WinApi
{
	/// <summary>
	/// Wraps the Unsafe external API calls
	/// </summary>
	public static class LibWrap
	{
		#region Declarations

		/// <summary>
		/// Specifies the FindFile interface
		/// </summary>
		[DllImport("kernel32", EntryPoint = "FindFirstFile", CharSet = CharSet.Unicode)]
		public static extern IntPtr FindFirstFile(string lpFileName,
			out WIN32_FIND_DATA lpFindFileData);

		/// <summary>
		/// Finds the next file.
		/// </summary>
		[DllImport("kernel32", EntryPoint = "FindNextFile", CharSet = CharSet.Unicode)]
		public static extern bool FindNextFile(IntPtr hFindFile,
			out WIN32_FIND_DATA lpFindFileData);

		/// <summary>
		/// Finds the current file size.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern int GetFileSize(IntPtr hFile, out uint highSize);

		/// <summary>
		/// The find file close.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = false)]
		public static extern bool FindClose(IntPtr hFindFile);

		#endregion

		#region Constants

		/// <summary>
		/// Sizes cFileName in characters, so the marshaled struct matches the native Unicode
		/// layout.
		/// </summary>
		private const int MAX_PATH = 260;

		/// <summary>
		/// Sizes the 8.3 alternate name buffer in characters.
		/// </summary>
		private const int MAX_ALTERNATE = 14;
		private const long INVALID_HANDLE_VALUE = -1;

		#endregion

		#region Structure

		public struct FILETIME
		{
			public uint dwLowDateTime;
			public uint dwHighDateTime;
		}

		/// <summary>
		/// The field order and Unicode strings must match the native wide-character find data, or
		/// every field after a mismatch is misread.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct WIN32_FIND_DATA
		{
			public FileAttributes dwFileAttributes;
			public FILETIME ftCreationTime;
			public FILETIME ftLastAccessTime;
			public FILETIME ftLastWriteTime;
			public uint nFileSizeHigh;
			public uint nFileSizeLow;
			public uint dwReserved0;
			public uint dwReserved1;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
			public string cFileName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ALTERNATE)]
			public string cAlternate;
		}

		#endregion

		#region Methods

		public static bool IsValidHandle(long handle)
		{
			return handle != INVALID_HANDLE_VALUE;
		}

		public static bool IsValidHandle(IntPtr handle)
		{
			return IsValidHandle((long)handle);
		}

		/// <summary>
		/// Gets the 64-bit magnitude from two 32-bit values
		/// </summary>
		private static long ToLong(uint high, uint low)
		{
			// The low part is unsigned, so it is not sign-extended. High 1 and low 5 give
			// 4294967301.
			return ((long)high << 32) | low;
		}

		/// <summary>
		/// Converts a file time (100-ns ticks since January 1, 1601 UTC) to a local date time.
		/// </summary>
		/// <returns>The datetime value</returns>
		public static DateTime ToDateTime(FILETIME fileTime)
		{
			// Converts as UTC first, then moves to the local time zone.
			return DateTime.FromFileTimeUtc(ToLong(fileTime.dwHighDateTime, fileTime.dwLowDateTime)).ToLocalTime();
		}

		/// <summary>
		/// Gets the 64-bit file length only for files
		/// </summary>
		/// <returns>Directories get 0 length, files get real length</returns>
		public static long FileLength(WIN32_FIND_DATA findData)
		{
			// Only hit these if we have a . folder
			if (findData.cFileName == "." || findData.cFileName == "..")
				return 0;

			// The size arrives as two 32-bit halves. Files of 4 GB or more need the high part.
			return ToLong(findData.nFileSizeHigh, findData.nFileSizeLow);
		}

		#endregion


	}
}
