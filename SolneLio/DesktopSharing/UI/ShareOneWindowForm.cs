/*
 * Dialog that lists visible, titled top-level windows and collects a session name and password for
 * sharing one of them. The list is filled once, in the constructor, through the Win32 window
 * enumeration callback, so windows opened later do not appear. After OK, the caller reads
 * SelectedWindow, SessionName and Password; Password comes back as typed, not hashed.
 */
using System;
using System.Text;
using System.Windows.Forms;

using Welmetia.Win32;

namespace SolneLio.DesktopSharing.UI
{
	/// <summary>
	/// Lets the user pick one visible top-level window to share, and name and protect the share.
	/// </summary>
	public class ShareOneWindowForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListBox listBoxWindows;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBoxSessionName;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		private System.ComponentModel.Container components = null;

		public ShareOneWindowForm()
		{
			InitializeComponent();

			// Runs after InitializeComponent because AddWindow adds to the list box that it
			// creates.
			USER32.EnumWindows(new USER32.EnumWindowsProc(AddWindow), IntPtr.Zero);
		}

		/// <summary>
		/// Lists the window if it is visible and has a title; always goes on to the next one.
		/// </summary>
		private bool AddWindow(IntPtr hWnd, IntPtr lParam)
		{
			if (USER32.IsWindowVisible(hWnd))
			{
				// Titles longer than this buffer come back cut short; the capacity is passed so
				// the call stays within it.
				StringBuilder title = new StringBuilder(256);
				// Zero means the window has no title or the call failed, and such windows are left
				// out.
				if (USER32.GetWindowText(hWnd, title, title.Capacity) > 0)
				{
					listBoxWindows.Items.Add(new WindowListItem(hWnd, title.ToString()));
				}
			}
			return true;
		}

		/// <summary>
		/// IntPtr.Zero while no window is selected.
		/// </summary>
		public IntPtr SelectedWindow
		{
			get
			{
				WindowListItem item = (WindowListItem) listBoxWindows.SelectedItem;
				if (item != null)
				{
					return item.HWnd;
				}
				return IntPtr.Zero;
			}
		}

		public string SessionName
		{
			get { return textBoxSessionName.Text; }
		}

		public string Password
		{
			get { return textBoxPassword.Text; }
		}

		private void listBoxWindows_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Share stays disabled until a window is picked, so SelectedWindow is not zero after
			// OK.
			buttonOK.Enabled = listBoxWindows.SelectedItem != null;
		}

		private class WindowListItem
		{
			public IntPtr HWnd;
			public string Title;

			public WindowListItem(IntPtr hWnd, string title)
			{
				HWnd = hWnd;
				Title = title;
			}

			public override string ToString()
			{
				return Title;
			}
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
			this.listBoxWindows = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxSessionName = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(272, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Window to share";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// listBoxWindows
			// 
			this.listBoxWindows.HorizontalScrollbar = true;
			this.listBoxWindows.IntegralHeight = false;
			this.listBoxWindows.Location = new System.Drawing.Point(16, 32);
			this.listBoxWindows.Name = "listBoxWindows";
			this.listBoxWindows.Size = new System.Drawing.Size(272, 120);
			this.listBoxWindows.TabIndex = 1;
			this.listBoxWindows.SelectedIndexChanged += new System.EventHandler(this.listBoxWindows_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 160);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 23);
			this.label2.TabIndex = 2;
			this.label2.Text = "Session name";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxSessionName
			// 
			this.textBoxSessionName.Location = new System.Drawing.Point(104, 160);
			this.textBoxSessionName.Name = "textBoxSessionName";
			this.textBoxSessionName.Size = new System.Drawing.Size(184, 20);
			this.textBoxSessionName.TabIndex = 3;
			this.textBoxSessionName.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 192);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(88, 23);
			this.label3.TabIndex = 4;
			this.label3.Text = "Password";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(104, 192);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size(184, 20);
			this.textBoxPassword.TabIndex = 5;
			this.textBoxPassword.Text = "";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Enabled = false;
			this.buttonOK.Location = new System.Drawing.Point(128, 224);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(72, 23);
			this.buttonOK.TabIndex = 6;
			this.buttonOK.Text = "Share";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(216, 224);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(72, 23);
			this.buttonCancel.TabIndex = 7;
			this.buttonCancel.Text = "Cancel";
			// 
			// ShareOneWindowForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(304, 262);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.textBoxSessionName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.listBoxWindows);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ShareOneWindowForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Share Window";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
