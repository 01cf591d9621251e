/*
 * Win32 POINT: two 32-bit ints, X then Y, in native order.
 */
using System.Runtime.InteropServices;

namespace Prinotix.Sweep.WinApi.Drawing
{
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }
}
