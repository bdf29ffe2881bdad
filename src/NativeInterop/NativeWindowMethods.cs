/*
 * Declares user32 calls for finding a child window by class name, where IntPtr.Zero as the title
 * matches any title, for sending a message with a text buffer, and for reading a class name.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace NativeInterop
{
	internal class NativeWindowMethods
	{
		[DllImport("user32.dll", EntryPoint="FindWindowEx", SetLastError=true)]
		public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, IntPtr windowTitle);

		[DllImport("user32.dll", EntryPoint="SendMessage", CharSet=CharSet.Auto)]
		public static extern int SendMessage(IntPtr windowHandle, int message, int wParam, StringBuilder lParam);

		[DllImport("user32.dll", EntryPoint="GetClassName", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern int GetClassName(IntPtr windowHandle, StringBuilder className, int maxCount);
	}
}
