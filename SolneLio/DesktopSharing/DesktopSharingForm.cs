/*
 * Main window of a desktop sharing application: it lets the user share the whole desktop or one
 * window, connect to a remote share, and handle trial licensing. Main configures remoting and runs
 * the form. The constructor restores AppState, builds the designer controls, adds the trial
 * controls in code, and then sets the trial UI. Each menu item and its matching button call one
 * shared Process or Perform method, so both entry points behave the same. Started shares are kept
 * as list items so the stop and properties actions can find them later. Purchase and activation
 * re-run the trial check so the window reflects the new license.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using SolneLio.DesktopSharing.UI;
using System.Runtime.Remoting;

using FenroTix.UI;

namespace SolneLio.DesktopSharing
{
	/// <summary>
	/// Summary description for DesktopSharingForm.
	/// </summary>
	public class DesktopSharingForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Docked to the bottom and shown in both trial states; null until AddTrialControls runs.
		/// </summary>
		private FenroTix.UI.BuyNowControl buyNowControl;
		/// <summary>
		/// Fills the client area in place of panel1 only once the trial has expired; null until
		/// AddTrialControls runs.
		/// </summary>
		private SolneLio.UI.TrialExpiredControl expiredControl;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItemHelpAbout;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItemHelpBuyNow;
		private System.Windows.Forms.MenuItem menuItemHelpActivate;
		private System.Windows.Forms.MenuItem menuItemHelpCheckForUpdates;
		private System.Windows.Forms.MenuItem menuItemHelpHomePage;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItemOptionsShare;
		private System.Windows.Forms.MenuItem menuItemOptionsConnect;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItemHelpFAQ;
		/// <summary>
		/// Enabled and disabled by the trial check together with menuItemOptionsShare, so both ways
		/// to share the desktop agree.
		/// </summary>
		private System.Windows.Forms.Button buttonShareDesktop;
		private System.Windows.Forms.Button buttonConnect;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button buttonStopSharing;
		/// <summary>
		/// Holds SharedWindowListItem objects only, one per share started from this form.
		/// </summary>
		private System.Windows.Forms.ListBox listBoxSharedWindows;
		private System.Windows.Forms.MenuItem menuItemOptionsShareWindow;
		private System.Windows.Forms.Button buttonShareWindow;
		/// <summary>
		/// The designer creates this item hidden, with a Ctrl+F2 shortcut assigned.
		/// </summary>
		private System.Windows.Forms.MenuItem menuItemHelpRequestLicense;
		/// <summary>
		/// Labelled "Web Share" but opens the share properties dialog; disabled until a list item
		/// is selected.
		/// </summary>
		private System.Windows.Forms.Button buttonProperties;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// AddTrialControls must run before CheckTrialAndUpdateTrialActiveControls, because the
		/// latter reads buyNowControl and expiredControl, which stay null until they are created
		/// here.
		/// </summary>
		public DesktopSharingForm()
		{

			// Restore global state
			AppState.Initialize();

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			AddTrialControls();
			CheckTrialAndUpdateTrialActiveControls();
		}


		/// <summary>
		/// Sets the UI for one of three states. Full version: no purchase UI and the panel fills
		/// the window. Active trial: the buy-now strip shows and the panel shrinks above it.
		/// Expired trial: the expired control replaces the panel and desktop sharing is disabled.
		/// Call it again whenever the license may have changed.
		/// </summary>
		private void CheckTrialAndUpdateTrialActiveControls()
		{
			// Runs before any of the AppSettings trial flags below are read.
			AppSettings.CheckTrialStatus();

			// A full version returns from this branch early, so none of the trial handling below
			// applies to it.
			if (AppSettings.IsTrialVersion == false)
			{
				// We are not in trial
				menuItemHelpBuyNow.Visible = false;
				menuItemHelpActivate.Visible = false;
				buyNowControl.Visible = false;
				expiredControl.Visible = false;
				panel1.Visible = true;
				// The panel is anchored on all sides, so its height is set here to match the
				// client area the buy-now strip no longer takes.
				panel1.Height = ClientSize.Height;
				// A licensed copy shows the bare application name with no trial suffix.
				Text = AppSettings.ApplicationName;
				menuItemOptionsShare.Enabled = true;
				buttonShareDesktop.Enabled = true;
				return;
			}
			if (AppSettings.IsTrialExpired == false)
			{
				// We are in trial - but trial has not expired
				if (AppSettings.DaysRemainingInTrial != -1)
				{
					// For example, with 12 days left the title ends in " (12 days remaining)".
					Text = AppSettings.ApplicationName + " (" + AppSettings.DaysRemainingInTrial + " days remaining)";
				}
				else
				{
					// Reached when DaysRemainingInTrial is -1, so no day count is shown.
					Text = AppSettings.ApplicationName + " (trial version)";
				}
			}
			else
			{
				// We are in trial and trial has expired
				Text = AppSettings.ApplicationName + " (trial expired)";
			}

			// Either in trial or trial expired
			menuItemHelpBuyNow.Visible = true;
			menuItemHelpActivate.Visible = true;
			// The purchase menu items and the strip show whether or not the trial has expired.
			buyNowControl.Visible = true;

			if (AppSettings.IsTrialExpired == true)
			{
				// The docked Fill control takes the area panel1 would use, so panel1 is hidden
				// along with the sharing controls inside it.
				expiredControl.Visible = true;
				panel1.Visible = false;
				menuItemOptionsShare.Enabled = false;
				// Only whole-desktop sharing is disabled here. Connecting and the window-share
				// button stay enabled, and ProcessShareWindow turns down trials on its own.
				buttonShareDesktop.Enabled = false;
			}
			else
			{
				expiredControl.Visible = false;
				panel1.Visible = true;
				// Keeps the panel clear of the bottom-docked buy-now strip. With the designer
				// client height of 289 and the strip's 80, the panel gets 209.
				panel1.Height = ClientSize.Height - buyNowControl.Height;
				menuItemOptionsShare.Enabled = true;
				// Re-enables sharing in case an earlier call ran in the expired state.
				buttonShareDesktop.Enabled = true;
			}
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer container is disposed only on an explicit Dispose, not from the
			// finalizer path.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			// The base form disposes its own resources in both cases.
			base.Dispose( disposing );
		}

		/// <summary>
		/// These controls are created in code rather than by the designer. Their Location values
		/// are superseded once Dock is set; only buyNowControl's 80-pixel height survives docking.
		/// </summary>
		private void AddTrialControls()
		{
			buyNowControl = new FenroTix.UI.BuyNowControl();
			buyNowControl.Dock = DockStyle.Bottom;
			buyNowControl.Location = new System.Drawing.Point(0, 121);
			buyNowControl.Name = "buyNowControl";
			buyNowControl.Size = new System.Drawing.Size(536, 80);
			// Added to the form itself rather than to panel1, so hiding panel1 does not hide the
			// strip.
			base.Controls.Add(buyNowControl);

			expiredControl = new SolneLio.UI.TrialExpiredControl();
			expiredControl.Location = new System.Drawing.Point(160, 104);
			expiredControl.Name = "expiredControl";
			expiredControl.Size = new System.Drawing.Size(224, 80);
			expiredControl.TabIndex = 5;
			base.Controls.Add(expiredControl);

			// The name is passed in before the control can be shown, so the expired screen can
			// include it.
			expiredControl.SetApplicationName(AppSettings.ApplicationName);
			expiredControl.Visible = false;
			// Docking is set after the control is added; with Fill it takes whatever client area
			// the bottom strip leaves.
			expiredControl.Dock = DockStyle.Fill;

			// The handlers go on the control's inner button and link, so they reach the same
			// purchase and activation flows as the Help menu.
			buyNowControl.ButtonBuyNow.Click += new EventHandler(ButtonBuyNow_Click);
			// "Already bought" leads to manual activation, the same as Help > Activate manually.
			buyNowControl.LinkLabelAlreadyBought.LinkClicked += new LinkLabelLinkClickedEventHandler(LinkLabelAlreadyBought_LinkClicked);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DesktopSharingForm));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItemOptionsShare = new System.Windows.Forms.MenuItem();
            this.menuItemOptionsShareWindow = new System.Windows.Forms.MenuItem();
            this.menuItemOptionsConnect = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItemHelpFAQ = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItemHelpBuyNow = new System.Windows.Forms.MenuItem();
            this.menuItemHelpActivate = new System.Windows.Forms.MenuItem();
            this.menuItemHelpCheckForUpdates = new System.Windows.Forms.MenuItem();
            this.menuItemHelpHomePage = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItemHelpAbout = new System.Windows.Forms.MenuItem();
            this.menuItemHelpRequestLicense = new System.Windows.Forms.MenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonProperties = new System.Windows.Forms.Button();
            this.buttonShareWindow = new System.Windows.Forms.Button();
            this.buttonStopSharing = new System.Windows.Forms.Button();
            this.listBoxSharedWindows = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonConnect = new System.Windows.Forms.Button();
            this.buttonShareDesktop = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem3,
            this.menuItem1});
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 0;
            this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemOptionsShare,
            this.menuItemOptionsShareWindow,
            this.menuItemOptionsConnect});
            this.menuItem3.Text = "Options";
            // 
            // menuItemOptionsShare
            // 
            this.menuItemOptionsShare.Index = 0;
            this.menuItemOptionsShare.Text = "Share desktop...";
            this.menuItemOptionsShare.Click += new System.EventHandler(this.menuItemOptionsShare_Click);
            // 
            // menuItemOptionsShareWindow
            // 
            this.menuItemOptionsShareWindow.Index = 1;
            this.menuItemOptionsShareWindow.Text = "Share window...";
            this.menuItemOptionsShareWindow.Click += new System.EventHandler(this.menuItemOptionsShareWindow_Click);
            // 
            // menuItemOptionsConnect
            // 
            this.menuItemOptionsConnect.Index = 2;
            this.menuItemOptionsConnect.Text = "Connect to remote desktop...";
            this.menuItemOptionsConnect.Click += new System.EventHandler(this.menuItemOptionsConnect_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 1;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemHelpFAQ,
            this.menuItem4,
            this.menuItemHelpBuyNow,
            this.menuItemHelpActivate,
            this.menuItemHelpCheckForUpdates,
            this.menuItemHelpHomePage,
            this.menuItem2,
            this.menuItemHelpAbout,
            this.menuItemHelpRequestLicense});
            this.menuItem1.Text = "Help";
            // 
            // menuItemHelpFAQ
            // 
            this.menuItemHelpFAQ.Index = 0;
            this.menuItemHelpFAQ.Text = "Frequently Asked Questions...";
            this.menuItemHelpFAQ.Click += new System.EventHandler(this.menuItemHelpFAQ_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 1;
            this.menuItem4.Text = "-";
            // 
            // menuItemHelpBuyNow
            // 
            this.menuItemHelpBuyNow.Index = 2;
            this.menuItemHelpBuyNow.Text = "Buy Now...";
            this.menuItemHelpBuyNow.Click += new System.EventHandler(this.menuItemHelpBuyNow_Click);
            // 
            // menuItemHelpActivate
            // 
            this.menuItemHelpActivate.Index = 3;
            this.menuItemHelpActivate.Text = "Activate manually...";
            this.menuItemHelpActivate.Click += new System.EventHandler(this.menuItemHelpActivate_Click);
            // 
            // menuItemHelpCheckForUpdates
            // 
            this.menuItemHelpCheckForUpdates.Index = 4;
            this.menuItemHelpCheckForUpdates.Text = "Check for updates...";
            this.menuItemHelpCheckForUpdates.Click += new System.EventHandler(this.menuItemHelpCheckForUpdates_Click);
            // 
            // menuItemHelpHomePage
            // 
            this.menuItemHelpHomePage.Index = 5;
            this.menuItemHelpHomePage.Text = "Welmetia Home Page...";
            this.menuItemHelpHomePage.Click += new System.EventHandler(this.menuItemHelpHomePage_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 6;
            this.menuItem2.Text = "-";
            // 
            // menuItemHelpAbout
            // 
            this.menuItemHelpAbout.Index = 7;
            this.menuItemHelpAbout.Text = "About Welmetia SolneLio Desktop Sharing...";
            this.menuItemHelpAbout.Click += new System.EventHandler(this.menuItemHelpAbout_Click);
            // 
            // menuItemHelpRequestLicense
            // 
            this.menuItemHelpRequestLicense.Index = 8;
            this.menuItemHelpRequestLicense.Shortcut = System.Windows.Forms.Shortcut.CtrlF2;
            this.menuItemHelpRequestLicense.Text = "Request License";
            this.menuItemHelpRequestLicense.Visible = false;
            this.menuItemHelpRequestLicense.Click += new System.EventHandler(this.menuItemHelpRequestLicense_Click);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.buttonProperties);
            this.panel1.Controls.Add(this.buttonShareWindow);
            this.panel1.Controls.Add(this.buttonStopSharing);
            this.panel1.Controls.Add(this.listBoxSharedWindows);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.buttonConnect);
            this.panel1.Controls.Add(this.buttonShareDesktop);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(456, 288);
            this.panel1.TabIndex = 4;
            // 
            // buttonProperties
            // 
            this.buttonProperties.BackColor = System.Drawing.Color.White;
            this.buttonProperties.Enabled = false;
            this.buttonProperties.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonProperties.Location = new System.Drawing.Point(8, 168);
            this.buttonProperties.Name = "buttonProperties";
            this.buttonProperties.Size = new System.Drawing.Size(80, 23);
            this.buttonProperties.TabIndex = 6;
            this.buttonProperties.Text = "Web Share";
            this.buttonProperties.Click += new System.EventHandler(this.buttonProperties_Click);
            // 
            // buttonShareWindow
            // 
            this.buttonShareWindow.BackColor = System.Drawing.Color.White;
            this.buttonShareWindow.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonShareWindow.Location = new System.Drawing.Point(112, 8);
            this.buttonShareWindow.Name = "buttonShareWindow";
            this.buttonShareWindow.Size = new System.Drawing.Size(96, 23);
            this.buttonShareWindow.TabIndex = 5;
            this.buttonShareWindow.Text = "Share Window";
            this.buttonShareWindow.Click += new System.EventHandler(this.buttonShareWindow_Click);
            // 
            // buttonStopSharing
            // 
            this.buttonStopSharing.BackColor = System.Drawing.Color.White;
            this.buttonStopSharing.Enabled = false;
            this.buttonStopSharing.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonStopSharing.Location = new System.Drawing.Point(96, 168);
            this.buttonStopSharing.Name = "buttonStopSharing";
            this.buttonStopSharing.Size = new System.Drawing.Size(88, 23);
            this.buttonStopSharing.TabIndex = 4;
            this.buttonStopSharing.Text = "Stop Sharing";
            this.buttonStopSharing.Click += new System.EventHandler(this.buttonStopSharing_Click);
            // 
            // listBoxSharedWindows
            // 
            this.listBoxSharedWindows.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.listBoxSharedWindows.HorizontalScrollbar = true;
            this.listBoxSharedWindows.IntegralHeight = false;
            this.listBoxSharedWindows.Location = new System.Drawing.Point(8, 72);
            this.listBoxSharedWindows.Name = "listBoxSharedWindows";
            this.listBoxSharedWindows.Size = new System.Drawing.Size(272, 88);
            this.listBoxSharedWindows.TabIndex = 3;
            this.listBoxSharedWindows.DoubleClick += new System.EventHandler(this.listBoxSharedWindows_DoubleClick);
            this.listBoxSharedWindows.SelectedIndexChanged += new System.EventHandler(this.listBoxSharedWindows_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(8, 48);
            this.label1.Name = "label1";
            this.label1.TabIndex = 2;
            this.label1.Text = "Shared Windows";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonConnect
            // 
            this.buttonConnect.BackColor = System.Drawing.Color.White;
            this.buttonConnect.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonConnect.Location = new System.Drawing.Point(216, 8);
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new System.Drawing.Size(168, 23);
            this.buttonConnect.TabIndex = 1;
            this.buttonConnect.Text = "Connect to Remote Desktop";
            this.buttonConnect.Click += new System.EventHandler(this.buttonConnect_Click);
            // 
            // buttonShareDesktop
            // 
            this.buttonShareDesktop.BackColor = System.Drawing.Color.White;
            this.buttonShareDesktop.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonShareDesktop.Location = new System.Drawing.Point(8, 8);
            this.buttonShareDesktop.Name = "buttonShareDesktop";
            this.buttonShareDesktop.Size = new System.Drawing.Size(96, 23);
            this.buttonShareDesktop.TabIndex = 0;
            this.buttonShareDesktop.Text = "Share Desktop";
            this.buttonShareDesktop.Click += new System.EventHandler(this.buttonShareDesktop_Click);
            // 
            // DesktopSharingForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(456, 289);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu1;
            this.Name = "DesktopSharingForm";
            this.Text = "SolneLio Desktop Sharing";
            this.Load += new System.EventHandler(this.DesktopSharingForm_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		/// <summary>
		/// The main entry point for the application
		/// </summary>
		[STAThread]
		static void Main() 
		{
		    // Remoting is configured before the form is constructed, so AppState.Initialize and
		    // everything later already see the configured channels.
		    RemotingConfiguration.Configure(AppSettings.ContentBaseDirectory + @"\remoting.config");
			// Main's form is the application's main window; closing it ends Application.Run.
			Application.Run(new DesktopSharingForm());
		}

		private void menuItemHelpBuyNow_Click(object sender, System.EventArgs e)
		{
			// Shares ProcessPurchase with the buy-now strip button.
			ProcessPurchase();
		}

		private void ProcessPurchase()
		{
            // Checks that the purchase engine is installed before calling Purchase; otherwise an
            // error message is shown instead.
            if (AppSettings.FenroTixManager.CheckInstall())
            {
                AppSettings.FenroTixManager.Purchase();
				// The purchase may have changed the license, so the trial UI is refreshed right
				// away.
				CheckTrialAndUpdateTrialActiveControls();
			}
			else
			{
				// Without the engine the trial UI stays as it is.
				MessageBox.Show(this, "Unable to load fenroTix purchase engine.", "Error");
			}
		}

		private void menuItemHelpActivate_Click(object sender, System.EventArgs e)
		{
			ProcessManualActivation();
		}

		private void ProcessManualActivation()
		{
			// Gets the same manager instance that the rest of this form uses.
			FenroTix.UI.ManualActivationForm	frmManualActivation = new FenroTix.UI.ManualActivationForm();
			frmManualActivation.SetFenroTixManager(AppSettings.FenroTixManager);

			// Cancelling the dialog skips the license re-check and shows no message.
			if (frmManualActivation.ShowDialog() == DialogResult.OK)
			{
                if (AppSettings.FenroTixManager.CheckInstall())
                {
					// Re-reads the license after the dialog. If the app is still a trial
					// afterwards, the entered serial was not accepted.
					CheckTrialAndUpdateTrialActiveControls();
					if (AppSettings.IsTrialVersion == true)
					{
						// Was unable to register
						MessageBox.Show(this, "Invalid serial number.");
					}
				}
				else
				{
					// Reached when the dialog returned OK but the engine cannot be loaded
					// afterward.
					MessageBox.Show(this, "Unable to load fenroTix purchase engine.", "Error");
				}
			}
		}

		private void menuItemHelpCheckForUpdates_Click(object sender, System.EventArgs e)
		{
            if (AppSettings.FenroTixManager.CheckInstall())
            {
                // This method also checks the install first, but it does not refresh the trial UI.
                AppSettings.FenroTixManager.CheckForUpdate();
			}
			else
			{
				MessageBox.Show(this, "Unable to load fenroTix engine.", "Error");
			}
		}

		private void ButtonBuyNow_Click(object sender, EventArgs e)
		{
			// The strip's Buy Now button goes to the same flow as the Help menu item.
			ProcessPurchase();
        }

		private void LinkLabelAlreadyBought_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			ProcessManualActivation();
		}

		private void menuItemHelpFAQ_Click(object sender, System.EventArgs e)
		{
			// The FAQ page is read from the Help folder under the content directory.
			Help.ShowHelp(this, AppSettings.ContentBaseDirectory + @"\Help\FAQ.htm");
        }

		private void menuItemHelpHomePage_Click(object sender, System.EventArgs e)
		{
			// The home page value goes to Help.ShowHelp as its target.
			Help.ShowHelp(this, AppSettings.HomePage);
		}

		private void menuItemHelpAbout_Click(object sender, System.EventArgs e)
		{
			Welmetia.UI.HelpAboutForm.Show(this, "Welmetia", "Welmetia, L.L.C.", AppSettings.ApplicationName, AppSettings.Version, AppSettings.CopyrightYear, DateTime.UtcNow.Year.ToString(), AppSettings.FenroTixManager.SerialNumber, AppSettings.IsTrialVersion);
		}

		private void DesktopSharingForm_Load(object sender, System.EventArgs e)
		{

		}

		private void menuItemOptionsConnect_Click(object sender, System.EventArgs e)
		{
			ProcessConnect();
		}

		private void ProcessConnect()
		{
			// Both the Connect button and the Options menu item end up here.
			FindRemoteDesktopShareForm frm = new FindRemoteDesktopShareForm();
			// Uses the platform that AppState.Initialize prepared in the constructor.
			frm.SetRemotingPlatformBase(AppState.Platform);
			// The search starts before the dialog opens, so results can come in while the user is
			// looking at it.
			frm.StartSearch();
			if (frm.ShowDialog() == DialogResult.OK)
			{
				// User selected a share
				RemoteWindowForm.StartRemoteWindow(frm.SelectedRemoteDesktopShare, frm.PasswordHash);
			}
			// Disposed whether or not a share was chosen.
			frm.Dispose();
		}

		private void menuItemOptionsShare_Click(object sender, System.EventArgs e)
		{
			ProcessShare();
		}

		private void ProcessShare()
		{
			// Menu and button both come here.
			ShareWindowForm		frm = new ShareWindowForm();
			if (frm.ShowDialog(this) == DialogResult.OK)
			{
				// A desktop share is always named after the current Windows user, and only the
				// password comes from the dialog.
				RemoteDesktopShare	desktopShare = DesktopShareManager.ShareDesktop(Environment.UserName + "'s Desktop", frm.Password);
				// The new share is wrapped and listed so Stop Sharing and properties can reach it.
				listBoxSharedWindows.Items.Add(new SharedWindowListItem(desktopShare));
			}
			// Disposed on both OK and cancel.
			frm.Dispose();
		}

		private void ProcessShareWindow()
		{
			// This blocks any trial, even an unexpired one. Whole-desktop sharing is disabled only
			// after expiry.
			if (AppSettings.IsTrialVersion)
			{
				// No dialog opens and nothing is added to the list.
				MessageBox.Show(this, "The ability to share individual windows is only available in the full version.", "Trial Version");
			}
			else
			{
				ShareOneWindowForm		frm = new ShareOneWindowForm();
				if (frm.ShowDialog(this) == DialogResult.OK)
				{
					// The window, session name and password all come from the dialog, unlike a
					// desktop share.
					RemoteDesktopShare	desktopShare = DesktopShareManager.ShareWindow(frm.SelectedWindow, frm.SessionName, frm.Password);
					listBoxSharedWindows.Items.Add(new SharedWindowListItem(desktopShare));
				}
				// Disposed on both outcomes; it is only created on the full-version path.
				frm.Dispose();
			}
		}

		/// <summary>
		/// Wraps a share for the list box, which calls ToString to get the display text. A null
		/// share shows as "UNKNOWN".
		/// </summary>
		private class SharedWindowListItem
		{
			/// <summary>
			/// Read back by the stop and properties actions after casting SelectedItem.
			/// </summary>
			public RemoteDesktopShare	RemoteDesktopShare;

			public SharedWindowListItem(RemoteDesktopShare desktopShare)
			{
				RemoteDesktopShare = desktopShare;
			}

			public override string ToString()
			{
				if (RemoteDesktopShare != null)
				{
					// The list shows the share's session name. For a desktop share, that is the
					// name passed to ShareDesktop.
					return RemoteDesktopShare.NetworkInfo.SessionName;
				}
				else
				{
					return "UNKNOWN";
				}
			}
		}

		private void buttonShareDesktop_Click(object sender, System.EventArgs e)
		{
			ProcessShare();
		}

		private void buttonConnect_Click(object sender, System.EventArgs e)
		{
			ProcessConnect();
		}

		/// <summary>
		/// Both buttons act on the selected item, so they are enabled only while something is
		/// selected.
		/// </summary>
		private void listBoxSharedWindows_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// SelectedItem is null when nothing is selected, including after the selected item is
			// removed.
			if (listBoxSharedWindows.SelectedItem != null)
			{
				buttonStopSharing.Enabled = true;
                buttonProperties.Enabled = true;
            }
			else
			{
				buttonStopSharing.Enabled = false;
                buttonProperties.Enabled = false;
            }
        }

		private void buttonStopSharing_Click(object sender, System.EventArgs e)
		{
			// The cast holds because only SharedWindowListItem objects are ever added to this
			// list.
			SharedWindowListItem	sharedWindow = (SharedWindowListItem) listBoxSharedWindows.SelectedItem;
			if (sharedWindow != null)
			{
				// The share is stopped before its list entry is dropped, so no listed entry refers
				// to a stopped share.
				DesktopShareManager.StopSharing(sharedWindow.RemoteDesktopShare);
				// Removing the item clears the selection from the list.
				listBoxSharedWindows.Items.Remove(sharedWindow);
			}
		}

		private void menuItemOptionsShareWindow_Click(object sender, System.EventArgs e)
		{
			ProcessShareWindow();
		}

		private void buttonShareWindow_Click(object sender, System.EventArgs e)
		{
			// Same as the Options menu item, including the trial check.
			ProcessShareWindow();
		}

		private void menuItemHelpRequestLicense_Click(object sender, System.EventArgs e)
		{
			FenroTix.UI.LicenseRequestForm	frm = new FenroTix.UI.LicenseRequestForm();
			// The license request dialog gets the application name and its unique ID.
			frm.SetInfo(AppSettings.ApplicationName, AppSettings.ApplicationUniqueID);
			frm.ShowDialog(this);
        }

		private void buttonProperties_Click(object sender, EventArgs e)
		{
			// The button and a double-click both lead to the same properties dialog.
			PerformShowProperties();
		}

        private void PerformShowProperties()
        {
            // Null when nothing is selected, for example after a double-click on empty list space.
            SharedWindowListItem sharedWindow = (SharedWindowListItem)listBoxSharedWindows.SelectedItem;
            if (sharedWindow != null)
            {
                SharePropertiesForm frm = new SharePropertiesForm();
                // The dialog receives the share held by the selected list item.
                frm.SetRemoteDesktopShare(sharedWindow.RemoteDesktopShare);
                frm.ShowDialog(this);
                // Disposed once the modal dialog closes.
                frm.Dispose();
            }
        }

		private void listBoxSharedWindows_DoubleClick(object sender, EventArgs e)
		{
			// Opens properties for the item under the current selection.
			PerformShowProperties();
		}


	}
}
