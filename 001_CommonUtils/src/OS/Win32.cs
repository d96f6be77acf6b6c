/*
 * P/Invoke signatures and structs that mirror native Win32 types, for telling the shell about
 * changes, getting the long form of a path, and finding the monitor that shows a window. The
 * structs are sequential, so their field order and types must match the native layouts they stand
 * for.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace OS
{
    /// <summary>
    /// Win32 declarations used by the file helpers and the main window.
    /// </summary>
    public static class Win32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Native code reads these five points by position, so the order ptReserved, ptMaxSize,
        /// ptMaxPosition, ptMinTrackSize, ptMaxTrackSize must stay as it is.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RectStruct
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MonitorInfo
        {
            public int Size;
            public RectStruct Monitor;
            public RectStruct WorkArea;
            public uint Flags;

            /// <summary>
            /// GetMonitorInfo reads the structure size from the first field.
            /// </summary>
            public void Init()
            {
                // Each int and uint is 4 bytes, so Size becomes 4 + 16 + 16 + 4 = 40. Call Init
                // before passing the struct to GetMonitorInfo.
                Size = Marshal.SizeOf(typeof(MonitorInfo));
            }
        }

        [DllImport("shell32.dll")]
        public static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Returns the number of characters written, without the terminator. If longPathLength is
        /// too small, it returns the size needed, with the terminator. It returns 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetLongPathName(string path, StringBuilder longPath, int longPathLength);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr handle, uint flags);

        /// <summary>
        /// lpmi is passed by ref, so native code fills Monitor, WorkArea and Flags in place. A
        /// false result means nothing was filled.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MonitorInfo lpmi);
    }
}
