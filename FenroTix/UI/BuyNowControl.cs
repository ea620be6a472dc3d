/*
 * Shows a trial banner with a Buy Now image button and an already-bought link. It attaches no
 * click handlers itself, so the host wires ButtonBuyNow and LinkLabelAlreadyBought through the
 * exposed properties.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FenroTix.UI
{
	public class BuyNowControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Button buttonBuyNow;
		private System.Windows.Forms.Label labelTrialVersion;
		private System.Windows.Forms.Label labelTrialVersionNote;
		private System.Windows.Forms.LinkLabel linkLabelAlreadyBought;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public BuyNowControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// The image comes from the native library; if it cannot be loaded, the exception is
			// swallowed and the button simply has no image, so the control still builds.
			try
			{
				this.buttonBuyNow.Image = FenroTix.FenroTixManager.GetBuyNowImage();
			}
			catch
			{ }
		}

		public Button ButtonBuyNow
		{
			get { return buttonBuyNow; } 
		}

		public LinkLabel LinkLabelAlreadyBought
		{
			get { return linkLabelAlreadyBought; }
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonBuyNow = new System.Windows.Forms.Button();
			this.labelTrialVersion = new System.Windows.Forms.Label();
			this.labelTrialVersionNote = new System.Windows.Forms.Label();
			this.linkLabelAlreadyBought = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// buttonBuyNow
			// 
			this.buttonBuyNow.BackColor = System.Drawing.SystemColors.Control;
			this.buttonBuyNow.Cursor = System.Windows.Forms.Cursors.Hand;
			this.buttonBuyNow.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.buttonBuyNow.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonBuyNow.Location = new System.Drawing.Point(8, 4);
			this.buttonBuyNow.Name = "buttonBuyNow";
			this.buttonBuyNow.Size = new System.Drawing.Size(130, 70);
			this.buttonBuyNow.TabIndex = 12;
			// 
			// labelTrialVersion
			// 
			this.labelTrialVersion.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelTrialVersion.Location = new System.Drawing.Point(144, 8);
			this.labelTrialVersion.Name = "labelTrialVersion";
			this.labelTrialVersion.Size = new System.Drawing.Size(120, 23);
			this.labelTrialVersion.TabIndex = 13;
			this.labelTrialVersion.Text = "TRIAL VERSION:";
			this.labelTrialVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelTrialVersionNote
			// 
			this.labelTrialVersionNote.Location = new System.Drawing.Point(144, 32);
			this.labelTrialVersionNote.Name = "labelTrialVersionNote";
			this.labelTrialVersionNote.Size = new System.Drawing.Size(224, 16);
			this.labelTrialVersionNote.TabIndex = 14;
			this.labelTrialVersionNote.Text = "Click \"Buy It Now\" to unlock full version.";
			// 
			// linkLabelAlreadyBought
			// 
			this.linkLabelAlreadyBought.Location = new System.Drawing.Point(144, 56);
			this.linkLabelAlreadyBought.Name = "linkLabelAlreadyBought";
			this.linkLabelAlreadyBought.Size = new System.Drawing.Size(232, 23);
			this.linkLabelAlreadyBought.TabIndex = 15;
			this.linkLabelAlreadyBought.TabStop = true;
			this.linkLabelAlreadyBought.Text = "Did you already buy this online?";
			// 
			// BuyNowControl
			// 
			this.Controls.Add(this.linkLabelAlreadyBought);
			this.Controls.Add(this.labelTrialVersionNote);
			this.Controls.Add(this.labelTrialVersion);
			this.Controls.Add(this.buttonBuyNow);
			this.Name = "BuyNowControl";
			this.Size = new System.Drawing.Size(408, 80);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
