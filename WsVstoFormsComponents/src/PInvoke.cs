using System;
using System.Runtime.InteropServices;

namespace WsVsto.Forms.Components
{
    /// <summary>
    /// Scroll bar calls of user32. Where user32 is missing (Mono), the calls throw and the
    /// callers' catch takes that.
    /// </summary>
    internal static class PInvoke
    {
        public enum SbOrientation
        {
            SB_HORZ = 0,
            SB_VERT = 1,
            SB_CTL = 2,
            SB_BOTH = 3
        }

        public enum EnableScrollBarFlags : uint
        {
            SB_ENABLE_BOTH = 0,
            SB_DISABLE_LTUP = 1,
            SB_DISABLE_RTDN = 2,
            SB_DISABLE_BOTH = 3
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowScrollBar(IntPtr hWnd, int wBar, [MarshalAs(UnmanagedType.Bool)] bool bShow);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnableScrollBar(IntPtr hWnd, uint wSBflags, uint wArrows);
    }
}
