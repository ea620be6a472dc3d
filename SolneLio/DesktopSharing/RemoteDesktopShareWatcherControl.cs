/*
 * Shows the screen image of a remote desktop share and keeps it current. SetRemoteDesktopShare
 * fetches one image on the calling thread, then starts a background worker that fetches again
 * every 500 ms until Disconnect, disposal or a failed fetch sets bQuitRefreshing. Each fetch
 * passes the last revision received, and an answer without image bytes leaves the current image in
 * place. New images replace latestImage under syncRoot, the lock panel1_Paint holds while drawing.
 * Layout and repaint run on the UI thread, either fitting the image to the panel or showing it
 * full size in a scrollable panel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Welmetia;
using Welmetia.Timing;


namespace SolneLio.DesktopSharing
{
	public class RemoteDesktopShareWatcherControl : System.Windows.Forms.UserControl 
	{
		public RemoteDesktopShareWatcherControl() 
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			this.panel1.Paint += new PaintEventHandler (panel1_Paint);
		}

		/// <summary>
		/// Held while the worker replaces latestImage and while panel1_Paint draws it.
		/// </summary>
		private object syncRoot = new object();
		private WaitTimer waitTimer = new WaitTimer(); 

		private DesktopShareHostNetworkInfo remoteShareNetworkInfo = null; 
		private string passwordHash = null; 
		private IRemoteDesktopShare remoteShareProxy = null;
		/// <summary>
		/// Stays -1 until an image arrives from the current host, and changes only when image bytes
		/// come back.
		/// </summary>
		private long latestImageRevisionNumber = -1;
		private Image latestImage = null; 
		private Size latestImageSize; 
		private System.Threading.Thread refreshThread = null; 
		/// <summary>
		/// Loop flag for ImageRefreshWorker; Disconnect clears it again after the join so a later
		/// connection can run.
		/// </summary>
		private bool bQuitRefreshing = false; 
		private bool bScaleToWindow = false; 
		private System.Windows.Forms.Panel panel1;
		private  System.ComponentModel.Container components = null;

		public event EventHandler Disconnected;  

		public void Disconnect()
		{
			// With no worker running there is nothing to stop.
			if (refreshThread != null)
			{
				this.bQuitRefreshing = true; 
				waitTimer.CancelIfWaiting(); 
				latestImage = null;
				Invalidate(true); 
				// Blocks until the worker sees the flag and leaves its loop; clearing the flag
				// before this could let it keep running.
				refreshThread.Join(); 
				refreshThread = null; 
				bQuitRefreshing = false; 
			}
		}
		
		public void SetRemoteDesktopShare(
			DesktopShareHostNetworkInfo networkInfo, 
			string passwordHash
			) 
		{
			Disconnect(); 
			// Revision numbers are the host's own, so none seen from an earlier host counts.
			latestImageRevisionNumber = -1;
			this.remoteShareNetworkInfo = networkInfo;	
			this.remoteShareProxy = networkInfo.Proxy;	
			this.passwordHash = passwordHash; 
			
			// If this first fetch fails, bQuitRefreshing is already set, and the new worker exits
			// without fetching again.
			GetLatestImage(); 
			ThreadStart threadStart = new ThreadStart(ImageRefreshWorker); 
			refreshThread = new Thread(threadStart); 
			refreshThread.IsBackground = true;
			refreshThread.Start(); 
		}

		private void ImageRefreshWorker()
		{
			while (!bQuitRefreshing)
			{
				GetLatestImage(); 
				waitTimer.Wait(500); 
			}
		}

		private void GetLatestImage()
		{
			try
			{
				WindowStateInfo windowStateInfo = remoteShareProxy.GetImage(passwordHash, "0", latestImageRevisionNumber); 
			
				byte[] imageBytes = null; 
				long revision = -1; 
				// A null answer or null bytes leaves both the shown image and
				// latestImageRevisionNumber unchanged.
				if (windowStateInfo != null)
				{
					imageBytes = windowStateInfo.ImageBytes; 
					revision = windowStateInfo.RevisionNumber; 
				}

				if (imageBytes != null)
				{
					latestImageRevisionNumber = revision; 
					// The stream stays open because an Image created by Image.FromStream needs its
					// stream for as long as the image lives.
					MemoryStream s = new MemoryStream(imageBytes); 
					lock (syncRoot)
					{
						if (latestImage != null)
						{
							latestImage.Dispose(); 
							latestImage = null; 
						}
						latestImage = Image.FromStream(s); 
						latestImageSize = latestImage.Size; 
					}
					// The panel is laid out on the UI thread; the worker only posts that there.
					if (InvokeRequired)
					{
						BeginInvoke(new EventHandler(RemoteDesktopShareWatcherControl_Resize), new object[] { this, EventArgs.Empty });
					}
					else
					{
						UpdateScaleToWindowSettings(); 
						Invalidate(true); 
					}
				}
			}
			catch
			{
				// Any exception ends polling and raises Disconnected on whichever thread made the
				// fetch.
				bQuitRefreshing = true; 
				if (Disconnected != null)
					Disconnected(this, null); 
			}
		}

		protected override void Dispose(bool disposing)
		{
			// From the finalizer only the flag is set, so the worker stops after its current wait.
			this.bQuitRefreshing = true; 
			if(disposing) 
			{
				Disconnect();
				if(components != null) 
					components.Dispose(); 
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Transparent;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(280, 200);
			this.panel1.TabIndex = 0;
			// 
			// RemoteDesktopShareWatcherControl
			//
			this.AutoScroll = true;
			this.Controls.Add(this.panel1);
			this.Name = "RemoteDesktopShareWatcherControl";
			this.Size = new System.Drawing.Size(280, 200);
			this.Resize += new System.EventHandler(this.RemoteDesktopShareWatcherControl_Resize);
			this.ResumeLayout(false);

		}

		public bool ScaleToWindow 
		{
			get 
			{
				return bScaleToWindow; 
			}
			set 
			{
				bScaleToWindow = value; 
				// Layout touches panel1, so this setter belongs on the UI thread.
				UpdateScaleToWindowSettings(); 
				Invalidate(true); 
			}
		}

		private void UpdateScaleToWindowSettings()
		{
			if (!ScaleToWindow) 
			{
				panel1.Dock = DockStyle.None;
				panel1.Anchor = AnchorStyles.Left | AnchorStyles.Top; 
				// The panel takes the image size but is at least the client size less 2 in each
				// dimension: a 1920x1080 image in an 800x600 client gives a 1920x1080 panel with
				// scrollbars, and a 400x300 image gives 798x598.
				Size panelSize = latestImageSize; 
				if (panelSize.Width < ClientSize.Width)
					panelSize.Width = ClientSize.Width - 2; 
				if (panelSize.Height < ClientSize.Height)
					panelSize.Height = ClientSize.Height - 2; 
				panel1.ClientSize = panelSize; 
			}
			else 
			{
				panel1.Dock = DockStyle.Fill;
			}
		}

		/// <summary>
		/// Background erase is skipped; panel1_Paint fills the area outside the image with light
		/// gray.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}

		private void panel1_Paint(object sender, PaintEventArgs e)
		{
			lock (syncRoot)
			{
				if (latestImage != null) 
				{
					if (bScaleToWindow) 
					{
						int xOffset = 0; 
						int yOffset = 0; 

						Size imageSize = new Size();
                        // Example: a 1600x900 image (1.78) in an 800x600 panel (1.33) takes the
                        // first branch, giving 800x450 at yOffset 75, with gray bars above and
                        // below.
                        double imageAspect = (double)latestImageSize.Width / (double)latestImageSize.Height;
                        double clientAspect = (double)panel1.ClientSize.Width / (double)panel1.ClientSize.Height;

						if (imageAspect > clientAspect)
						{
							imageSize.Width = panel1.ClientSize.Width; 
							imageSize.Height = (int)(imageSize.Width / imageAspect); 
							
							yOffset = panel1.ClientSize.Height / 2 - imageSize.Height / 2;
							using (Brush lightGrayBrush = new SolidBrush(Color.LightGray))
							{
								e.Graphics.FillRectangle(lightGrayBrush, 0, 0, panel1.ClientSize.Width, yOffset); 
								e.Graphics.FillRectangle(lightGrayBrush, 0, yOffset + imageSize.Height, panel1.ClientSize.Width, yOffset + 1);
							}
						}
						else
						{
							imageSize.Height = panel1.ClientSize.Height; 
							imageSize.Width = (int)(imageSize.Height * imageAspect);  

							xOffset = panel1.ClientSize.Width / 2 - imageSize.Width / 2;
							using (Brush lightGrayBrush = new SolidBrush(Color.LightGray))
							{
								e.Graphics.FillRectangle(lightGrayBrush, 0, 0, xOffset, panel1.ClientSize.Height); 
								e.Graphics.FillRectangle(lightGrayBrush, xOffset + imageSize.Width, 0, xOffset + 1, panel1.ClientSize.Height);
							}

						}

                        e.Graphics.DrawImage(latestImage, xOffset, yOffset, imageSize.Width, imageSize.Height);
                    }
					else 
					{
						e.Graphics.DrawImageUnscaled(latestImage, 0, 0); 

						using (Brush lightGrayBrush = new SolidBrush(Color.LightGray))
						{
							// Light gray covers the panel right of and below the image.
							e.Graphics.FillRectangle(lightGrayBrush, latestImageSize.Width, 0, panel1.Size.Width - latestImageSize.Width, panel1.Size.Height); 
							e.Graphics.FillRectangle(lightGrayBrush, 0, latestImageSize.Height, panel1.Size.Width, panel1.Size.Height - latestImageSize.Height); 
						}
					}
				}
			}

		}

		private void RemoteDesktopShareWatcherControl_Resize(object sender, System.EventArgs e)
		{
			// The worker also posts here through BeginInvoke, so layout after a new image and
			// after a resize take one path.
			UpdateScaleToWindowSettings(); 
			Invalidate(true); 
		}
	}
}
