/*
 * Bundles a search with the remoting URL that results should go to and an opaque cookie. The
 * request is multicast over UDP. Each RemotingEndPointSearchResponder that receives it evaluates
 * Search against its local endpoints, connects to ResponseHandlerUrl as an
 * IRemotingSearchResponseHandler and passes RequestCookie back unchanged, so the requester can
 * tell replies to different requests apart.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;

namespace BradeRix.Discovery
{
	/// <summary>
	/// This class holds a request for an endpoint search.
	/// </summary>
	[Serializable]
	public class NetworkEndPointSearchRequest
	{
		private NetworkEndPointSearch search;
		private string responseHandlerUrl;
		private object requestCookie;

		/// <summary>
		/// Initializes a new instance of the <see cref="NetworkEndPointSearchRequest"/> class.
		/// </summary>
		/// <param name="search">The search.</param>
		/// <param name="responseHandlerUrl">The response handler URL.</param>
		/// <param name="requestCookie">The request cookie.</param>
		public NetworkEndPointSearchRequest(
			NetworkEndPointSearch search,
			string responseHandlerUrl,
			object requestCookie)
		{
			// The fields never change after construction, and the cookie must be serializable to
			// travel with the request.
			this.search = search;
			this.responseHandlerUrl = responseHandlerUrl;
			this.requestCookie = requestCookie;
		}

		/// <summary>
		/// Gets the search.
		/// </summary>
		/// <value>The search.</value>
		public NetworkEndPointSearch Search
		{
			get
			{
				return search;
			}
		}

		/// <summary>
		/// Gets the response handler URL.
		/// </summary>
		/// <value>The response handler URL.</value>
		public string ResponseHandlerUrl
		{
			get
			{
				return responseHandlerUrl;
			}
		}

		/// <summary>
		/// Gets the request cookie.
		/// </summary>
		/// <value>The request cookie.</value>
		public object RequestCookie
		{
			get
			{
				return requestCookie;
			}
		}
	}
}
