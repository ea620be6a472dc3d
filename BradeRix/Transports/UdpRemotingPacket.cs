/*
 * Serializable envelope that UdpRemotingSender writes and UdpRemotingReceiver reads. The namespace
 * URL lets receivers filter packets, and Data carries the object being sent. Data must be
 * serializable. Any payload type that the receiver's binder rejects makes the whole packet fail to
 * deserialize on the receiving side.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters.Binary;

namespace BradeRix.Transports
{
	/// <summary>
	/// This serializable packet holds the actual data for remoting
	/// packets sent over UDP.
	/// </summary>
	[Serializable]
	public class UdpRemotingPacket
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UdpRemotingPacket"/> class.
		/// </summary>
		/// <param name="applicationNamespaceUrl">The application namespace URL.</param>
		/// <param name="data">The blob data.</param>
		public UdpRemotingPacket(string applicationNamespaceUrl,
			object data)
		{
			this.applicationNamespaceUrl = applicationNamespaceUrl;
			this.data = data;
		}

		private string applicationNamespaceUrl;
		private object data;

		/// <summary>
		/// Gets the application namespace URL.
		/// </summary>
		/// <value>The application namespace URL.</value>
		public string ApplicationNamespaceUrl
		{
			get
			{
				return applicationNamespaceUrl;
			}
		}

		/// <summary>
		/// Gets the data.
		/// </summary>
		/// <value>The data.</value>
		public object Data
		{
			get
			{
				return data;
			}
		}
	}
}
