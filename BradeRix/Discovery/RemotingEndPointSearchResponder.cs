/*
 * Answers multicast endpoint searches. It subscribes to a UdpRemotingReceiver, and for each
 * NetworkEndPointSearchRequest received it evaluates the search against a shared
 * NetworkEndPointCollection, then calls back the requester's IRemotingSearchResponseHandler over
 * remoting. All of this runs on the UDP listening thread, so endpoints added to the collection are
 * seen by later searches.
 */
using System;
using BradeRix.Transports;
using System.Runtime.Remoting;

namespace BradeRix.Discovery
{
	/// <summary>
	/// This class handles endpoint search responses in a remoting platform.
	/// </summary>
	public class RemotingEndPointSearchResponder
	{
		private UdpRemotingReceiver remUdpReceiver;
		private NetworkEndPointCollection endPoints;

		/// <summary>
		/// Initializes a new instance of the <see cref="RemotingEndPointSearchResponder"/> class.
		/// </summary>
		/// <param name="remUdpReceiver">The UDP receiver to listen on.</param>
		/// <param name="endPoints">The source endpoint collection.</param>
		public RemotingEndPointSearchResponder(
			UdpRemotingReceiver remUdpReceiver,
			NetworkEndPointCollection endPoints)
		{
			this.remUdpReceiver = remUdpReceiver;
			this.endPoints = endPoints;
			// Subscribing here ties the responder to every packet the receiver reports from now
			// on.
			this.remUdpReceiver.PacketReceived +=new UdpRemotingPacketReceivedCallback(this.remUdpReceiver_PacketReceived);
		}

		private void remUdpReceiver_PacketReceived(string applicationNamespaceUrl, object data)
		{
			try
			{
				System.Diagnostics.Debug.WriteLine("Packet received: "+applicationNamespaceUrl+" "+data.GetType().FullName);
				// Packets carrying any other kind of object are ignored.
				NetworkEndPointSearchRequest search = data as NetworkEndPointSearchRequest;
				if(search!=null)
				{
					NetworkEndPointInfo[] matchingEndPoints = endPoints.EvaluateSearch(search.Search);

					// A reply is sent even when nothing matched, carrying an empty array.
					// ReportSearchResults is one-way, so this call does not wait on the requester.
					IRemotingSearchResponseHandler response = (IRemotingSearchResponseHandler)RemotingServices.Connect(
						typeof(IRemotingSearchResponseHandler), search.ResponseHandlerUrl);
					response.ReportSearchResults(matchingEndPoints,
						search.RequestCookie);
				}
			}
			catch (Exception ex)
			{
                // Failures, such as an unreachable response URL, are only logged, so one bad
                // request does not stop later ones.
                System.Diagnostics.Debug.WriteLine(
                    "Unexpected exception in UDP search responder processing of packet: " + ex.ToString());
			}
		}
	}
}
