/*
 * Shows read-only text that a user sends to request a license, built by SetInfo from the
 * application name, its ID and this machine's fingerprint.
 */
using System;
using System.Windows.Forms;

namespace FenroTix.UI
{
	public class LicenseRequestForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxEmailContent;
		private System.Windows.Forms.Button buttonClose;

		private System.ComponentModel.Container components = null;

		public LicenseRequestForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Call this before showing the form, or the box stays empty. The Computer ID is the value
		/// ValidateCustomLicense recomputes, so a key issued from it only works on this machine,
		/// and the CRLF separators are needed for line breaks in the multiline TextBox.
		/// </summary>
		public void SetInfo(string appName, string appUniqueID)
		{
			string cID = CustomLicense.GetMachineFingerprint();

			this.textBoxEmailContent.Text = "LICENSE REQUEST\r\n" +
				"Application: " + appName +
				"\r\nApplication ID: " + appUniqueID +
				"\r\nComputer ID: " + cID +
				"\r\n";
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
			this.textBoxEmailContent = new System.Windows.Forms.TextBox();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(344, 40);
			this.label1.TabIndex = 0;
			this.label1.Text = "To request a license, send the following information in an email to \'info@vendor" +
				".example\'.";
			// 
			// textBoxEmailContent
			// 
			this.textBoxEmailContent.BackColor = System.Drawing.Color.White;
			this.textBoxEmailContent.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.textBoxEmailContent.Location = new System.Drawing.Point(16, 56);
			this.textBoxEmailContent.Multiline = true;
			this.textBoxEmailContent.Name = "textBoxEmailContent";
			this.textBoxEmailContent.ReadOnly = true;
			this.textBoxEmailContent.Size = new System.Drawing.Size(344, 120);
			this.textBoxEmailContent.TabIndex = 1;
			this.textBoxEmailContent.Text = "";
			// 
			// buttonClose
			// 
			this.buttonClose.Location = new System.Drawing.Point(280, 184);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(80, 23);
			this.buttonClose.TabIndex = 2;
			this.buttonClose.Text = "Close";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// LicenseRequestForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(376, 222);
			this.ControlBox = false;
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.textBoxEmailContent);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "LicenseRequestForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "LicenseRequestForm";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The control box is hidden, so this button is the form's own way to close.
		/// </summary>
		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
