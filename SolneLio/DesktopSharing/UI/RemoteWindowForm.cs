using System;
using System.Windows.Forms;

namespace SolneLio.DesktopSharing.UI
{
	/// <summary>
	/// A window that watches one remote desktop share until the user closes it or the share is
	/// lost.
	/// </summary>
	public class RemoteWindowForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckBox checkBoxScaleToWindow;
		private SolneLio.DesktopSharing.RemoteDesktopShareWatcherControl watcherControl;

		private System.ComponentModel.Container components = null;

		public RemoteWindowForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Opens a window on the share and starts watching it.
		/// </summary>
		public static void StartRemoteWindow(DesktopShareHostNetworkInfo networkInfo, string passwordHash)
		{
			RemoteWindowForm frm = new RemoteWindowForm();
			frm.Text = networkInfo.SessionName + " (" + networkInfo.MachineName + ")";
			frm.Show();
			frm.watcherControl.SetRemoteDesktopShare(networkInfo, passwordHash);
		}

		/// <summary>
		/// Raised on the UI thread by the first fetch, or later on the control's worker thread, so
		/// the message and the close always go through the message queue.
		/// </summary>
		private void watcherControl_Disconnected(object sender, EventArgs e)
		{
			BeginInvoke(new EventHandler(ShowDisconnected), new object[] { sender, e });
		}

		private void ShowDisconnected(object sender, EventArgs e)
		{
			MessageBox.Show(this, "You have been disconnected from the remote desktop share.", Text);
			Close();
		}

		private void checkBoxScaleToWindow_CheckedChanged(object sender, System.EventArgs e)
		{
			watcherControl.ScaleToWindow = checkBoxScaleToWindow.Checked;
		}

		protected override void OnClosed(EventArgs e)
		{
			watcherControl.Disconnect();
			base.OnClosed(e);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.checkBoxScaleToWindow = new System.Windows.Forms.CheckBox();
			this.watcherControl = new SolneLio.DesktopSharing.RemoteDesktopShareWatcherControl();
			this.SuspendLayout();
			// 
			// checkBoxScaleToWindow
			// 
			this.checkBoxScaleToWindow.Dock = System.Windows.Forms.DockStyle.Top;
			this.checkBoxScaleToWindow.Location = new System.Drawing.Point(0, 0);
			this.checkBoxScaleToWindow.Name = "checkBoxScaleToWindow";
			this.checkBoxScaleToWindow.Size = new System.Drawing.Size(792, 24);
			this.checkBoxScaleToWindow.TabIndex = 0;
			this.checkBoxScaleToWindow.Text = "Scale to window";
			this.checkBoxScaleToWindow.CheckedChanged += new System.EventHandler(this.checkBoxScaleToWindow_CheckedChanged);
			// 
			// watcherControl
			// 
			this.watcherControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.watcherControl.Location = new System.Drawing.Point(0, 24);
			this.watcherControl.Name = "watcherControl";
			this.watcherControl.Size = new System.Drawing.Size(792, 542);
			this.watcherControl.TabIndex = 1;
			this.watcherControl.Disconnected += new System.EventHandler(this.watcherControl_Disconnected);
			// 
			// RemoteWindowForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(792, 566);
			this.Controls.Add(this.watcherControl);
			this.Controls.Add(this.checkBoxScaleToWindow);
			this.Name = "RemoteWindowForm";
			this.Text = "Remote Desktop";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
