/*
 * Tests that the trial build stays a trial: buying, checking for updates and activating a serial
 * all leave IsTrialVersion set, Share Window only shows a Trial Version message, and the window
 * picker lists titled windows. Forms are created and used through OnUi so they belong to the UI
 * thread.
 */
using System.Linq;
using System.Windows.Forms;

using FenroTix.UI;
using SolneLio.DesktopSharing;
using SolneLio.DesktopSharing.UI;
using Xunit;

namespace SolneLioDesktopSharing.Tests
{
	public class TrialTests
	{
		[Fact]
		public void BuyNowAndTheUpdateCheckRunTheEngineWhichLeavesTheTrialUnpaid()
		{
			TheProgram.Start();
			Form form = TheProgram.MainForm;

			// Purchase returns false here, and the clicks below must then not turn the trial into
			// a paid one.
			Assert.False(AppSettings.FenroTixManager.Purchase());
			TheProgram.OnUi(() =>
			{
				TheProgram.MenuItem("Buy Now...").PerformClick();
				form.Controls.OfType<BuyNowControl>().Single().ButtonBuyNow.PerformClick();
				TheProgram.MenuItem("Check for updates...").PerformClick();
			});

			Assert.True(AppSettings.IsTrialVersion);
			Assert.Equal("SolneLio Desktop Sharing (trial version)", TheProgram.OnUi(() => form.Text));
		}

		[Theory]
		[InlineData("ABCD-EFGH-1234")]
		[InlineData("")]
		public void AManuallyActivatedSerialIsStoredButRefusedAndTheTrialStays(string serial)
		{
			TheProgram.Start();
			ManualActivationForm activation = TheProgram.OnUi(() => new ManualActivationForm());
			TheProgram.OnUi(() =>
			{
				activation.SetFenroTixManager(AppSettings.FenroTixManager);
				activation.Show();
				activation.Controls.Find("textBoxSerialNumber", true).Single().Text = serial;
				((Button) activation.Controls.Find("buttonActivate", true).Single()).PerformClick();
			});

			// The form reports OK even though the serial is refused; only Validate and
			// CheckTrialStatus decide the trial state.
			Assert.Equal(DialogResult.OK, activation.DialogResult);
			Assert.Equal(serial, AppSettings.FenroTixManager.SerialNumber);
			Assert.False(AppSettings.FenroTixManager.Validate());
			AppSettings.CheckTrialStatus();
			Assert.True(AppSettings.IsTrialVersion);
		}

		[Fact]
		public void ShareWindowInTheTrialOnlySaysItIsForTheFullVersion()
		{
			TheProgram.Start();
			TheProgram.Post(() => ((Button) TheProgram.MainForm.Controls.Find("buttonShareWindow", true).Single()).PerformClick());

			Form message = TheProgram.WaitForForm(form => form.Text == "Trial Version");
			TheProgram.OnUi(() => message.Close());

			// No picker may open and no window may be added to the shared list.
			Assert.Empty(Application.OpenForms.OfType<ShareOneWindowForm>());
			Assert.Empty(((ListBox) TheProgram.MainForm.Controls.Find("listBoxSharedWindows", true).Single()).Items);
		}

		[Fact]
		public void TheWindowPickerListsTheVisibleTitledWindows()
		{
			TheProgram.Start();
			ShareOneWindowForm picker = TheProgram.OnUi(() => new ShareOneWindowForm());
			try
			{
				ListBox windows = (ListBox) picker.Controls.Find("listBoxWindows", true).Single();
				string[] titles = TheProgram.OnUi(() => windows.Items.Cast<object>().Select(item => item.ToString()).ToArray());
				Assert.Contains("SolneLio Desktop Sharing (trial version)", titles);

				// Selecting the first entry must give a window handle other than zero.
				TheProgram.OnUi(() => windows.SelectedIndex = 0);
				Assert.NotEqual(System.IntPtr.Zero, picker.SelectedWindow);
			}
			finally
			{
				TheProgram.OnUi(() => picker.Dispose());
			}
		}
	}
}
