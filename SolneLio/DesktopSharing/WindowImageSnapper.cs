using System;
using System.Threading;
using System.IO;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;

using Welmetia.Win32;

namespace SolneLio.DesktopSharing
{
	// When you snap, the snapping interval timer starts when
	// the snap is COMPLETED. This means that even if you set the
	// time at 1 ms, snaps will still not occur faster than the
	// time it takes to compress/resize the image.
	public class WindowImageSnapper
	{
		private IntPtr hWnd = IntPtr.Zero;
		private string windowName = null;
		private string windowID = null;

		private EventHandler onSnap;
		private object syncObject = new object();
		private bool bStopSnapping = false;
		
		private long revisionNumber = -1;
		private WindowStateInfo latestWindowState = null;
		private SnapperSettings settings = new SnapperSettings();
		
		public WindowImageSnapper(IntPtr hWnd, string windowName, string windowID)
		{
			this.hWnd = hWnd;
			this.windowName = windowName;
			this.windowID = windowID;
		}

		public long RevisionNumber
		{
			get { return revisionNumber; }
		}
		
		public WindowStateInfo LatestWindowState
		{
			get { return latestWindowState; }
		}
		
		public string WindowName
		{
			get { return windowName; }
		}

		public string WindowID
		{
			get { return windowID; }
		}
		
		public SnapperSettings Settings
		{
			get { return settings; }
			set { settings = value; }
		}
		
		// Updates by taking the snapshot, resizing it, encoding it, and
		// raising the OnSnap event.
		public void UpdateSnapshot()
		{
			// Reading the field once keeps one settings object for the whole capture, so a
			// Settings assignment mid-snap cannot mix limits and encoder from two objects.
			SnapperSettings mySettings = settings;
			
			// capture window
			System.Drawing.Bitmap capture = ScreenCapture.CaptureWindow(hWnd);
			
			// resize to fit the maximum size
			System.Drawing.Bitmap processedCapture = null;

			// keep the aspect ratio of the window

			int width = capture.Width;
			int height = capture.Height;
			if (width <= mySettings.MaxWidth && height <= mySettings.MaxHeight)
			{
				// A resize is not required
				processedCapture = capture;
			}
			else
			{
				// Fit inside MaxWidth x MaxHeight keeping aspect: a 1600x900 window with limits
				// 800x600 gives aspect 1.78 over goal 1.33, so width limits it and the result is
				// 800x450.
				double aspect = ((double)width) / ((double)height);
				double goalAspect = ((double)mySettings.MaxWidth) / ((double)mySettings.MaxHeight);
				int newWidth;
				int newHeight;
				
				if (aspect > goalAspect)
				{
					newWidth = mySettings.MaxWidth;
					newHeight = (int)(newWidth / aspect);
				}
				else
				{
					newHeight = mySettings.MaxHeight;
					newWidth = (int)(aspect * newHeight);
				}

				// A resize is required
				processedCapture = new System.Drawing.Bitmap(capture, new System.Drawing.Size(newWidth, newHeight));
				// The original bitmap is only disposed when a scaled copy replaced it; otherwise
				// processedCapture is the same object and is disposed below.
				capture.Dispose();
			}
			
			// get encoder
			ImageCodecInfo encoder = null;
			EncoderParameters eps = null;
			
			switch (mySettings.Encoder)
			{
				case SnapperEncoder.Jpeg:
					encoder = ImageEncoders.JpegEncoder;
					
					// encoder params
					eps = new EncoderParameters(2);
					eps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)mySettings.JpegQuality);
					eps.Param[1] = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, 16L);
					break;
				
				case SnapperEncoder.Png:
					encoder = ImageEncoders.PngEncoder;
					break;
			}
			
			MemoryStream ms = new MemoryStream();
			processedCapture.Save(ms, encoder, eps);
			processedCapture.Dispose();
			ms.Position = 0;
			
			// save state
			this.latestWindowState = new WindowStateInfo(ms.ToArray(), ++revisionNumber, width, height);
			
			// fire event
			EventHandler e = onSnap;
			if (e != null)
				e(this, null);
		}

		public event EventHandler OnSnap
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { onSnap += value; }

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { onSnap -= value; }
		}

		public void StartSnapping()
		{
			ThreadStart ts = new ThreadStart(SnapThread);
			Thread t = new Thread(ts);
			t.IsBackground = true;
			t.Start();
		}

		public void StopSnapping()
		{
			bStopSnapping = true;
		}

		private void SnapThread()
		{
			// The flag is only checked between snaps, so stopping takes effect after the current
			// snap and sleep finish.
			while (!bStopSnapping)
			{
				try
				{
					this.UpdateSnapshot();
				}
				catch
				{}
				Thread.Sleep(settings.MillisecondDelay);
			}
		}
	}
	
	[Serializable]
	public enum SnapperEncoder
	{
		Jpeg = 0,
		Png = 1,
	}
}
