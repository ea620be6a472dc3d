/*
 * Joins a UDP multicast group on a background thread and raises BlobReceived for every framed blob
 * found in each datagram. The constructor stores the group and port and starts the thread at once,
 * so handlers attached afterwards miss anything received before they subscribe. Handlers run on
 * that listening thread, one blob at a time, in the order the frames appear.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BradeRix.Transports
{
	/// <summary>
	/// This class listens for packets on a given UDP port, and then
	/// reports blobs of a given classification to its callback.
	/// </summary>
    /// <remarks>
    /// Note that this should normally <b>not</b> be used by
    /// developers - the UdpRemotingReceiver is a better choice.
    /// </remarks>
	public class UdpBlobReceiver
	{
		/// <summary>
		/// Stores the multicast IP address for listening.
		/// </summary>
		private IPAddress address;
		/// <summary>
		/// Stores the multicast UDP port for listening.
		/// </summary>
		private int port;

		/// <summary>
		/// Initializes a new instance of the <see cref="UdpBlobReceiver"/> class.
		/// </summary>
		/// <param name="address">The multicast IP address.</param>
		/// <param name="port">The multicast UDP port.</param>
		public UdpBlobReceiver(IPAddress address, int port)
		{
			this.address = address;
			this.port = port;

			StartListening();
		}

		private void StartListening()
		{
			// Start the listening thread
			ThreadStart ts = new ThreadStart(this.Listen);
			Thread listeningThread = new Thread(ts);
			listeningThread.IsBackground = true;		// allow VM exit if this thread is running
			listeningThread.Start();
		}

		/// <summary>
		/// Occurs when a packet is received over the network.
		/// </summary>
		public event UdpBlobReceivedCallback BlobReceived;

		private void Listen()
		{
            Socket listenSocket = null;
            try
            {
                listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // ReuseAddress is set before Bind so that several receivers on the same machine
                // can bind the same multicast port.
                listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                // Binding to any local address on the port and then joining the group lets
                // datagrams sent to the group reach this socket.
                EndPoint ep = new IPEndPoint(IPAddress.Any, port);
                listenSocket.Bind(ep);
                listenSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(address));
                for (; ; )
                {
                    // An exception in this block, including one thrown by a BlobReceived handler,
                    // loses the rest of that datagram, but the loop keeps listening.
                    try
                    {
                        // A timeout of -1 makes Poll wait indefinitely, so the thread sleeps until
                        // a datagram arrives.
                        listenSocket.Poll(-1, SelectMode.SelectRead);	// block until available to read

                        // Available sizes the buffer to the waiting bytes. One Receive on a
                        // datagram socket returns a single datagram, and nRead, not the buffer
                        // length, bounds the parsing.
                        int available = listenSocket.Available;

                        byte[] buffer = new byte[available];

                        int nRead = listenSocket.Receive(buffer, 0, available, SocketFlags.None);

                        {
                            int offset = 0;
                            uint classification;
                            byte[] data;
                            int newOffset;
                            // Frames are parsed until ParseBlob fails. Bytes of an incomplete
                            // trailing frame are discarded, since each datagram gets a fresh
                            // buffer.
                            while (BlobFormatter.ParseBlob(buffer, offset, nRead, out classification, out data, out newOffset))
                            {
                                offset = newOffset;
                                HandleBlob(classification, data);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Drop the packet
                        System.Diagnostics.Debug.WriteLine("Dropping UDP packet in listen thread due to exception: " + e.ToString() + e.StackTrace);
                    }
                }
            }
            catch (Exception e)
            {
                // Setup failures, such as a bind or group-join error, end the thread after
                // logging, and BlobReceived is then never raised.
                System.Diagnostics.Debug.WriteLine("UDP receive operation failed, not available for listen on " + address.ToString() + ":" + port + "...");
                System.Diagnostics.Debug.WriteLine("Error: " + e.ToString());
                System.Diagnostics.Debug.WriteLine(e.StackTrace);
                if (listenSocket != null)
                    listenSocket.Close();
            }
		}

		private void HandleBlob(uint classification, byte[] data)
		{
			// Copying the event to a local first means a handler removed on another thread between
			// the null check and the call cannot cause a null reference.
			UdpBlobReceivedCallback callbacks = BlobReceived;
			if(callbacks!=null)
			{
				callbacks(classification, data);
			}
		}
	}
}
