/*
 * Integration tests that run a share host inside the test process and exercise finding, joining
 * and watching shares. They cover the search form, discovery by a platform whose primary port is
 * busy, a remote window's unscaled drawing, the watcher control's revision handling, and refusal
 * of a wrong password. Each test starts the program, publishes through DesktopShareManager and
 * stops its shares in finally, so later tests never find them. Forms and controls are created and
 * changed inside TheProgram.OnUi.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

using BradeRix.Discovery;
using BradeRix.P2P;
using SolneLio.DesktopSharing;
using SolneLio.DesktopSharing.UI;
using Welmetia.Win32;
using Xunit;

namespace SolneLioDesktopSharing.Tests
{
	public class ConnectTests
	{
		[Fact]
		public void TheSearchListsAPublishedShareOnceNotAStoppedOneAndGivesTheHashTheHostChecks()
		{
			TheProgram.Start();
			RemoteDesktopShare published = DesktopShareManager.ShareDesktop("Published Desktop", "letmein");
			RemoteDesktopShare stopped = DesktopShareManager.ShareDesktop("Stopped Desktop", "letmein");
			// Stopped before the search begins, so the test can show that a withdrawn share is not
			// listed.
			DesktopShareManager.StopSharing(stopped);
			FindRemoteDesktopShareForm form = TheProgram.OnUi(() => new FindRemoteDesktopShareForm());
			try
			{
				// Find searches nested controls as well; Single fails unless exactly one control
				// has that name.
				ListBox list = (ListBox) form.Controls.Find("listBoxShares", true).Single();
				TheProgram.OnUi(() =>
				{
					form.SetRemotingPlatformBase(AppState.Platform);
					form.StartSearch();
				});
				// The list is read only once, after a fixed 3.5 seconds, so every answer must
				// arrive by then.
				Thread.Sleep(3500);

				string[] listed = TheProgram.OnUi(() => list.Items.Cast<object>().Select(item => item.ToString()).ToArray());
				// Assert.Single with a value needs exactly one equal entry, so the same share
				// listed twice fails. Entries read as the share name followed by the machine name
				// in parentheses.
				Assert.Single(listed, "Published Desktop (" + Environment.MachineName + ")");
				Assert.DoesNotContain(listed, name => name.StartsWith("Stopped Desktop"));

				TheProgram.OnUi(() =>
				{
					// The index comes from the snapshot taken above, so the list must not change
					// between the two UI calls.
					list.SelectedIndex = Array.IndexOf(listed, "Published Desktop (" + Environment.MachineName + ")");
					form.Controls.Find("textBoxPassword", true).Single().Text = "letmein";
				});
				DesktopShareHostNetworkInfo selected = form.SelectedRemoteDesktopShare;
				Assert.Equal(published.NetworkInfo.SessionID, selected.SessionID);
				// PasswordHash is derived from the "letmein" typed above and must match the
				// host's. A whole-desktop share answers with exactly one entry, whose window ID is
				// "0".
				WindowShareEntry entry = Assert.Single(selected.Proxy.GetWindowShareEntries(form.PasswordHash));
				Assert.Equal("0", entry.WindowID);
			}
			finally
			{
				TheProgram.OnUi(() => form.Dispose());
				DesktopShareManager.StopSharing(published);
			}
		}

		[Fact]
		public void APeerWhosePrimaryPortIsTakenStillFindsTheShares()
		{
			TheProgram.Start();
			RemoteDesktopShare published = DesktopShareManager.ShareDesktop("Found Desktop", "letmein");
			// Port 0 lets the system pick a free port, and the running listener then keeps it
			// busy.
			TcpListener taken = new TcpListener(IPAddress.Any, 0);
			taken.Start();
			try
			{
				// Set before the platform is built, for the reason given on PlatformOnTakenPort.
				PlatformOnTakenPort.TakenPort = ((IPEndPoint) taken.LocalEndpoint).Port;
				RemotingPlatformBase platform = new PlatformOnTakenPort();
				List<NetworkEndPointInfo> found = new List<NetworkEndPointInfo>();
				RemotingEndPointSearcher searcher = platform.GetEndPointSearcher(new NetworkEndPointSearch(DesktopShareHostNetworkInfo.NetworkEndPointType));
				// The handler can run on another thread, so found is locked both here and where it
				// is read.
				searcher.EndPointsFound += endPoints => { lock (found) found.AddRange(endPoints); };

				searcher.SendMultipleSearchRequest(3, 1000);

				// Passes only once the published share's own session ID is among the endpoints
				// found; other endpoint types are skipped.
				Assert.True(TheProgram.WaitFor(() => { lock (found) return found.OfType<DesktopShareHostNetworkInfo>().Any(info => info.SessionID == published.NetworkInfo.SessionID); }, 10000));
				searcher.Dispose();
			}
			finally
			{
				taken.Stop();
				DesktopShareManager.StopSharing(published);
			}
		}

		/// <summary>
		/// A platform with a fixed primary port, which the base constructor reads before any
		/// constructor of this class runs.
		/// </summary>
		private class PlatformOnTakenPort : RemotingPlatformBase
		{
			/// <summary>
			/// Static, because the base constructor reads PrimaryChannelPort before any instance
			/// field could be set.
			/// </summary>
			public static int TakenPort;

			public override int PrimaryChannelPort
			{
				get { return TakenPort; }
			}
		}

		[Fact]
		public void ARemoteWindowDrawsTheSharedScreenAtItsOwnSize()
		{
			TheProgram.Start();
			RemoteDesktopShare share = DesktopShareManager.ShareDesktop("Watched Desktop", "letmein");
			try
			{
				// Waits until the host has its first image of window "0", so the remote window has
				// something to draw.
				TheProgram.WaitFor(() => RemoteDesktopShare.LocalGetImage(share, "0"), 10000);
				TheProgram.OnUi(() => RemoteWindowForm.StartRemoteWindow(share.NetworkInfo, RemoteDesktopShare.HashPassword("letmein")));
				// Exactly one remote window must exist after StartRemoteWindow returns.
				Form window = TheProgram.OnUi(() => Application.OpenForms.OfType<RemoteWindowForm>().Single());
				Control panel = window.Controls.Find("panel1", true).Single();

				// The screen's corner and the main window's menu bar, both outside the remote window,
				// must show at the same places in the panel, which draws the screen unscaled.
				Point corner = new Point(4, 4);
				// A y of -4 lies just above the main form's client area, so the point falls on its
				// menu bar in screen coordinates.
				Point menuBar = TheProgram.OnUi(() => TheProgram.MainForm.PointToScreen(new Point(40, -4)));
				Point panelOrigin = TheProgram.OnUi(() => panel.PointToScreen(Point.Empty));
				// Because the panel draws the screen unscaled, screen point p is drawn at the
				// panel origin plus p. This reads that pixel from a capture of the real screen.
				Func<Bitmap, Point, double> drawnBrightness = (screen, point) => screen.GetPixel(panelOrigin.X + point.X, panelOrigin.Y + point.Y).GetBrightness();
				// Waits until the two drawn spots differ, which shows that an image has been
				// painted. The result is not asserted; the checks below decide the test.
				TheProgram.WaitFor(() =>
				{
					using (Bitmap screen = ScreenCapture.CaptureWindow(USER32.GetDesktopWindow()))
					{
						return drawnBrightness(screen, corner) != drawnBrightness(screen, menuBar);
					}
				}, 10000);
				using (Bitmap screen = ScreenCapture.CaptureWindow(USER32.GetDesktopWindow()))
				{
					// The real corner and menu bar must fall on opposite sides of 0.5 brightness,
					// otherwise matching them would prove nothing.
					Assert.NotEqual(screen.GetPixel(corner.X, corner.Y).GetBrightness() > 0.5, screen.GetPixel(menuBar.X, menuBar.Y).GetBrightness() > 0.5);
					foreach (Point point in new Point[] { corner, menuBar })
					{
						double expected = screen.GetPixel(point.X, point.Y).GetBrightness();
						// Each drawn spot may differ from the real screen by 0.15. For example, an
						// expected 0.9 accepts anything from 0.75 to 1.05.
						Assert.InRange(drawnBrightness(screen, point), expected - 0.15, expected + 0.15);
					}
				}
				TheProgram.OnUi(() => window.Close());
				Assert.Empty(Application.OpenForms.OfType<RemoteWindowForm>());
			}
			finally
			{
				// Closes any remote window left open by a failed assert. ToList copies the list
				// first, because closing a form removes it from OpenForms.
				TheProgram.OnUi(() => Application.OpenForms.OfType<RemoteWindowForm>().ToList().ForEach(window => window.Close()));
				DesktopShareManager.StopSharing(share);
			}
		}

		[Fact]
		public void TheWatcherLaysOutANewImageOnTheUiThreadAndTakesANewHostsFirstImage()
		{
			TheProgram.Start();
			// These shares are built directly rather than through DesktopShareManager, so their
			// images come only from the snappers added below.
			RemoteDesktopShare first = new RemoteDesktopShare("First Desktop", "letmein");
			RemoteDesktopShare second = new RemoteDesktopShare("Second Desktop", "letmein");
			WindowImageSnapper firstSnapper = new WindowImageSnapper(USER32.GetDesktopWindow(), "Main", "0");
			WindowImageSnapper secondSnapper = new WindowImageSnapper(USER32.GetDesktopWindow(), "Main", "0");
			// The width cap makes the second host's image 100 wide, which tells it apart from the
			// first host's image.
			secondSnapper.Settings.MaxWidth = 100;
			firstSnapper.UpdateSnapshot();
			secondSnapper.UpdateSnapshot();
			// Two updates put the second host at revision 1, the revision the first host reaches
			// later. Switching hosts must still take the new host's image instead of treating
			// revision 1 as already seen.
			secondSnapper.UpdateSnapshot();
			RemoteDesktopShare.LocalAddWindowImageSnapper(first, firstSnapper);
			RemoteDesktopShare.LocalAddWindowImageSnapper(second, secondSnapper);
			RemoteDesktopShareWatcherControl watcher = null;
			Form form = TheProgram.OnUi(() =>
			{
				Form host = new Form();
				watcher = new RemoteDesktopShareWatcherControl();
				watcher.Size = new Size(50, 50);
				host.Controls.Add(watcher);
				host.Show();
				return host;
			});
			Control panel = watcher.Controls.Find("panel1", true).Single();
			int disconnected = 0;
			watcher.Disconnected += (sender, e) => disconnected++;
			// Makes control access from a non-UI thread throw, so a layout done on the watcher's
			// own thread breaks the width checks.
			Control.CheckForIllegalCrossThreadCalls = true;
			try
			{
				TheProgram.OnUi(() => watcher.SetRemoteDesktopShare(first.NetworkInfo, RemoteDesktopShare.HashPassword("letmein")));
				// SetRemoteDesktopShare lays out the first image before it returns. The uncapped
				// capture gives a width from 201 to 1024, so the later 200 shows a real change.
				Assert.InRange(TheProgram.OnUi(() => panel.ClientSize.Width), 201, 1024);

				// Revision 1, which the watcher's own thread fetches.
				firstSnapper.Settings.MaxWidth = 200;
				firstSnapper.UpdateSnapshot();
				// The new revision is fetched by the watcher's thread, but the width must change
				// on the UI thread.
				Assert.True(TheProgram.WaitFor(() => TheProgram.OnUi(() => panel.ClientSize.Width) == 200, 5000));
				Assert.Equal(0, disconnected);

				// The second host is also at revision 1.
				TheProgram.OnUi(() => watcher.SetRemoteDesktopShare(second.NetworkInfo, RemoteDesktopShare.HashPassword("letmein")));
				// Checked without waiting, because switching hosts takes the new host's current
				// image within the call.
				Assert.Equal(100, TheProgram.OnUi(() => panel.ClientSize.Width));
			}
			finally
			{
				// Reset so that this static switch does not affect other tests.
				Control.CheckForIllegalCrossThreadCalls = false;
				TheProgram.OnUi(() =>
				{
					watcher.Disconnect();
					form.Dispose();
				});
				DesktopShareManager.StopSharing(first);
				DesktopShareManager.StopSharing(second);
			}
		}

		[Fact]
		public void TheWatcherRaisesDisconnectedForAWrongPassword()
		{
			TheProgram.Start();
			RemoteDesktopShare share = DesktopShareManager.ShareDesktop("Guarded Desktop", "letmein");
			RemoteDesktopShareWatcherControl watcher = TheProgram.OnUi(() => new RemoteDesktopShareWatcherControl());
			try
			{
				int disconnected = 0;
				watcher.Disconnected += (sender, e) => disconnected++;

				TheProgram.OnUi(() => watcher.SetRemoteDesktopShare(share.NetworkInfo, RemoteDesktopShare.HashPassword("guess")));

				// Checked straight after the call, so Disconnected must be raised during
				// SetRemoteDesktopShare and only once.
				Assert.Equal(1, disconnected);
			}
			finally
			{
				TheProgram.OnUi(() => watcher.Disconnect());
				DesktopShareManager.StopSharing(share);
			}
		}
	}
}
