/*
 * Holds the criteria that NetworkEndPointType.Match tests: a namespace URL prefix plus an optional
 * type name and version. It is serializable so it can travel inside a NetworkEndPointSearchRequest
 * over multicast to each responder. A null name or version acts as a wildcard in Match, but the
 * prefix has no wildcard case.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using BradeRix.Transports;

namespace BradeRix.Discovery
{
	/// <summary>
	/// This class describes the search parameters for the discovery of
	/// remoting network endpoints.
	/// </summary>
	[Serializable]
	public class NetworkEndPointSearch
	{
		private string typeNamespaceUrlPrefix;
		private string typeName;
		private string version;

		/// <summary>
		/// Initializes a new instance of the <see cref="NetworkEndPointSearch"/> class.
		/// </summary>
		/// <param name="typeNamespaceUrlPrefix">The namespace URL prefix.</param>
		/// <param name="typeName">Name of the type.</param>
		/// <param name="version">The version.</param>
		public NetworkEndPointSearch(string typeNamespaceUrlPrefix,
			string typeName, string version)
		{
			// Passing null for typeName or version widens the search to any name or any version.
			this.typeNamespaceUrlPrefix = typeNamespaceUrlPrefix;
			this.typeName = typeName;
			this.version = version;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NetworkEndPointSearch"/> class.
		/// </summary>
		/// <param name="endPointType">Cloned criteria from this type.</param>
		public NetworkEndPointSearch(NetworkEndPointType endPointType)
		{
			// Copy the search params from an endpoint type.
			typeNamespaceUrlPrefix = endPointType.TypeNamespaceUrl;
			// The type's full namespace URL becomes the prefix. Such a search matches that exact
			// namespace and any namespace below it at a slash boundary, and it requires the type's
			// name and version unless those are null.
			typeName = endPointType.TypeName;
			version = endPointType.Version;
		}

		/// <summary>
		/// Gets the namespace URL prefix.
		/// </summary>
		/// <value>The namespace URL prefix.</value>
		public string TypeNamespaceUrlPrefix
		{
			get
			{
				return typeNamespaceUrlPrefix;
			}
		}

		/// <summary>
		/// Gets the name of the type.
		/// </summary>
		/// <value>The name of the type.</value>
		public string TypeName
		{
			get
			{
				return typeName;
			}
		}

		/// <summary>
		/// Gets the version.
		/// </summary>
		/// <value>The version.</value>
		public string Version
		{
			get
			{
				return version;
			}
		}
	}
}
