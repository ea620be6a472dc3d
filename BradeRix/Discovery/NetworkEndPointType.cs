/*
 * Identifies a kind of endpoint by namespace URL, type name and version, and decides whether it
 * satisfies a NetworkEndPointSearch. Match requires all three checks to pass. The namespace must
 * equal the search prefix or extend it past a slash, and the name and version must be equal unless
 * the search leaves them null.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;

namespace BradeRix.Discovery
{
	/// <summary>
	/// This class describes a type of network remoting endpoint.
	/// </summary>
	[Serializable]
	public class NetworkEndPointType
	{
		private string typeNamespaceUrl;
		private string typeName;
		private string version;

		/// <summary>
		/// Initializes a new instance of the <see cref="NetworkEndPointType"/> class.
		/// </summary>
		/// <param name="typeNamespaceUrl">The type namespace URL.</param>
		/// <param name="typeName">Name of the type.</param>
		/// <param name="version">The version.</param>
		public NetworkEndPointType(string typeNamespaceUrl,
			string typeName, string version)
		{
			this.typeNamespaceUrl = typeNamespaceUrl;
			this.typeName = typeName;
			this.version = version;
		}

		/// <summary>
		/// Gets the type namespace URL.
		/// </summary>
		/// <value>The type namespace URL.</value>
		public string TypeNamespaceUrl
		{
			get
			{
				return typeNamespaceUrl;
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

		/// <summary>
		/// Checks to see if this endpoint's type matches the given search parameters.
		/// </summary>
		/// <param name="search">The search parameters to check against.</param>
		/// <returns>true if the type matches the search, false otherwise.</returns>
		public bool Match(NetworkEndPointSearch search)
		{
			// The checks short-circuit in order, so a namespace mismatch skips the name and
			// version tests.
			if(MatchTypeNamespaceUrlPrefix(search.TypeNamespaceUrlPrefix)
				&&MatchTypeName(search.TypeName)
				&&MatchVersion(search.Version))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private bool MatchVersion(string searchVersion)
		{
			// A null search version matches any version, including a null one; otherwise the
			// comparison is exact ordinal string equality.
			if(searchVersion==null) return true;
			return searchVersion == this.version;
		}

		private bool MatchTypeName(string searchTypeName)
		{
			if(searchTypeName==null) return true;
			return searchTypeName==this.typeName;
		}

		private bool MatchTypeNamespaceUrlPrefix(string typeNamespaceUrlPrefix)
		{
			// Unlike name and version, the prefix has no wildcard case. A namespace URL shorter
			// than the prefix can never start with it, so it is rejected up front.
			if(typeNamespaceUrl.Length < typeNamespaceUrlPrefix.Length) return false;
			// Example: prefix "ns/app" matches "ns/app" (equal length) and "ns/app/x" (the next
			// char is '/'). It does not match "ns/apps", where the next char is 's', so sibling
			// names that share a stem stay apart.
			if(typeNamespaceUrl.StartsWith(typeNamespaceUrlPrefix))
			{
				if(typeNamespaceUrl.Length==typeNamespaceUrlPrefix.Length)
				{
					// This is an exact match
					return true;
				}
				else if(typeNamespaceUrl[typeNamespaceUrlPrefix.Length]=='/')
				{
					// The match ends at a slash
					return true;
				}
				else return false;
			}
			else return false;
		}
	}
}
