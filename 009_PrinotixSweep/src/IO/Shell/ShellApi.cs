/*
 * Calls the shell's SHFileOperation through one layout-neutral struct, SHFILEOPSTRUCT, which
 * ShellFileOperation copies into a 2-byte or 8-byte packed variant chosen by the process pointer
 * size, then copies back after the native call. SHErrorToException casts shell result codes to the
 * SystemErrors enum. Further imports free name-mapping handles and send change notifications, and
 * two structs describe name-mapping records.
 */
using System;
using System.Runtime.InteropServices;

namespace Prinotix.Sweep.IO.Shell
{
	internal class ShellApi
	{
		/// <summary>
		/// These constants repeat the SystemErrors values one for one; ERRORONDEST is a bit flag,
		/// so DE_ROOTDIR_ERRORONDEST 0x10074 is 0x10000 combined with 0x74, which is DE_ROOTDIR
		/// (116).
		/// </summary>
		private const int DE_SAMEFILE = 113;
		private const int DE_MANYSRC1DEST = 114;
		private const int DE_DIFFDIR = 115;
		private const int DE_ROOTDIR = 116;
		private const int DE_OPCANCELLED = 117;
		private const int DE_DESTSUBTREE = 118;
		private const int DE_ACCESSDENIEDSRC = 120;
		private const int DE_PATHTOODEEP = 121;
		private const int DE_MANYDEST = 122;
		private const int DE_INVALIDFILES = 124;
		private const int DE_DESTSAMETREE = 125;
		private const int DE_FLDDESTISFILE = 126;
		private const int DE_FILEDESTISFLD = 128;
		private const int DE_FILENAMETOOLONG = 129;
		private const int DE_DEST_IS_CDROM = 130;
		private const int DE_DEST_IS_DVD = 131;
		private const int DE_DEST_IS_CDRECORD = 132;
		private const int DE_FILE_TOO_LARGE = 133;
		private const int DE_SRC_IS_CDROM = 134;
		private const int DE_SRC_IS_DVD = 135;
		private const int DE_SRC_IS_CDRECORD = 136;
		private const int DE_ERROR_MAX = 183;
		private const int DE_UNKNOWN_ERROR = 1026;
		private const int ERRORONDEST = 0x10000;
		private const int DE_ROOTDIR_ERRORONDEST = 0x10074;

		/// <summary>
		/// Callers fill in this form; it is never passed to the native call itself, only copied
		/// into one of the packed variants below and back again.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct SHFILEOPSTRUCT
		{
			public IntPtr hwnd;
			public uint wFunc;
			public IntPtr pFrom;
			public IntPtr pTo;
			public ushort fFlags;
			public int fAnyOperationsAborted;
			public IntPtr hNameMappings;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpszProgressTitle;

			/// <summary>
			/// Copies every field back from the 32-bit struct after the call, so the caller sees
			/// values the shell wrote, such as fAnyOperationsAborted and hNameMappings.
			/// </summary>
			public void CopyFrom(SHFILEOPSTRUCT32 initializer)
			{
				this.hwnd = initializer.hwnd;
				this.wFunc = initializer.wFunc;
				this.pFrom = initializer.pFrom;
				this.pTo = initializer.pTo;
				this.fFlags = initializer.fFlags;
				this.fAnyOperationsAborted = initializer.fAnyOperationsAborted;
				this.hNameMappings = initializer.hNameMappings;
				this.lpszProgressTitle = initializer.lpszProgressTitle;
			}

			public void CopyFrom(SHFILEOPSTRUCT64 initializer)
			{
				this.hwnd = initializer.hwnd;
				this.wFunc = initializer.wFunc;
				this.pFrom = initializer.pFrom;
				this.pTo = initializer.pTo;
				this.fFlags = initializer.fFlags;
				this.fAnyOperationsAborted = initializer.fAnyOperationsAborted;
				this.hNameMappings = initializer.hNameMappings;
				this.lpszProgressTitle = initializer.lpszProgressTitle;
			}
		}

		/// <summary>
		/// Same fields as SHFILEOPSTRUCT, packed on 2-byte boundaries; used when pointers are 4
		/// bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 2, CharSet = CharSet.Unicode)]
		public struct SHFILEOPSTRUCT32
		{
			public IntPtr hwnd;
			public uint wFunc;
			public IntPtr pFrom;
			public IntPtr pTo;
			public ushort fFlags;
			public int fAnyOperationsAborted;
			public IntPtr hNameMappings;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpszProgressTitle;

			public SHFILEOPSTRUCT32(SHFILEOPSTRUCT initializer)
			{
				hwnd = initializer.hwnd;
				wFunc = initializer.wFunc;
				pFrom = initializer.pFrom;
				pTo = initializer.pTo;
				fFlags = initializer.fFlags;
				fAnyOperationsAborted = initializer.fAnyOperationsAborted;
				hNameMappings = initializer.hNameMappings;
				lpszProgressTitle = initializer.lpszProgressTitle;
			}
		}

		/// <summary>
		/// Same fields, packed on 8-byte boundaries; used when pointers are 8 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
		public struct SHFILEOPSTRUCT64
		{
			public IntPtr hwnd;
			public uint wFunc;
			public IntPtr pFrom;
			public IntPtr pTo;
			public ushort fFlags;
			public int fAnyOperationsAborted;
			public IntPtr hNameMappings;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpszProgressTitle;

			public SHFILEOPSTRUCT64(SHFILEOPSTRUCT initializer)
			{
				hwnd = initializer.hwnd;
				wFunc = initializer.wFunc;
				pFrom = initializer.pFrom;
				pTo = initializer.pTo;
				fFlags = initializer.fFlags;
				fAnyOperationsAborted = initializer.fAnyOperationsAborted;
				hNameMappings = initializer.hNameMappings;
				lpszProgressTitle = initializer.lpszProgressTitle;
			}
		}

		private enum MachineType
		{
			Unknown = 0,
			Win32 = 1,
			Win64 = 2
		}

		/// <summary>
		/// Both imports bind to the same SHFileOperation export and differ only in the struct
		/// layout they marshal.
		/// </summary>
		[DllImport("shell32.dll", EntryPoint = "SHFileOperation", CharSet = CharSet.Unicode)]
		private static extern int ShellFileOperation32(ref SHFILEOPSTRUCT32 lpFileOp);

		[DllImport("shell32.dll", EntryPoint = "SHFileOperation", CharSet = CharSet.Unicode)]
		private static extern int ShellFileOperation64(ref SHFILEOPSTRUCT64 lpFileOp);

		[DllImport("shell32.dll")]
		public static extern int SHFreeNameMappings(IntPtr hNameMappings);

		[DllImport("shell32.dll")]
		public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

		/// <summary>
		/// Copies lpFileOp into the layout GetMachineType selects, calls the shell, copies the
		/// results back into lpFileOp and returns the shell's code unchanged; with IntPtr.Size 8,
		/// for example, the call goes through SHFILEOPSTRUCT64 and ShellFileOperation64.
		/// </summary>
		public static int ShellFileOperation(ref SHFILEOPSTRUCT lpFileOp)
		{
			int rc;

			switch (ShellApi.GetMachineType())
			{
				case MachineType.Win32:
					SHFILEOPSTRUCT32 fileOp32 = new SHFILEOPSTRUCT32(lpFileOp);
					rc = ShellFileOperation32(ref fileOp32);
					lpFileOp.CopyFrom(fileOp32);
					break;
				case MachineType.Win64:
					SHFILEOPSTRUCT64 fileOp64 = new SHFILEOPSTRUCT64(lpFileOp);
					rc = ShellFileOperation64(ref fileOp64);
					lpFileOp.CopyFrom(fileOp64);
					break;
				default:
					// Reached only when GetMachineType returns Unknown, which happens for any
					// pointer size other than 4 or 8.
					throw new System.ArgumentException("");
			}
			return rc;
		}

		/// <summary>
		/// IntPtr.Size gives the bitness of the running process, so a 32-bit process on a 64-bit
		/// system gets Win32.
		/// </summary>
		private static MachineType GetMachineType()
		{
			// We could also use GetNativeSystemInfo here
			switch (IntPtr.Size)
			{
				case 4:
					return MachineType.Win32;
				case 8:
					return MachineType.Win64;
				default:
					return MachineType.Unknown;
			}
		}

		internal enum SystemErrors
		{
			DE_SAMEFILE = 113,
			DE_MANYSRC1DEST = 114,
			DE_DIFFDIR = 115,
			DE_ROOTDIR = 116,
			DE_OPCANCELLED = 117,
			DE_DESTSUBTREE = 118,
			DE_ACCESSDENIEDSRC = 120,
			DE_PATHTOODEEP = 121,
			DE_MANYDEST = 122,
			DE_INVALIDFILES = 124,
			DE_DESTSAMETREE = 125,
			DE_FLDDESTISFILE = 126,
			DE_FILEDESTISFLD = 128,
			DE_FILENAMETOOLONG = 129,
			DE_DEST_IS_CDROM = 130,
			DE_DEST_IS_DVD = 131,
			DE_DEST_IS_CDRECORD = 132,
			DE_FILE_TOO_LARGE = 133,
			DE_SRC_IS_CDROM = 134,
			DE_SRC_IS_DVD = 135,
			DE_SRC_IS_CDRECORD = 136,
			DE_ERROR_MAX = 183,
			DE_UNKNOWN_ERROR = 1026,
			ERRORONDEST = 0x10000,
			DE_ROOTDIR_ERRORONDEST = 0x10074
		}

		/// <summary>
		/// Only casts and never throws; a code with no named member, such as 0, still comes back as
		/// a SystemErrors value holding that number.
		/// </summary>
		internal static SystemErrors SHErrorToException(int errorCode)
		{
			return (SystemErrors)errorCode;
		}

		/// <summary>
		/// Both strings marshal as pointers to UTF-16 text and sit next to their character counts.
		/// </summary>
		public struct SHNAMEMAPPINGSTRUCT
		{
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pszOldPath;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pszNewPath;
			public int cchOldPath;
			public int cchNewPath;
		}

		/// <summary>
		/// Pairs a count with a pointer to the first mapping; with no StructLayout attribute the
		/// struct takes the default sequential layout.
		/// </summary>
		public struct SHNAMEMAPPINGINDEXSTRUCT
		{
			public uint Counter;
			public IntPtr FirstMappingStruct;
		}
	}
}
