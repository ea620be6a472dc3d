/*
 * Displays a fixed trial-expired message under a thank-you heading that the host personalises with
 * SetApplicationName.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace SolneLio.UI
{
	public class TrialExpiredControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label labelThanks;

		private System.ComponentModel.Container components = null;

		public TrialExpiredControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		/// <summary>
		/// Replaces the whole heading text, so calling this twice does not repeat the name; without
		/// a call, the heading lacks the name.
		/// </summary>
		public void SetApplicationName(string applicationName)
		{
			labelThanks.Text = "Thanks for trying out " + applicationName + "!";
		}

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

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.labelThanks = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.label1.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(40, 80);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(312, 96);
			this.label1.TabIndex = 0;
			this.label1.Text = "Your trial period has expired. Please click the \"Buy Now\" button below to unlock" +
				" the full version. If a new version is released, you will be given another val" +
				"id trial period.";
			// 
			// labelThanks
			// 
			this.labelThanks.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.labelThanks.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelThanks.Location = new System.Drawing.Point(48, 24);
			this.labelThanks.Name = "labelThanks";
			this.labelThanks.Size = new System.Drawing.Size(284, 32);
			this.labelThanks.TabIndex = 1;
			this.labelThanks.Text = "Thanks for trying out";
			this.labelThanks.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// TrialExpiredControl
			// 
			this.Controls.Add(this.labelThanks);
			this.Controls.Add(this.label1);
			this.Name = "TrialExpiredControl";
			this.Size = new System.Drawing.Size(384, 256);
			this.ResumeLayout(false);

		}
	}
}
