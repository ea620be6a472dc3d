/*
 * Dialog that searches the network for desktop share hosts and lets the user pick one and enter
 * its password. StartSearch sends search requests for the share endpoint type. Answers arrive on
 * another thread and are moved to the UI thread with BeginInvoke, where repeats are dropped by
 * session ID. After the dialog closes with OK, the caller reads SelectedRemoteDesktopShare and
 * PasswordHash, which hashes the typed password the same way the share does. Closing disposes the
 * searcher.
 */
using System;
using System.Windows.Forms;

using BradeRix.Discovery;
using BradeRix.P2P;

namespace SolneLio.DesktopSharing.UI
{
	/// <summary>
	/// Lists the desktop shares that discovery finds on the network and asks for the password of
	/// the one picked.
	/// </summary>
	public class FindRemoteDesktopShareForm : System.Windows.Forms.Form
	{
		private RemotingPlatformBase platform;
		private RemotingEndPointSearcher searcher;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListBox listBoxShares;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Button buttonConnect;
		private System.Windows.Forms.Button buttonCancel;

		private System.ComponentModel.Container components = null;

		public FindRemoteDesktopShareForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Must be called before StartSearch, which takes its searcher from this platform.
		/// </summary>
		public void SetRemotingPlatformBase(RemotingPlatformBase platform)
		{
			this.platform = platform;
		}

		public void StartSearch()
		{
			// Results are handed to the UI thread through the window handle, so it must exist
			// before the first answer can come in.
			if (!IsHandleCreated)
			{
				CreateHandle();
			}
			searcher = platform.GetEndPointSearcher(new NetworkEndPointSearch(DesktopShareHostNetworkInfo.NetworkEndPointType));
			searcher.EndPointsFound += new RemotingEndPointSearchResultReceived(searcher_EndPointsFound);
			// More than one request goes out, so one host can answer several times.
			searcher.SendMultipleSearchRequest(3, 1000);
		}

		public DesktopShareHostNetworkInfo SelectedRemoteDesktopShare
		{
			get
			{
				ShareListItem item = (ShareListItem) listBoxShares.SelectedItem;
				if (item != null)
				{
					return item.NetworkInfo;
				}
				return null;
			}
		}

		public string PasswordHash
		{
			// Hashed on every read; an empty box gives null, which matches a share created with an
			// empty password.
			get { return RemoteDesktopShare.HashPassword(textBoxPassword.Text); }
		}

		/// <summary>
		/// Raised on a remoting thread, once for each host that answers each request.
		/// </summary>
		private void searcher_EndPointsFound(NetworkEndPointInfo[] endPoints)
		{
			BeginInvoke(new RemotingEndPointSearchResultReceived(AddShares), new object[] { endPoints });
		}

		private void AddShares(NetworkEndPointInfo[] endPoints)
		{
			foreach (NetworkEndPointInfo endPoint in endPoints)
			{
				DesktopShareHostNetworkInfo networkInfo = endPoint as DesktopShareHostNetworkInfo;
				// The type check drops other endpoint kinds, and IsListed drops a host already
				// shown from an earlier answer.
				if (networkInfo != null && !IsListed(networkInfo))
				{
					listBoxShares.Items.Add(new ShareListItem(networkInfo));
				}
			}
		}

		private bool IsListed(DesktopShareHostNetworkInfo networkInfo)
		{
			foreach (ShareListItem item in listBoxShares.Items)
			{
				// Matched by session ID, which is a fresh GUID for each share, so two shares on
				// one machine both stay listed.
				if (item.NetworkInfo.SessionID == networkInfo.SessionID)
				{
					return true;
				}
			}
			return false;
		}

		private class ShareListItem
		{
			public DesktopShareHostNetworkInfo NetworkInfo;

			public ShareListItem(DesktopShareHostNetworkInfo networkInfo)
			{
				NetworkInfo = networkInfo;
			}

			public override string ToString()
			{
				// Example: session Demo on host PC1 shows as Demo (PC1).
				return NetworkInfo.SessionName + " (" + NetworkInfo.MachineName + ")";
			}
		}

		private void listBoxShares_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Connect stays disabled until a share is chosen, so OK always comes with a selection.
			buttonConnect.Enabled = listBoxShares.SelectedItem != null;
		}

		protected override void OnClosed(EventArgs e)
		{
			if (searcher != null)
			{
				// Disposed on close so the search does not outlive the dialog.
				searcher.Dispose();
				searcher = null;
			}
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
			this.label1 = new System.Windows.Forms.Label();
			this.listBoxShares = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.buttonConnect = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(304, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Desktop shares found on the network";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// listBoxShares
			// 
			this.listBoxShares.HorizontalScrollbar = true;
			this.listBoxShares.IntegralHeight = false;
			this.listBoxShares.Location = new System.Drawing.Point(16, 32);
			this.listBoxShares.Name = "listBoxShares";
			this.listBoxShares.Size = new System.Drawing.Size(304, 120);
			this.listBoxShares.TabIndex = 1;
			this.listBoxShares.SelectedIndexChanged += new System.EventHandler(this.listBoxShares_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 160);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(72, 23);
			this.label2.TabIndex = 2;
			this.label2.Text = "Password";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(88, 160);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size(232, 20);
			this.textBoxPassword.TabIndex = 3;
			this.textBoxPassword.Text = "";
			// 
			// buttonConnect
			// 
			this.buttonConnect.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonConnect.Enabled = false;
			this.buttonConnect.Location = new System.Drawing.Point(160, 192);
			this.buttonConnect.Name = "buttonConnect";
			this.buttonConnect.Size = new System.Drawing.Size(72, 23);
			this.buttonConnect.TabIndex = 4;
			this.buttonConnect.Text = "Connect";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(248, 192);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(72, 23);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "Cancel";
			// 
			// FindRemoteDesktopShareForm
			// 
			this.AcceptButton = this.buttonConnect;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(336, 230);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonConnect);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.listBoxShares);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FindRemoteDesktopShareForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Connect to Remote Desktop";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
