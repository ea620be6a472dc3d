/*
 * Checks what a published desktop share returns to a remote proxy. With no image yet (-1) the
 * viewer gets revision 0 of the screen; when it already holds that revision it gets null; and a
 * wrong password hash raises RemoteDesktopShareException with the InvalidPassword code.
 */
using SolneLio.DesktopSharing;
using Xunit;

namespace SolneLioDesktopSharing.Tests
{
	public class DesktopShareTests
	{
		[Fact]
		public void ASharedDesktopGivesItsFirstImageToAViewerThatHasNoneButNotForAWrongPassword()
		{
			TheProgram.Start();
			RemoteDesktopShare share = DesktopShareManager.ShareDesktop("Tester's Desktop", "secret");
			try
			{
				// Waits until the host's own first snapshot exists, so that the remote GetImage
				// has something to return.
				Assert.NotNull(TheProgram.WaitFor(() => RemoteDesktopShare.LocalGetImage(share, "0"), 10000));
				IRemoteDesktopShare proxy = share.NetworkInfo.Proxy;

				WindowStateInfo image = proxy.GetImage(RemoteDesktopShare.HashPassword("secret"), "0", -1);

				Assert.Equal(0, image.RevisionNumber);
				Assert.Equal(new byte[] { 0xFF, 0xD8 }, new byte[] { image.ImageBytes[0], image.ImageBytes[1] });
				// Asking again with the revision already held returns null instead of sending the
				// same image again.
				Assert.Null(proxy.GetImage(RemoteDesktopShare.HashPassword("secret"), "0", image.RevisionNumber));
				RemoteDesktopShareException error = Assert.Throws<RemoteDesktopShareException>(() => proxy.GetImage(RemoteDesktopShare.HashPassword("wrong"), "0", -1));
				Assert.Equal(RemoteDesktopShareErrorCode.InvalidPassword, error.ErrorCode);
			}
			finally
			{
				DesktopShareManager.StopSharing(share);
			}
		}
	}
}
