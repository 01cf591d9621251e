/*
 * Declares two P/Invoke entry points in a native library that is loaded by the file name held in
 * LICENSE_DLL. The first takes a file path and returns an int code, and the second turns an int
 * code into a message pointer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Prinotix.Fusion
{
    /// <summary>
    /// License operation.
    /// </summary>
    internal static class License
    {
        /// <summary>
        /// Please donot Rename this dlo file. Otherwise this program will crashes 100%
        /// </summary>
        const string LICENSE_DLL = "PrinotixFusion.dlo";

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "apply", Justification = "<Pending>")]
        [DllImport(LICENSE_DLL, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int ApplyLicense(string file);

        /// <summary>
        /// This returns an unmanaged pointer rather than a string, so each caller has to marshal it
        /// itself.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "error", Justification = "<Pending>")]
        [DllImport(LICENSE_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetErrorMessage(int code);
    }
}
