/*
 * Dialog that shows a share's web address in a read-only box that can be copied from.
 * SetRemoteDesktopShare must be called before the dialog is shown. It needs HttpListener
 * initialized, since the address comes from the listener's channel prefix and the share's Count.
 */
using System;
using System.Windows.Forms;

namespace SolneLio.DesktopSharing.UI
{
	/// <summary>
	/// Shows where a web browser can watch a share.
	/// </summary>
	public class SharePropertiesForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxWebAddress;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button buttonClose;

		private System.ComponentModel.Container components = null;

		public SharePropertiesForm()
		{
			InitializeComponent();
		}

		public void SetRemoteDesktopShare(RemoteDesktopShare remoteDesktopShare)
		{
			// Example: a share with Count 2 shows the listener prefix followed by /2, which the
			// listener maps back to this share.
			Text = remoteDesktopShare.NetworkInfo.SessionName + " - Web Share";
			textBoxWebAddress.Text = HttpListener.GetUriForRemoteDesktopShare(remoteDesktopShare);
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
			this.textBoxWebAddress = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(336, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Web browsers can watch this share at:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxWebAddress
			// 
			this.textBoxWebAddress.Location = new System.Drawing.Point(16, 32);
			this.textBoxWebAddress.Name = "textBoxWebAddress";
			this.textBoxWebAddress.ReadOnly = true;
			this.textBoxWebAddress.Size = new System.Drawing.Size(336, 20);
			this.textBoxWebAddress.TabIndex = 1;
			this.textBoxWebAddress.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 60);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(336, 32);
			this.label2.TabIndex = 2;
			this.label2.Text = "The browser asks for a user name and password: leave the user name empty and give the share\'s password.";
			// 
			// buttonClose
			// 
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonClose.Location = new System.Drawing.Point(272, 100);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(80, 23);
			this.buttonClose.TabIndex = 3;
			this.buttonClose.Text = "Close";
			// 
			// SharePropertiesForm
			// 
			this.AcceptButton = this.buttonClose;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(368, 138);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBoxWebAddress);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SharePropertiesForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Web Share";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
