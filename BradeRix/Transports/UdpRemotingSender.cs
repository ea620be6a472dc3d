/*
 * Sends any serializable object to the multicast group. It wraps the object in a UdpRemotingPacket
 * tagged with a namespace URL, serializes that with BinaryFormatter, and hands the bytes to
 * UdpBlobSender as a RemotingBinary blob. Receivers raise the object only if they registered the
 * same namespace URL. The whole packet goes out as a single frame in one datagram.
 */
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters;
using System.IO;

namespace BradeRix.Transports
{
	/// <summary>
	/// This class is simply used to broadcast remoting objects, treated
	/// as 'messages' over the UDP network.
	/// </summary>
	public class UdpRemotingSender
	{
		/// <summary>
		/// Stores the blob sender.
		/// </summary>
		private UdpBlobSender udpBlobSender;

		/// <summary>
		/// Stores the default application namespace URL.
		/// </summary>
		private string defaultApplicationNamespaceUrl;

		/// <summary>
		/// Initializes a new instance of the <see cref="UdpRemotingSender"/> class.
		/// </summary>
		/// <param name="udpBlobSender">The blob sender to use.</param>
		/// <param name="defaultApplicationNamespaceUrl">The default application namespace URL to use.</param>
		public UdpRemotingSender(UdpBlobSender udpBlobSender, string defaultApplicationNamespaceUrl)
		{
			this.udpBlobSender = udpBlobSender;
			this.defaultApplicationNamespaceUrl = defaultApplicationNamespaceUrl;
		}

		/// <summary>
		/// Sends a message over UDP using the default application namespace URL.
		/// </summary>
		/// <param name="data">The message.</param>
		public void SendObject(object data)
		{
			SendObject(defaultApplicationNamespaceUrl, data);
		}

		/// <summary>
		/// Sends a message over UDP using the given application namespace URL.
		/// </summary>
		/// <param name="applicationNamespaceUrl">The application namespace URL.</param>
		/// <param name="data">The message.</param>
		public void SendObject(string applicationNamespaceUrl, object data)
		{
			BinaryFormatter formatter = new BinaryFormatter();
			// Full assembly names let the receiver's binder match this library's exact assembly.
			formatter.AssemblyFormat = FormatterAssemblyStyle.Full;

			UdpRemotingPacket udpPacket = new UdpRemotingPacket(
				applicationNamespaceUrl, data);

			MemoryStream sendStream = new MemoryStream(1024);
			// Serialize throws if data, or anything it references, is not serializable. The
			// exception reaches the caller and nothing is sent.
			formatter.Serialize(sendStream, udpPacket);
			sendStream.Position = 0;

			byte[] blobData = sendStream.ToArray();

			udpBlobSender.SendBlob(BlobClassification.RemotingBinary, blobData);
        }
	}
}
