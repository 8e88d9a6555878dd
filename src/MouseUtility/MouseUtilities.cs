/*
 * Reads the cursor's screen position through user32 and converts it into the coordinates of a
 * given WPF visual.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace MouseUtility
{
    public class MouseUtilities
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public int X;
            public int Y;
        };

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point pt);

        [DllImport("user32.dll")]
        private static extern bool ScreenToClient(IntPtr hwnd, ref Win32Point pt);

        public static Point GetMousePosition(Visual relativeTo)
        {
            Win32Point w32Mouse = new Win32Point();
            GetCursorPos(ref w32Mouse);

            // GetCursorPos's result is ignored, so on failure the point stays 0,0; PointFromScreen
            // throws when the visual has no presentation source.
            return relativeTo.PointFromScreen(new Point(w32Mouse.X, w32Mouse.Y));
        }
    }
}
