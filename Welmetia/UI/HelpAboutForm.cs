/*
 * About box filled in and shown in one static call. Show builds a fresh form, writes the caller's
 * strings into its labels and blocks in ShowDialog until the user closes it. The form is then
 * disposed, so nothing outlives the call. The single OK button serves as both the accept and the
 * cancel button, so Enter and Escape both close the box.
 */
using System;
using System.Windows.Forms;

namespace Welmetia.UI
{
	/// <summary>
	/// The about box of the company's programs.
	/// </summary>
	public class HelpAboutForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelProduct;
		private System.Windows.Forms.Label labelVersion;
		private System.Windows.Forms.Label labelCopyright;
		private System.Windows.Forms.Label labelLicense;
		private System.Windows.Forms.Button buttonOK;

		private System.ComponentModel.Container components = null;

		public HelpAboutForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the about box modally over the owner.
		/// </summary>
		public static void Show(IWin32Window owner, string companyShortName, string companyName, string productName, string version, string copyrightStartYear, string copyrightEndYear, string serialNumber, bool isTrial)
		{
			// The using block disposes the form once ShowDialog returns, so each call builds and
			// frees its own instance.
			using (HelpAboutForm frm = new HelpAboutForm())
			{
				frm.Text = "About " + companyShortName + " " + productName;
				frm.labelProduct.Text = productName;
				frm.labelVersion.Text = "Version " + version;
				frm.labelCopyright.Text = "Copyright (c) " + copyrightStartYear + "-" + copyrightEndYear + " " + companyName;
				// For a trial the serial number is never shown, even if one is passed.
				if (isTrial)
				{
					frm.labelLicense.Text = "Trial version";
				}
				else
				{
					frm.labelLicense.Text = "Serial number: " + serialNumber;
				}
				frm.ShowDialog(owner);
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
			this.labelProduct = new System.Windows.Forms.Label();
			this.labelVersion = new System.Windows.Forms.Label();
			this.labelCopyright = new System.Windows.Forms.Label();
			this.labelLicense = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelProduct
			// 
			this.labelProduct.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelProduct.Location = new System.Drawing.Point(16, 16);
			this.labelProduct.Name = "labelProduct";
			this.labelProduct.Size = new System.Drawing.Size(304, 23);
			this.labelProduct.TabIndex = 0;
			// 
			// labelVersion
			// 
			this.labelVersion.Location = new System.Drawing.Point(16, 44);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(304, 16);
			this.labelVersion.TabIndex = 1;
			// 
			// labelCopyright
			// 
			this.labelCopyright.Location = new System.Drawing.Point(16, 64);
			this.labelCopyright.Name = "labelCopyright";
			this.labelCopyright.Size = new System.Drawing.Size(304, 16);
			this.labelCopyright.TabIndex = 2;
			// 
			// labelLicense
			// 
			this.labelLicense.Location = new System.Drawing.Point(16, 84);
			this.labelLicense.Name = "labelLicense";
			this.labelLicense.Size = new System.Drawing.Size(304, 16);
			this.labelLicense.TabIndex = 3;
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(240, 112);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(80, 23);
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "OK";
			// 
			// HelpAboutForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonOK;
			this.ClientSize = new System.Drawing.Size(336, 150);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.labelLicense);
			this.Controls.Add(this.labelCopyright);
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.labelProduct);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "HelpAboutForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);

		}
		#endregion
	}
}
