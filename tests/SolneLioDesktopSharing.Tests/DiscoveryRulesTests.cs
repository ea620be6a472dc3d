/*
 * Checks discovery rules that need no running peer. Endpoint types match a search by namespace
 * prefix, name and version. A buffer holding consecutive framed blobs parses one blob at a time
 * and refuses a cut-off blob. A multicast receiver hands on search requests but drops a packet
 * carrying a type from outside the library.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using BradeRix.Discovery;
using BradeRix.P2P;
using BradeRix.Transports;
using SolneLio.DesktopSharing;
using Xunit;

namespace SolneLioDesktopSharing.Tests
{
	public class DiscoveryRulesTests
	{
		[Fact]
		public void AnEndPointTypeMatchesANamespacePrefixEndingAtASlashAndItsNameAndVersion()
		{
			NetworkEndPointType type = DesktopShareHostNetworkInfo.NetworkEndPointType;

			Assert.True(type.Match(new NetworkEndPointSearch(type)));
			// A search namespace that ends where the type's namespace has a slash matches, and
			// null name and version match any.
			Assert.True(type.Match(new NetworkEndPointSearch("http://schemas.welmetia.com/apps", null, null)));
			// Ending inside a path segment ("app" rather than "apps") is not a prefix match.
			Assert.False(type.Match(new NetworkEndPointSearch("http://schemas.welmetia.com/app", null, null)));
			Assert.False(type.Match(new NetworkEndPointSearch(type.TypeNamespaceUrl, "IOtherShare", null)));
			// A version other than the type's own fails even when the namespace and name match.
			Assert.False(type.Match(new NetworkEndPointSearch(type.TypeNamespaceUrl, type.TypeName, "2")));
		}

		[Fact]
		public void EveryWholeBlobInAReceivedBufferIsParsedAndAPartOfOneIsNot()
		{
			byte[] first = BlobFormatter.FormatBlob(BlobClassification.RemotingBinary, new byte[] { 1, 2, 3 });
			// A classification of 70000 does not fit in 16 bits, and a 300-byte payload is longer
			// than a single length byte could give. The casts to byte wrap, so item n holds n %
			// 256.
			byte[] second = BlobFormatter.FormatBlob(70000, Enumerable.Range(0, 300).Select(n => (byte) n).ToArray());
			byte[] buffer = first.Concat(second).ToArray();
			uint classification;
			byte[] data;
			int offset;

			// offset returns the position just after the parsed blob, which is where the next
			// parse starts.
			Assert.True(BlobFormatter.ParseBlob(buffer, 0, buffer.Length, out classification, out data, out offset));
			Assert.Equal(BlobClassification.RemotingBinary, classification);
			Assert.Equal(new byte[] { 1, 2, 3 }, data);
			// buffer.Length is passed again even though parsing starts at offset, so this argument
			// is an end position, not a count.
			Assert.True(BlobFormatter.ParseBlob(buffer, offset, buffer.Length, out classification, out data, out offset));
			Assert.Equal(70000u, classification);
			Assert.Equal(300, data.Length);
			// 299 % 256 is 43, the value of the wrapped last byte.
			Assert.Equal(299 % 256, data[299]);
			Assert.Equal(buffer.Length, offset);
			// An end one byte short of the first blob's length leaves that blob incomplete, so
			// nothing is parsed.
			Assert.False(BlobFormatter.ParseBlob(buffer, 0, first.Length - 1, out classification, out data, out offset));
		}

		[Fact]
		public void AReceivedPacketHoldingATypeFromOutsideTheLibraryIsDropped()
		{
			TheProgram.Start();
			RemotingPlatformBase platform = AppState.Platform;
			UdpRemotingReceiver receiver = new UdpRemotingReceiver(new UdpBlobReceiver(platform.MulticastIPAddress, platform.MulticastPort), platform.MulticastApplicationNamespaceUrl);
			List<object> received = new List<object>();
			receiver.PacketReceived += (url, data) => { lock (received) received.Add(data); };

			// Sent again until the receiver, which starts listening on its own thread, has the search.
			Assert.True(TheProgram.WaitFor(() =>
			{
				// An ArrayList is a type from outside the library, so the receiver must drop this
				// packet.
				platform.UdpRemotingSender.SendObject(new ArrayList { "not a search" });
				// The reply address is never contacted here; the cookie "dropped-test" lets this
				// request be picked out from any other traffic.
				platform.UdpRemotingSender.SendObject(new NetworkEndPointSearchRequest(new NetworkEndPointSearch(DesktopShareHostNetworkInfo.NetworkEndPointType), "tcp://localhost:1/none", "dropped-test"));
				Thread.Sleep(200);
				lock (received) return received.OfType<NetworkEndPointSearchRequest>().Any(request => "dropped-test".Equals(request.RequestCookie));
			}, 10000));
			// By the time the request has come through, the ArrayList sent just before it must not
			// have been passed on.
			lock (received)
			{
				Assert.Empty(received.OfType<ArrayList>());
			}
		}
	}
}
