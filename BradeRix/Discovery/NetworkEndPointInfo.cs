/*
 * Describes one discoverable endpoint as its type, the URL it is reached at and an optional
 * caller-defined object. Instances are serializable and never change after construction, so
 * responders can send them back by value in ReportSearchResults. For that to work, customData must
 * itself be serializable.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;

namespace BradeRix.Discovery
{
	/// <summary>
	/// This class describes a network endpoint in a remoting platform
	/// for the purpose of discovery.
	/// </summary>
	[Serializable]
	public class NetworkEndPointInfo
	{
		private NetworkEndPointType endPointType;
		private string endPointUrl;
		private object customData;

		/// <summary>
		/// Initializes a new instance of the <see cref="NetworkEndPointInfo"/> class.
		/// </summary>
		/// <param name="endPointType">The end point type.</param>
		/// <param name="endPointUrl">The end point URL.</param>
		/// <param name="customData">The custom data.</param>
		public NetworkEndPointInfo(NetworkEndPointType endPointType,
			string endPointUrl,	object customData)
		{
			// No argument is checked here. EvaluateSearch calls EndPointType.Match on every stored
			// entry, so a null type fails there instead.
			this.endPointType = endPointType;
			this.endPointUrl = endPointUrl;
			this.customData = customData;
		}

		/// <summary>
		/// Gets the type of the end point.
		/// </summary>
		/// <value>The type of the end point.</value>
		public NetworkEndPointType EndPointType
		{
			get
			{
				return endPointType;
			}
		}

		/// <summary>
		/// Gets the end point URL.
		/// </summary>
		/// <value>The end point URL.</value>
		public string EndPointUrl
		{
			get
			{
				return endPointUrl;
			}
		}

		/// <summary>
		/// Gets the custom data associated with this endpoint.
		/// </summary>
		/// <value>The custom data.</value>
		public object CustomData
		{
			get
			{
				return customData;
			}
		}
	}
}
