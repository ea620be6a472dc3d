/*
 * Sets up one peer of a remoting platform: a TCP remoting channel for direct calls, and a UDP
 * multicast stack for discovery, wired so that searches arriving by multicast are answered from
 * LocalEndPoints. Derived classes choose the port, multicast group and namespace URL by overriding
 * the virtual properties, which the constructor reads once. The UDP stack is layered.
 * UdpBlobSender and UdpBlobReceiver carry framed bytes, the remoting sender and receiver turn
 * objects into those bytes under the namespace URL, and RemotingEndPointSearchResponder consumes
 * the receiver's events.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using BradeRix.Transports;
using System.Net;
using BradeRix.Discovery;

namespace BradeRix.P2P
{
	public class RemotingPlatformBase
    {
        /// <summary>
        /// Stores the primary TCP channel.
        /// </summary>
        private TcpChannel primaryChannel;

        /// <summary>
        /// The UDP multicast sender.
        /// </summary>
        private UdpBlobSender udpBlobSender;
        /// <summary>
        /// The UDP multicast receiver.
        /// </summary>
        private UdpBlobReceiver udpBlobReceiver;
        /// <summary>
        /// The UDP multicast remoting sender.
        /// </summary>
        private UdpRemotingSender udpRemotingSender;
        /// <summary>
        /// The UDP multicast remoting receiver.
        /// </summary>
        private UdpRemotingReceiver udpRemotingReceiver;

        /// <summary>
        /// Stores the local endpoint collection.
        /// </summary>
        private NetworkEndPointCollection localEndPoints;
        /// <summary>
        /// The endpoint search responder.
        /// </summary>
        private RemotingEndPointSearchResponder searchResponder;

        /// <summary>
        /// Initializes a new instance of the overloaded base class.
        /// </summary>
        public RemotingPlatformBase()
        {
            // Register the channels
            try
            {
                // The base constructor reads virtual properties, so overrides run before the
                // derived constructor body and must not depend on fields that body sets.
                System.Diagnostics.Debug.WriteLine("Attempting to listen on primary port: "+PrimaryChannelPort);
                this.primaryChannel = new TcpChannel(PrimaryChannelPort);
                // If the TcpChannel constructor throws, primaryChannel stays null and the catch
                // builds a fallback. If only registration throws, the channel already built is
                // kept.
                ChannelServices.RegisterChannel(this.primaryChannel);
            }
            catch(Exception e)
            {
                System.Diagnostics.Debug.WriteLine(
                    "TCP listener failed: perhaps port " + PrimaryChannelPort
                    + " is in use: " + e.ToString() + "\t" + e.StackTrace);
                // Client-only on the primary port: search replies still need a port to come
                // back on, so any free one is listened on instead.
                if(this.primaryChannel == null)
                    this.primaryChannel = new TcpChannel(0);
            }
            // Sender and receiver share one group and port, so all peers configured alike reach
            // one another.
            this.udpBlobSender = new UdpBlobSender(MulticastIPAddress,
                MulticastPort);
            // Building the receiver starts its listening thread at once, before any handler is
            // attached. Blobs that arrive before the search responder subscribes are dropped.
            this.udpBlobReceiver = new UdpBlobReceiver(MulticastIPAddress,
                MulticastPort);
            // Both remoting wrappers take the same namespace URL, so packets this peer sends pass
            // the namespace filter on other peers of the same platform.
            this.udpRemotingSender = new UdpRemotingSender(udpBlobSender,
                MulticastApplicationNamespaceUrl);
            this.udpRemotingReceiver = new UdpRemotingReceiver(udpBlobReceiver,
                MulticastApplicationNamespaceUrl);
            // This same collection is handed to the responder, so endpoints added through
            // LocalEndPoints become searchable at once.
            this.localEndPoints = new NetworkEndPointCollection();
            this.searchResponder = new RemotingEndPointSearchResponder(
                this.udpRemotingReceiver, localEndPoints);
        }

        /// <summary>
        /// Gets the port that the primary TCP channel will listen on.
        /// </summary>
        /// <value>The primary channel listen port.</value>
        /// <remarks>
        /// <p>Derived classes should override this property to specify
        /// a specific port that all peers will use for their primary listening
        /// TCP channel.</p>
        /// <p>If more than one derived platform class is run on the
        /// same computer at the same time, and they both attempt
        /// to bind to the same TCP channel port number, only the first
        /// can listen on it; the others listen on any free port instead.</p>
        /// </remarks>
        public virtual int PrimaryChannelPort
        {
            // The base value 0 passed to TcpChannel lets the system pick a free port. Peers
            // therefore share no known port unless this is overridden.
            get
            {
                // derived class should implement
                return 0;
            }
        }

        /// <summary>
        /// The application namespace URL for use with multicast.
        /// </summary>
        /// <remarks>
        /// <p>Derived classes should override this property to specify
        /// the application namespace URL for the derived platform.
        /// The namespace URL should be on a domain the developer has
        /// control over.</p>
        /// </remarks>
        public virtual string MulticastApplicationNamespaceUrl
        {
            // Every peer that must find the others has to return the same string, because
            // UdpRemotingReceiver drops packets whose namespace URL is not exactly one it
            // registered.
            get
            {
                // derived class should implement
                return @"http://schemas.welmetia.example/app/RemotingPlatformBase";
            }
        }

        /// <summary>
        /// The multicast IP address to use for peer discovery.
        /// </summary>
        public virtual IPAddress MulticastIPAddress
        {
            get
            {
                // A fixed group address, parsed on every read. Peers find one another only if they
                // all use the same address and MulticastPort.
                return IPAddress.Parse("224.168.100.3");
            }
        }

        /// <summary>
        /// The multicast UDP port to use for peer discovery.
        /// </summary>
        public virtual int MulticastPort
        {
            get
            {
                return 13429;
            }
        }

        /// <summary>
        /// Gets the UDP remoting sender.
        /// </summary>
        /// <value>The UDP remoting sender.</value>
        public UdpRemotingSender UdpRemotingSender
        {
            get
            {
                return udpRemotingSender;
            }
        }

        /// <summary>
        /// Gets the UDP remoting receiver.
        /// </summary>
        /// <value>The UDP remoting receiver.</value>
        public UdpRemotingReceiver UdpRemotingReceiver
        {
            get
            {
                return udpRemotingReceiver;
            }
        }

        /// <summary>
        /// Gets the local endpoint collection.
        /// </summary>
        /// <value>The local endpoint collection.</value>
        public NetworkEndPointCollection LocalEndPoints
        {
            get
            {
                return localEndPoints;
            }
        }

        /// <summary>
        /// Gets the primary URL for the given MarshalByRefObject.
        /// </summary>
        /// <param name="serverObject">The MarshalByRefObject.</param>
        /// <returns>The URL for the object on the primary TCP channel.</returns>
        public string GetPrimaryUrlForObject(MarshalByRefObject serverObject)
        {
            // Looks up the object's remoting URI, asks the primary channel for the URLs that reach
            // it, and returns the first one.
            return primaryChannel.GetUrlsForUri(
                RemotingServices.GetObjectUri(
                serverObject))[0];
        }

        /// <summary>
        /// Gets an endpoint searcher for the given search parameters.
        /// </summary>
        /// <param name="search">The search parameters.</param>
        /// <returns>An endpoint search with the given parameters.</returns>
        public RemotingEndPointSearcher GetEndPointSearcher(NetworkEndPointSearch search)
        {
            // Each call returns a new searcher bound to this platform and the given search.
            return new RemotingEndPointSearcher(this, search);
        }
    }
}
