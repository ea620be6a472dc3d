/*
 * Platform-invoke declarations for the user32.dll window calls: the desktop window handle, window
 * rectangles, window enumeration through a callback, visibility and title text. The class only
 * holds static externs, and its private constructor means it is never instantiated.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Welmetia.Win32
{
	/// <summary>
	/// The calls the program makes into user32.dll.
	/// </summary>
	public class USER32
	{
		private USER32()
		{
		}

		/// <summary>
		/// Sequential layout keeps the four ints in left, top, right, bottom order, which is the
		/// order GetWindowRect writes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		/// <summary>
		/// Called once per top-level window by EnumWindows; returning false stops the enumeration.
		/// </summary>
		public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern IntPtr GetDesktopWindow();

		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

		[DllImport("user32.dll")]
		public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern bool IsWindowVisible(IntPtr hWnd);

		/// <summary>
		/// nMaxCount is the capacity of lpString in characters, including the terminating null; the
		/// return value is the number of characters copied.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
	}
}
