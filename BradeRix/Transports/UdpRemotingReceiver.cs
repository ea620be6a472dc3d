/*
 * Turns framed blobs from a UdpBlobReceiver into objects. Blobs tagged RemotingBinary are
 * deserialized as UdpRemotingPacket, and PacketReceived is raised only when the packet's namespace
 * URL equals one added through AddApplicationNamespaceUrl. Deserialization goes through a binder
 * that resolves only this library's types. Everything runs on the blob receiver's listening
 * thread, and exceptions from deserialization or handlers propagate back to it, which drops the
 * rest of that datagram.
 */
using System;
using System.Collections;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization;
using System.Reflection;
using System.IO;

namespace BradeRix.Transports
{
	/// <summary>
	/// This class is used to receive UDP-based remoting packets (treated as
	/// messages).
	/// </summary>
	public class UdpRemotingReceiver
	{
		/// <summary>
		/// Stores the backing UDP receiver.
		/// </summary>
		private UdpBlobReceiver udpBlobReceiver;
		/// <summary>
		/// A list of application namespace URLs to listen on.
		/// </summary>
		private string[] applicationNamespaceUrlList = new string[0];

		/// <summary>
		/// Initializes a new instance of the <see cref="UdpRemotingReceiver"/> class.
		/// </summary>
		/// <param name="udpBlobReceiver">The backing UDP blob receiver.</param>
		public UdpRemotingReceiver(UdpBlobReceiver udpBlobReceiver)
		{
			this.udpBlobReceiver = udpBlobReceiver;
			// Subscribing in the constructor means blobs reach this receiver from the moment it
			// exists. Until a namespace URL is added, all of them are filtered out.
			this.udpBlobReceiver.BlobReceived +=new UdpBlobReceivedCallback(this.udpBlobReceiver_BlobReceived);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UdpRemotingReceiver"/> class.
		/// </summary>
		/// <param name="udpBlobReceiver">The backing UDP blob receiver.</param>
		/// <param name="applicationNamespaceUrl">An application namespace URL to start listening on.</param>
		public UdpRemotingReceiver(UdpBlobReceiver udpBlobReceiver,
			string applicationNamespaceUrl) : this(udpBlobReceiver)
		{
			AddApplicationNamespaceUrl(applicationNamespaceUrl);
		}

		/// <summary>
		/// Adds an application namespace URL to the receiver, so that
		/// remoting packets with that application namespace URL will be
		/// reported.
		/// </summary>
		/// <param name="applicationNamespaceUrl">The application namespace URL.</param>
		public void AddApplicationNamespaceUrl(string applicationNamespaceUrl)
		{
			// The list is rebuilt and the field swapped for a new array, so the listening thread
			// iterating the old array is never disturbed. Adding a URL that is already present
			// changes nothing.
			ArrayList namespaceUrls = new ArrayList(applicationNamespaceUrlList);

			if(!namespaceUrls.Contains(applicationNamespaceUrl))
			{
				namespaceUrls.Add(applicationNamespaceUrl);
				applicationNamespaceUrlList = (string[])namespaceUrls.ToArray(
					typeof(string));
			}
		}

		/// <summary>
		/// This event is fired when a remoting packet is received over UDP.
		/// </summary>
		public event UdpRemotingPacketReceivedCallback PacketReceived;

		private void udpBlobReceiver_BlobReceived(uint classification, byte[] data)
		{
			if(classification != BlobClassification.RemotingBinary)
			{
				// If the blob is not properly classified for a remoting packet, drop it.
				return;
			}

			BinaryFormatter formatter = new BinaryFormatter();
			// The sender also writes full assembly names, and LibraryTypeBinder compares those
			// against this library's FullName.
			formatter.AssemblyFormat = FormatterAssemblyStyle.Full;
			formatter.Binder = new LibraryTypeBinder();

			MemoryStream receiveStream = new MemoryStream(data);
			
			// The cast throws if the stream's root object is of some other type.
			UdpRemotingPacket remotingPacket = (UdpRemotingPacket)formatter.Deserialize(receiveStream);

			bool applicationNamespaceMatch=false;

			foreach(string applicationNamespaceUrl in applicationNamespaceUrlList)
			{
				// URLs are compared with ordinal string equality, so a difference in case or a
				// trailing slash means no match.
				if(applicationNamespaceUrl == remotingPacket.ApplicationNamespaceUrl)
				{
					applicationNamespaceMatch = true;
					break;
				}
			}

			if(applicationNamespaceMatch)
			{
				UdpRemotingPacketReceivedCallback callbacks = PacketReceived;
				if(callbacks!=null)
				{
					callbacks(remotingPacket.ApplicationNamespaceUrl, remotingPacket.Data);
				}
			}
		}

		/// <summary>
		/// Lets a received packet hold only this library's own types, so that bytes from the
		/// network can not make the formatter load and build any other type.
		/// </summary>
		private class LibraryTypeBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				Assembly library = typeof(UdpRemotingPacket).Assembly;
				// Both the exact assembly full name and the BradeRix. name prefix must match.
				// GetType with throwOnError true throws if the named type is absent, and every
				// other request throws SerializationException, so deserialization fails rather
				// than binding the type.
				if(assemblyName == library.FullName && typeName.StartsWith("BradeRix."))
				{
					return library.GetType(typeName, true);
				}
				throw new SerializationException("A remoting packet may not hold the type " + typeName + ".");
			}
		}
	}
}
