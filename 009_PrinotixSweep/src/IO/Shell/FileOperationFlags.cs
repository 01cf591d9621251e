/*
 * Shell file-operation flag bits over ushort, the width of fFlags, so they combine with |; for
 * example FOF_SILENT | FOF_NOCONFIRMATION is 0x0014.
 */
using System;

namespace Prinotix.Sweep.IO.Shell
{
    /// <summary>The SHFILEOPSTRUCT fFlags bits.</summary>
    [Flags]
    public enum FileOperationFlags : ushort
    {
        FOF_MULTIDESTFILES = 0x0001,
        FOF_SILENT = 0x0004,
        FOF_RENAMEONCOLLISION = 0x0008,
        FOF_NOCONFIRMATION = 0x0010,
        FOF_WANTMAPPINGHANDLE = 0x0020,
        FOF_ALLOWUNDO = 0x0040,
        FOF_NOCONFIRMMKDIR = 0x0200,
        FOF_NO_CONNECTED_ELEMENTS = 0x2000,
        FOF_WANTNUKEWARNING = 0x4000
    }
}
