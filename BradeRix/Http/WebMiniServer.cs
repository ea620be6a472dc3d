/*
 * Base class for a small HTTP server built on the remoting HttpServerChannel. Initialize creates
 * the channel with a sink provider that routes each request back to CallHandleRequest.
 * CallHandleRequest wraps the request data, calls the virtual HandleRequest and unpacks its result
 * into the out parameters. The default HandleRequest checks Basic or Digest credentials against
 * Password, answers unauthorised requests with a Digest challenge, and otherwise returns a fixed
 * XML body. Initialize must run before UrlPrefix or any request handling.
 */
using System;
using System.Net;
using System.Text;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Security.Cryptography;
using System.IO;

using Welmetia.Core;

namespace BradeRix.Http
{	
	/// <summary>
	/// A tiny web server. It listens on an HTTP server channel bound to a free port and
	/// passes every request to HandleRequest, which derived classes may override to
	/// produce their own responses.
	/// </summary> 
	public abstract class WebMiniServer
	{		
		#region Fields		
	
		/// <summary>
		/// Set only by Initialize and null until then.
		/// </summary>
		private HttpServerChannel channel;
		private string password;

		#endregion

		/// <summary>
		/// Creates a new instance of a WebMiniServer.
		/// </summary>
		public WebMiniServer()
		{
		}	

		/// <summary>
		/// Initializes this miniserver with our own listeners to  
		/// process the request.
		/// </summary>
		public void Initialize()
		{
			IDictionary properties = new Hashtable();
			properties["port"] = 0; 			

			// Provide a sink chain for our channel
			IServerChannelSinkProvider serverSinkProvider = new WebMiniServerChannelSinkProvider(this);

			// Create our own channel to capture requests and transform them, use a random free port
			channel = new HttpServerChannel(properties, serverSinkProvider);			
		}

		/// <summary>
		/// Gets the its url prefix/channel address/channel url.
		/// </summary>
		public string UrlPrefix
		{
			get
			{
				// Reads the address from the channel, so it includes the port the system chose at
				// creation. Calling it before Initialize throws NullReferenceException.
				return channel.GetChannelUri();
			}
		}

		/// <summary>
		/// Gets or sets the password that the default HandleRequest asks of every user. While
		/// none is set, no one is let in.
		/// </summary>
		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				// Read on every request, so a change applies to the next one. Digest nonces
				// already issued stay usable until they expire.
				password = value;
			}
		}

		internal void CallHandleRequest(string requestUri, IDictionary queryProps, ITransportHeaders requestHeaders, Stream requestStream, 
			out ITransportHeaders responseHeaders, out Stream responseStream)
		{
			WebRequestInfo webRequestInfo = 
				new WebRequestInfo(requestUri, queryProps, requestHeaders, requestStream);
			// A null result from HandleRequest gives null headers and a null stream to the caller.
			WebResponseInfo webResponseInfo = HandleRequest(webRequestInfo);
			if(webResponseInfo != null)
			{
				responseHeaders = webResponseInfo.ResponseHeaders;
				responseStream = webResponseInfo.ResponseStream;
			}
			else
			{
				responseHeaders = null;
				responseStream = null;
			}		
		}

		#region Handler Methods

		#region generic

		/// <summary>
		/// Handles the actual request. Override this method if you want to handle the request/response yourself.
		/// </summary>
		/// <param name="webRequestInfo">The request URI, query properties, transport headers and input-stream of the request.</param>
		/// <returns>The response created by this method.</returns>
		protected virtual WebResponseInfo HandleRequest(WebRequestInfo webRequestInfo)
		{
			ITransportHeaders requestHeaders = webRequestInfo.RequestHeaders;

			// Attempt to log in
			ITransportHeaders responseHeaders = null;
			Stream responseBody = null;			
			bool bAuthorized = false;
			// The verb comes from the transport headers and serves as the method in the Digest
			// hash.
			string verb = (string)requestHeaders["__RequestVerb"];
			Console.WriteLine(verb);
			string authorization = (string)requestHeaders["Authorization"];
			// With no Authorization header, or a scheme other than Basic or Digest, bAuthorized
			// stays false and the challenge below is returned.
			if(authorization != null)
			{
				// Check for Basic authorization
				if(StringHelper.StartsWithIgnoreCase(authorization, "Basic "))
				{
					// Attempt to log in using Basic authentication
					string user, password;
					if(AuthenticationHelper.GetBasicAuthInfo(authorization, out user, out password))
					{
						Console.WriteLine("User: " + user);
						// Only the password is compared, so any user name is accepted. A null
						// Password never equals the decoded password, which is never null.
						bAuthorized = (password == Password);
					}
				}

				// Check for Digest authorization
				else if(StringHelper.StartsWithIgnoreCase(authorization, "Digest ")
					&& authorization.Length > "Digest ".Length)
				{
					// Attempt to log in using Digest authentication
					IDictionary properties;
					if(!AuthenticationHelper.GetDigestAuthInfo(authorization, out properties))
					{
						Console.WriteLine("error");
					}
					string username = (string)properties["username"];
					string realm = (string)properties["realm"];
					string password = Password;
					// The user name and realm come from the client's header, and the hash is
					// rebuilt from them with the current Password.
					string userRealmPasswordHash = AuthenticationHelper.GetUserRealmPasswordHash(username, realm, password);
					bool bVerified = AuthenticationHelper.CheckDigestHash(properties, userRealmPasswordHash, verb);
					
					Console.WriteLine("Hash Verified: " + bVerified);							
					// Access needs all three: a matching response hash, a Password that is set,
					// and a nonce whose embedded expiry is still ahead of UtcNow.
					bAuthorized = bVerified && password != null && AuthenticationHelper.ValidateExpirationTimeNonce((string)properties["nonce"]);
				}
			}		
			// Every failure gets the same Digest challenge, with a fresh nonce valid for two hours
			// and stale=false.
			if(!bAuthorized)
			{
				// Provide a failure response for Digest authorization
				return AuthenticationHelper.CreateDigestAuthenticationFailureResponse("ControlPanel", "/controlPanel", AuthenticationHelper.GetExpirationTimeNonce(DateTime.UtcNow.AddHours(2)));
			}				
			
			// Attempt to retrieve content
			string contentType = null;
			
			// Provide our content
			contentType = "text/xml";					
			// The body is a fixed XML sample served as text/xml.
			responseBody = StringHelper.CreateMemoryStream("<test><hello>test</hello></test>");

			if(responseBody == null)
			{
				return WebResponseInfo.CreateFileNotFoundResponse();
			}

			responseHeaders = new TransportHeaders();
			// Status 200 is set through the same double-underscore keys that the failure responses
			// use.
			responseHeaders["__HttpStatusCode"] = "200";
			responseHeaders["__HttpReasonPhrase"] = "OK";
			responseHeaders["Content-Type"] = contentType;  
			responseHeaders["Connection"] = "Close";
			return new WebResponseInfo(responseHeaders, responseBody);
		}

		private string Hash(string data)
		{			
			// Gives the MD5 of the UTF-8 text as lowercase hex, the same as
			// AuthenticationHelper.HashMD5.
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			byte[] hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(data));
			string hashString = "";
			for (int i=0; i < hashBytes.Length ;i++) 
				hashString += string.Format("{0:x02}", hashBytes[i]);			
			return hashString;
		}

		private string KD(string secret, string data)
		{			
			// Hashes secret and data joined by a colon.
			return Hash(secret + ":" + data);
		}

		#endregion	
		
		#endregion
	}
}
