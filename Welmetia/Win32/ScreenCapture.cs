using System;
using System.Drawing;

namespace Welmetia.Win32
{
	/// <summary>
	/// Takes pictures of windows as they stand on the screen.
	/// </summary>
	public class ScreenCapture
	{
		private ScreenCapture()
		{
		}

		/// <summary>
		/// Copies the screen area the window covers; the desktop window gives the whole screen.
		/// </summary>
		public static Bitmap CaptureWindow(IntPtr hWnd)
		{
			USER32.RECT rect;
			USER32.GetWindowRect(hWnd, out rect);

			Size size = new Size(rect.right - rect.left, rect.bottom - rect.top);
			Bitmap bitmap = new Bitmap(size.Width, size.Height);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.CopyFromScreen(rect.left, rect.top, 0, 0, size);
			}
			return bitmap;
		}
	}
}
