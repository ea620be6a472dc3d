/*
 * Sends endpoint search requests through the platform's UDP remoting sender and gets the answers
 * back through a remoted callback object. The constructor publishes a private ResponseHandler and
 * records its URL. Each request carries that URL and a per-instance cookie, so responders can call
 * ReportSearchResults, which raises EndPointsFound. Dispose disconnects the handler.
 */
using System;
using System.Threading;
using System.Runtime.Remoting;
using System.Net.Sockets;

using BradeRix.P2P;

namespace BradeRix.Discovery
{
	public class RemotingEndPointSearcher : IDisposable
	{
		public RemotingEndPointSearcher(RemotingPlatformBase platform, NetworkEndPointSearch search)
		{
			this.platform = platform;
			this.search = search;

			// The counter is static and shared, so each instance gets a distinct cookie even when
			// constructed concurrently: the first is "1", the next "2".
			cookie = Interlocked.Increment(ref s_cookieInt).ToString();

			responseHandler = new ResponseHandler(this);
			// The handler must be published before the platform can report a URL for it.
			RemotingServices.Marshal(responseHandler);
			responseUrl = this.platform.GetPrimaryUrlForObject(responseHandler);
		}

		~RemotingEndPointSearcher()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool bDisposing)
		{
			if(responseHandler != null)
			{
				try
				{
					RemotingServices.Disconnect(responseHandler);
					responseHandler = null;
				}
				catch
				{
				}
			}
		}

		public void SendSearchRequest()
		{
			// create the request
			NetworkEndPointSearchRequest request = new NetworkEndPointSearchRequest(search, responseUrl, cookie);

			// send it
			platform.UdpRemotingSender.SendObject(request);
		}

		public void SendMultipleSearchRequest(int count, int timeDelayMS)
		{
			// WaitCallback takes one object, so count and delay are packed into an array; this
			// call returns before anything is sent.
			ThreadPool.QueueUserWorkItem(new WaitCallback(MultipleSearchRequestCallback), new int[] {count, timeDelayMS});
		}

		private void MultipleSearchRequestCallback(object state)
		{
			int[] values = (int[])state;
			int count = values[0];
			int timeDelayMS = values[1];

			SendSearchRequest();

			// With count 3 and delay 500, requests go out at about 0, 500 and 1000 ms. A count of
			// zero or less still sends one.
			for(int n = 1; n < count; ++n)
			{
				Thread.Sleep(timeDelayMS);
				SendSearchRequest();
			}
		}

		public event RemotingEndPointSearchResultReceived EndPointsFound;
		private void FireEndPointsFound(NetworkEndPointInfo[] endPoints)
		{
			// Copying the delegate keeps an unsubscribe between the check and the call from
			// nulling it. If a subscriber throws, the remaining subscribers are skipped.
			RemotingEndPointSearchResultReceived searchResults = EndPointsFound;
			if(searchResults != null)
			{
				try
				{
					searchResults(endPoints);
				}
				catch
				{
				}
			}
		}

		private static long s_cookieInt = 0;
		private RemotingPlatformBase platform;
		private NetworkEndPointSearch search;
		private string cookie;
		private ResponseHandler responseHandler;
		private string responseUrl;

		private class ResponseHandler : MarshalByRefObject, IRemotingSearchResponseHandler
		{
			public ResponseHandler(RemotingEndPointSearcher endPointSearcher)
			{
				this.endPointSearcher = endPointSearcher;
			}

			/// <summary>
			/// A null lease keeps the handler alive until Dispose disconnects it.
			/// </summary>
			public override object InitializeLifetimeService() {return null;}

			public void ReportSearchResults(NetworkEndPointInfo[] endPoints, object requestCookie)
			{
				endPointSearcher.FireEndPointsFound(endPoints);
			}

			private RemotingEndPointSearcher endPointSearcher;
		}
	}
}
