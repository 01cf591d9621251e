/*
 * Sends list-view messages to a native handle through User32.SendMessage, and exposes the
 * notification codes and NMHDR that a WM_NOTIFY handler reads. The image-list, header and spacing
 * message numbers stay private behind wrapper methods.
 */
using System;
using System.Runtime.InteropServices;

namespace Prinotix.Sweep.WinApi
{
    public static class ListViewApi
    {
        public const int LVM_EDITLABEL = 0x1076;
        /// <summary>
        /// Notification codes are negative; compare them with NMHDR.code, read from the notify
        /// message's lParam.
        /// </summary>
        public const int LVN_ENDLABELEDIT = -176;
        public const int LVN_GETINFOTIP = -158;
        private const int LVM_SETIMAGELIST = 0x1003;
        private const int LVM_GETHEADER = 0x101F;
        private const int LVM_SETICONSPACING = 0x1035;

        /// <summary>The LVSIL_* image list codes.</summary>
        public enum ImageListType
        {
            Large = 0,
            Small = 1
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NMHDR
        {
            public IntPtr hwndFrom;
            public IntPtr idFrom;
            public int code;
        }

        [DllImport("user32.dll")]
        public static extern int GetScrollPos(IntPtr hWnd, int bar);

        public static IntPtr GetHeaderHandle(IntPtr listView)
        {
            return User32.SendMessage(listView, LVM_GETHEADER, 0, 0);
        }

        public static void SetImageList(IntPtr listView, ImageListType type, IntPtr himl)
        {
            User32.SendMessage(listView, LVM_SETIMAGELIST, (IntPtr)(int)type, himl);
        }

        public static void SetIconSpacing(IntPtr listView, int cx, int cy)
        {
            // cx fills the low 16 bits and cy the high 16 bits, so cx 100 and cy 80 give
            // 0x00500064.
            User32.SendMessage(listView, LVM_SETICONSPACING, 0, (cy << 16) | (cx & 0xFFFF));
        }
    }
}
