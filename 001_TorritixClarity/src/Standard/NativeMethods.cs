using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Standard
{
    /// <summary>
    /// Window messages that Torritix_Window listens to in its hook.
    /// </summary>
    internal enum WM
    {
        GETMINMAXINFO = 0x0024,
        THEMECHANGED = 0x031A,
        DWMCOMPOSITIONCHANGED = 0x031E,
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct POINT
    {
        public int x;
        public int y;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// Layout of the structure that WM_GETMINMAXINFO points lParam at.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MINMAXINFO
    {
        public POINT ptReserved;
        public POINT ptMaxSize;
        public POINT ptMaxPosition;
        public POINT ptMinTrackSize;
        public POINT ptMaxTrackSize;
    }

    /// <summary>
    /// cbSize is filled in here, as GetMonitorInfo demands it before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class MONITORINFO
    {
        public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
        public RECT rcMonitor;
        public RECT rcWork;
        public int dwFlags;
    }

    internal static class NativeMethods
    {
        [DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool _DwmIsCompositionEnabled();

        [DllImport("user32.dll", EntryPoint = "GetMonitorInfoW", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool _GetMonitorInfo(IntPtr hMonitor, [In, Out] MONITORINFO lpmi);

        /// <summary>
        /// A failing HRESULT is thrown as an exception by the marshaller.
        /// </summary>
        public static bool DwmIsCompositionEnabled()
        {
            return _DwmIsCompositionEnabled();
        }

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        public static MONITORINFO GetMonitorInfo(IntPtr hMonitor)
        {
            MONITORINFO info = new MONITORINFO();
            if(!_GetMonitorInfo(hMonitor, info))
            {
                throw new Win32Exception();
            }
            return info;
        }
    }
}
