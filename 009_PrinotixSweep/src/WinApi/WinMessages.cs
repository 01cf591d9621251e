/*
 * Named Win32 constants: window message codes, a non-client hit-test code, an extended window
 * style, and a tree-view message together with its double-buffer extended style, each kept as an
 * enum member.
 */
namespace Prinotix.Sweep.WinApi
{
    public enum WinMessages
    {
        WM_SIZE = 0x0005,
        WM_SETREDRAW = 0x000B,
        WM_PAINT = 0x000F,
        WM_ERASEBKGND = 0x0014,
        WM_WINDOWPOSCHANGING = 0x0046,
        WM_WINDOWPOSCHANGED = 0x0047,
        WM_NCPAINT = 0x0085,
        WM_VSCROLL = 0x0115,
        WM_MOUSEWHEEL = 0x020A
    }

    public enum WindowsMessages
    {
        WM_NCLBUTTONDOWN = 0x00A1
    }

    public enum HitTest
    {
        HTCAPTION = 2
    }

    public enum ExtendedWindowStyles
    {
        WS_EX_COMPOSITED = 0x02000000
    }

    public enum TVwin
    {
        TVM_SETEXTENDEDSTYLE = 0x112C,
        TVS_EX_DOUBLEBUFFER = 0x0004
    }
}
