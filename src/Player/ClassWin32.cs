/*
 * Embeds an existing native window in WPF by reparenting it under the host's parent when WPF
 * builds the host. DestroyWindowCore is left empty, so the handle is never destroyed here. The
 * class also exposes user32 calls for the cursor position, window rectangles, moving, mouse
 * capture and focus, which other code can use with Hwnd.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace QuaroTia.Player
{
    /// <summary>
    /// Hosts the window created by the native player library in the WPF tree. The window belongs to
    /// the library and goes away with its parent window, so the host never destroys it.
    /// </summary>
    public class ClassWin32 : HwndHost
    {
        IntPtr _hwnd;

        public ClassWin32(IntPtr hwnd)
        {
            _hwnd = hwnd;
        }

        public IntPtr Hwnd
        {
            get { return _hwnd; }
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            // Reparenting happens only when WPF builds the host inside a parented tree. The
            // returned HandleRef tells WPF which child window to size and position.
            SetParent(_hwnd, hwndParent.Handle);
            return new HandleRef(this, _hwnd);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            //empty
        }

#region Win32
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Sequential layout matches the Win32 struct field for field, so GetWindowRect can fill
        /// it. It holds edges, not a size: left 100 and right 740 give a width of 640.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [DllImport("user32.dll")]
        static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(out POINT lpPoint);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, [MarshalAs(UnmanagedType.Bool)] bool bRepaint);

        [DllImport("user32.dll")]
        public static extern IntPtr SetCapture(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);
#endregion
    }
}
