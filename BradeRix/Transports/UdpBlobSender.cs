/*
 * Sends one framed blob per datagram to a multicast group and port. A fresh socket is opened and
 * disposed for each send, so nothing is held between calls.
 */
using System.Net;
using System.Net.Sockets;

namespace BradeRix.Transports
{
	/// <summary>
	/// This class sends blobs to a given multicast address.
	/// </summary>
    /// <remarks>
    /// Developers should normally <b>not</b> use this class - the
    /// UdpRemotingSender is a better choice.
    /// </remarks>
	public class UdpBlobSender
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UdpBlobSender"/> class.
		/// </summary>
		/// <param name="address">The IP address.</param>
		/// <param name="port">The port.</param>
		public UdpBlobSender(IPAddress address, int port)
		{
			this.address = address;
			this.port = port;
		}

		private IPAddress address;
		private int port;

		/// <summary>
		/// Sends the blob.
		/// </summary>
		/// <param name="classification">The blob classification.</param>
		/// <param name="data">The blob.</param>
		public void SendBlob(uint classification, byte[] data)
		{
			byte[] blobData = BlobFormatter.FormatBlob(classification, data);

            using (Socket sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                try
                {
                    // A time-to-live of 1 keeps the datagram on the local network segment. If the
                    // option cannot be set, the send goes ahead with the default.
                    sendSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 1);
                }
                catch
                {
                }

                IPEndPoint ep = new IPEndPoint(address, port);
                // Connect on a UDP socket only fixes the default destination for Send; no
                // handshake takes place.
                sendSocket.Connect(ep);
                sendSocket.Send(blobData, blobData.Length, SocketFlags.None);
            }
		}
	}
}
