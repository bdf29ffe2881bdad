using System;
using System.Runtime.InteropServices;
using System.Text;
using NativeInterop;

namespace Automation.PluginAccessibility
{
    /// <summary>
    /// A screen point, laid out as user32's POINT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// Moves the mouse over a plug-in's window and resizes that window through user32, so that the
    /// plug-in raises the events that the injected mouse hook waits for.
    /// </summary>
    public class BreakPointEventRaiser
    {
        [StructLayout(LayoutKind.Sequential)]
        struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        const int MOUSEEVENTF_LEFTDOWN = 0x0002;
        const int MOUSEEVENTF_LEFTUP = 0x0004;

        IntPtr windowHandle;

        /// <summary>
        /// True when the window's class name is a Mozilla one.
        /// </summary>
        public bool isMozilla;

        public BreakPointEventRaiser(IntPtr windowHandle)
        {
            this.windowHandle = windowHandle;
            StringBuilder className = new StringBuilder(256);
            NativeWindowMethods.GetClassName(windowHandle, className, className.Capacity);
            isMozilla = className.ToString().StartsWith("Mozilla");
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr windowHandle);

        [DllImport("user32.dll")]
        static extern bool GetCursorPos(out POINT point);

        [DllImport("user32.dll")]
        static extern bool GetWindowRect(IntPtr windowHandle, out RECT rect);

        [DllImport("user32.dll")]
        static extern bool MoveWindow(IntPtr windowHandle, int x, int y, int width, int height, bool repaint);

        [DllImport("user32.dll")]
        static extern void mouse_event(int flags, int dx, int dy, int data, IntPtr extraInfo);

        public void GetCursorPosition(out int x, out int y)
        {
            POINT point;
            GetCursorPos(out point);
            x = point.X;
            y = point.Y;
        }

        public void SetCursorPosition(int x, int y)
        {
            PluginChannel.SetCursorPos(x, y);
        }

        /// <summary>
        /// Presses the left button where the cursor is, and releases it so that no button stays
        /// held.
        /// </summary>
        public void SetMouseDown()
        {
            mouse_event(MOUSEEVENTF_LEFTDOWN, 0, 0, 0, IntPtr.Zero);
            mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, IntPtr.Zero);
        }

        /// <summary>
        /// Moves the cursor to the centre of the window when entering, else to just outside its
        /// top left corner.
        /// </summary>
        public void RaiseMouseMove(bool isEntering)
        {
            RECT rect;
            GetWindowRect(windowHandle, out rect);
            if (isEntering)
                SetCursorPosition((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
            else
                SetCursorPosition(rect.Left - 1, rect.Top - 1);
        }

        /// <summary>
        /// Grows the window by one pixel and puts it back, so that the plug-in sees a resize.
        /// </summary>
        public void RaiseResizing()
        {
            RECT rect;
            GetWindowRect(windowHandle, out rect);
            MoveWindow(windowHandle, rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top + 1, true);
            MoveWindow(windowHandle, rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top, true);
        }
    }
}
