/*
 * Checks the state the program is in once started: the main window shows the trial title and the
 * buy-now control, sharing can start but there is nothing to stop, remoting custom errors are off,
 * a platform is set and the web listener has an http address.
 */
using System.Linq;
using System.Runtime.Remoting;
using System.Windows.Forms;

using FenroTix.UI;
using SolneLio.DesktopSharing;
using Xunit;

namespace SolneLioDesktopSharing.Tests
{
	public class StartTests
	{
		[Fact]
		public void MainOpensTheTrialWindowWithRemotingAndTheWebShareListenerStarted()
		{
			Form form = TheProgram.MainForm;

			TheProgram.OnUi(() =>
			{
				Assert.Equal("SolneLio Desktop Sharing (trial version)", form.Text);
				Assert.True(form.Controls.OfType<BuyNowControl>().Single().Visible);
				Assert.True(form.Controls.Find("buttonShareDesktop", true).Single().Enabled);
				Assert.False(form.Controls.Find("buttonStopSharing", true).Single().Enabled);
			});
			Assert.Equal(CustomErrorsModes.Off, RemotingConfiguration.CustomErrorsMode);
			Assert.NotNull(AppState.Platform);
			Assert.StartsWith("http://", HttpListener.ChannelUri);
		}
	}
}
