using System.Runtime.Remoting.Messaging;

namespace BradeRix.Discovery
{
	/// <summary>
	/// Receives the results of an endpoint search.
	/// </summary>
	public interface IRemotingSearchResponseHandler
	{
		/// <summary>
		/// Reports the endpoints that matched a search.
		/// </summary>
		/// <param name="endPoints">The matching endpoints.</param>
		/// <param name="requestCookie">The cookie of the originating request.</param>
		[OneWay]
		void ReportSearchResults(NetworkEndPointInfo[] endPoints, object requestCookie);
	}

	/// <summary>
	/// Called when endpoint search results are received.
	/// </summary>
	public delegate void RemotingEndPointSearchResultReceived(NetworkEndPointInfo[] endPoints);
}
