/*
 * Adapts a remoting server channel sink into a small web-request pipeline. For each request,
 * ProcessMessage reads the URI from the "__RequestUri" transport header and splits off the query
 * string. It parses the query into a Hashtable and hands the path, table, headers and body to
 * WebMiniServer.CallHandleRequest, which fills in the response headers and stream. Any exception
 * becomes a plain-text 500 response. WebRequestInfo and WebResponseInfo are read-only holders for
 * these request and response parts.
 */
using System;
using System.IO;
using System.Web;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

using Welmetia.Core;

namespace BradeRix.Http
{
	internal class WebMiniServerChannelSink: IServerChannelSink
	{
		private WebMiniServer webServer;
		private IServerChannelSink nextSink;

		internal WebMiniServerChannelSink(WebMiniServer webServer, IServerChannelSink nextSink)
		{
			this.webServer = webServer;
			this.nextSink = nextSink;
		}

		/// <summary>
		/// Example: "/page?a=1&amp;b=x=y&amp;b" yields requestUri "/page" and the table {a:"1",
		/// b:""}. Only the first '?' and each pair's first '=' split, so b's first value is "x=y",
		/// and the later bare "b" overwrites it. Nothing is URL-decoded.
		/// </summary>
		public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
		{
			// responseHeaders is left unset here because both the try path (via
			// CallHandleRequest's out parameter) and the catch path assign it.
			responseMsg = null;
			responseStream = null;

			try
			{
				string requestUri;
				// If the header is absent, requestUri is null and IndexOf throws, which the catch
				// below turns into a 500.
				requestUri = (string) requestHeaders["__RequestUri"];

				string queriesString = null;
				int queryDelimiter = requestUri.IndexOf('?');

				if (queryDelimiter != -1)
				{
					queriesString = requestUri.Substring(queryDelimiter + 1);
					requestUri = requestUri.Substring(0, queryDelimiter);
				}

				Hashtable queryProperties = new Hashtable();

				if (queriesString != null)
				{
					string[] queries = queriesString.Split('&');
					foreach (string query in queries)
					{
						int queryEquals = query.IndexOf('=');

						if (queryEquals != -1)
						{
							string property = query.Substring(0, queryEquals);
							string value = query.Substring(queryEquals + 1);

							// The indexer is used rather than Add, so a repeated key replaces the
							// earlier value instead of throwing.
							queryProperties[property] = value;
						}
						else
							queryProperties[query] = String.Empty;
					}
				}

				webServer.CallHandleRequest(requestUri, queryProperties, requestHeaders, requestStream, out responseHeaders, out responseStream);
			}
			catch (Exception)
			{
				// Parse errors and exceptions from the handler both land here. responseMsg stays
				// null, since only the stream and headers carry the reply.
				responseStream = StringHelper.CreateMemoryStream("An error has occurred.");
				responseHeaders = new TransportHeaders();
				responseHeaders["__HttpStatusCode"] = "500";
				responseHeaders["__HttpReasonPhrase"] = "Internal Server Error";
				responseHeaders["Content-Type"] = "text/plain";
				responseHeaders["Connection"] = "Close";
			}

			// Returning Complete tells the sink stack that the response is already built, whether
			// by the handler or by the error path.
			return ServerProcessing.Complete;
		}

		public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
		{
			throw new NotSupportedException();
		}

		public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
		{
			return null;
		}

		public IServerChannelSink NextChannelSink
		{
			get
			{
				return this.nextSink;
			}

			set
			{
				this.nextSink = value;
			}
		}

		public IDictionary Properties
		{
			get
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Bundles what ProcessMessage parsed from a request. Its constructor is internal, so only this
	/// assembly creates instances.
	/// </summary>
	public class WebRequestInfo
	{
		private string requestUri;
		private IDictionary queryProperties;
		private ITransportHeaders requestHeaders;
		private Stream requestStream;	

		internal WebRequestInfo(string requestUri, IDictionary queryProperties, ITransportHeaders requestHeaders, Stream requestStream)
		{
			this.requestUri = requestUri;
			this.queryProperties = queryProperties;
			this.requestHeaders = requestHeaders;
			this.requestStream = requestStream;
		}

		public string RequestUri
		{
			get
			{
				return this.requestUri;
			}
		}

		public IDictionary QueryProperties
		{
			get
			{
				return this.queryProperties;
			}
		}

		public ITransportHeaders RequestHeaders
		{
			get
			{
				return this.requestHeaders;
			}
		}

		public Stream RequestStream
		{
			get
			{
				return this.requestStream;
			}
		}
	}

	/// <summary>
	/// Pairs response headers with a body stream. Its public constructor lets request handlers
	/// build their own replies.
	/// </summary>
	public class WebResponseInfo
	{
		private ITransportHeaders responseHeaders;
		private Stream responseStream;

		public WebResponseInfo(ITransportHeaders responseHeaders, Stream responseStream)
		{
			this.responseHeaders = responseHeaders;
			this.responseStream = responseStream;
		}

		public ITransportHeaders ResponseHeaders
		{
			get
			{
				return this.responseHeaders;
			}
		}

		public Stream ResponseStream
		{
			get
			{
				return this.responseStream;
			}
		}

		/// <summary>
		/// Builds a plain-text 404 with the same header keys, content type and Connection: Close
		/// that the 500 path uses.
		/// </summary>
		public static WebResponseInfo CreateFileNotFoundResponse()
		{
			Stream responseStream;
			ITransportHeaders responseHeaders;
			responseStream = StringHelper.CreateMemoryStream("File not found.");
			responseHeaders = new TransportHeaders();
			responseHeaders["__HttpStatusCode"] = "404";
			responseHeaders["__HttpReasonPhrase"] = "File Not Found";
			responseHeaders["Content-Type"] = "text/plain";
			responseHeaders["Connection"] = "Close";

			return new WebResponseInfo(responseHeaders, responseStream);
		}
	}
}
