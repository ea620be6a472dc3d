/*
 * Keeps a thread-safe list of NetworkEndPointInfo objects that answer discovery searches. Every
 * read and write locks the inner ArrayList, so the UDP listener thread can run EvaluateSearch
 * while other code adds or removes endpoints. Results come back as new arrays built under the
 * lock, so callers can keep using them after the lock is released.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;

namespace BradeRix.Discovery
{
	/// <summary>
	/// This class holds a collection of network endpoints.
	/// </summary>
	public class NetworkEndPointCollection
	{
		/// <summary>
		/// The list of endpoints.
		/// </summary>
		private ArrayList endPoints = new ArrayList();

		/// <summary>
		/// Initializes a new instance of the <see cref="NetworkEndPointCollection"/> class.
		/// </summary>
		public NetworkEndPointCollection()
		{
		}

		/// <summary>
		/// Adds the specified endpoint to this collection.
		/// </summary>
		/// <param name="endPoint">The endpoint to add.</param>
		public void Add(NetworkEndPointInfo endPoint)
		{
			// Null is refused so that the collection never holds a null entry for EvaluateSearch
			// to step on.
			if(endPoint==null) throw new ArgumentNullException("endPoint");
			lock(endPoints)
			{
				endPoints.Add(endPoint);
			}
		}

		/// <summary>
		/// Removes the specified endpoint to this collection, if it is present.
		/// </summary>
		/// <param name="endPoint">The endpoint to remove.</param>
		public void Remove(NetworkEndPointInfo endPoint)
		{
			lock(endPoints)
			{
				// ArrayList.Remove drops only the first entry that Equals the argument.
				// NetworkEndPointInfo does not override Equals, so this means the same instance.
				// An endpoint that is not present is ignored.
				endPoints.Remove(endPoint);
			}
		}

		/// <summary>
		/// Gets a list of all the endpoints currently in the collection.
		/// </summary>
		/// <returns>An array containing all the endpoints.</returns>
		public NetworkEndPointInfo[] GetAllEndPoints()
		{
			NetworkEndPointInfo[] returnArray;
			lock(endPoints)
			{
				// ToArray copies into a new array, so later changes to the collection do not show
				// in the result; the entries themselves are shared.
				returnArray = (NetworkEndPointInfo[])endPoints.ToArray(typeof(NetworkEndPointInfo));
			}
			return returnArray;
		}

		/// <summary>
		/// Evaluates a search against the endpoints in this collection.
		/// </summary>
		/// <param name="search">The search to evaluate.</param>
		/// <returns>The set of endpoints that match the given search.</returns>
		public NetworkEndPointInfo[] EvaluateSearch(NetworkEndPointSearch search)
		{
			ArrayList matchingEndPoints = new ArrayList(4);
			lock(endPoints)
			{
				foreach(NetworkEndPointInfo endPoint in endPoints)
				{
					// Matches keep insertion order. An empty collection, or no match, gives an
					// empty array rather than null.
					if(endPoint.EndPointType.Match(search))
					{
						matchingEndPoints.Add(endPoint);
					}
				}
			}
			return (NetworkEndPointInfo[])matchingEndPoints.ToArray(
				typeof(NetworkEndPointInfo));
		}
	}
}
