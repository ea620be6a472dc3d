/*
 * Serves shares to web browsers over HTTP through a single private instance of the base web server
 * class, which InitializeThis creates. GetUriForRemoteDesktopShare builds an address from the
 * channel prefix and the share's Count. HandleRequest turns that path back into a share with
 * RemoteDesktopShare.FindShareForObjectUri. Every request for a share must pass digest
 * authentication against the hash the share stored when it was created. An authenticated request
 * then gets either the HTML viewer page or, when the query has an image key, the latest JPEG of
 * the share's window; anything not found gets a not-found response.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;

namespace SolneLio.DesktopSharing {

	internal class HttpListener : BradeRix.Http.WebMiniServer {

		/// <summary>
		/// The only instance; InitializeThis must run before ChannelUri or
		/// GetUriForRemoteDesktopShare read it.
		/// </summary>
		private static HttpListener s_instance;


		private HttpListener() {
			
		}
		
		internal static void InitializeThis() {
			// The constructor is private, so this is the one place a listener is created.
			s_instance = new HttpListener();
			s_instance.Initialize();
		}

		internal static string ChannelUri {
			get {return s_instance.UrlPrefix;}
		}

		internal static string GetUriForRemoteDesktopShare(RemoteDesktopShare share) {
			// Example: a share with Count 3 gets the prefix followed by /3, which
			// FindShareForObjectUri parses back to 3.
			return ChannelUri + "/" + share.Count;
		}
	
		protected override BradeRix.Http.WebResponseInfo HandleRequest(BradeRix.Http.WebRequestInfo webRequestInfo) {
			string requestUri = webRequestInfo.RequestUri;
			IDictionary queryProperties = webRequestInfo.QueryProperties;
			ITransportHeaders requestHeaders = webRequestInfo.RequestHeaders;
			
			ITransportHeaders responseHeaders = null;
			Stream responseStream = null;
			string contentType = null;
			
			// Null when the path names no share, or when the share was removed or collected; the
			// response stream then stays null and the request ends as not found.
			RemoteDesktopShare remoteDesktopShare = RemoteDesktopShare.FindShareForObjectUri(requestUri);
			if (remoteDesktopShare != null) {
				// Check authentication
				string authorization = (string) requestHeaders["Authorization"];
				// The session ID serves as the realm, the same value the share mixed into its
				// stored user-realm-password hash, so the challenge and the check agree.
				string realm = RemoteDesktopShare.LocalGetSessionID(remoteDesktopShare);
				string uri = "/";
				// Every challenge carries a fresh nonce built from an expiry two hours from now.
				string nonce = BradeRix.Http.AuthenticationHelper.GetExpirationTimeNonce(DateTime.UtcNow.AddHours(2));
				string userRealmPasswordHash = RemoteDesktopShare.LocalGetUserRealmPasswordHash(remoteDesktopShare);
				
				IDictionary authProperties = null;
				if (!BradeRix.Http.AuthenticationHelper.GetDigestAuthInfo(authorization, out authProperties)) {
					return BradeRix.Http.AuthenticationHelper.CreateDigestAuthenticationFailureResponse(realm, uri, nonce);
				}

				// The request verb is part of the digest, so it is taken from the transport
				// headers.
				if (!BradeRix.Http.AuthenticationHelper.CheckDigestHash(authProperties, userRealmPasswordHash, (string) requestHeaders["__RequestVerb"])) {
					return BradeRix.Http.AuthenticationHelper.CreateDigestAuthenticationFailureResponse(realm, uri, nonce);
				}

				if (!BradeRix.Http.AuthenticationHelper.ValidateExpirationTimeNonce((string) authProperties["nonce"])) {
					// Only this failure passes true: the hash already matched, and just the nonce
					// failed its time check.
					return BradeRix.Http.AuthenticationHelper.CreateDigestAuthenticationFailureResponse(realm, uri, nonce, true);
				}

				// Any value of the image key selects the picture; the page's script adds a time
				// value, so each reload uses a new address.
				if (queryProperties["image"] != null) {
					WindowStateInfo windowStateInfo = RemoteDesktopShare.LocalGetImage(remoteDesktopShare, "0");
					// Null when no snapper is registered under this window ID; the request then
					// ends as not found.
					if (windowStateInfo != null) {
						responseStream = new MemoryStream(windowStateInfo.ImageBytes);
						contentType = "image/jpeg";
					}
				} else {
					// Write Html main document
					string html = 
						  "<HTML><HEAD><TITLE>"
						+ RemoteDesktopShare.LocalGetSessionName(remoteDesktopShare)
						+ " - Welmetia SolneLio Desktop Sharing</TITLE></HEAD>"
						+ "<BODY style='margin: 10px; font-size: 12px; font-family: Verdana' onresize='javascript:performScale()'>"
						+ "<form name='form1'>"
						+ "<div style='margin-bottom: 8px'>Download SolneLio Desktop Sharing from <a style='color: blue' target='_blank' href='http://welmetia.example'>http://welmetia.example</a></div>"
						+ "<table align=center border=0 cellspacing=0 cellpadding=0>"
						+ "<tr><td><img src=\"" + requestUri +  "?image=1\" name=\"screenshot\" onload=\"javascript:performScale()\"> </td></tr>"
						+ "</table>"
						+ "<script language=\"JavaScript\"><!-- " + "\r\n"
						+ "var imgWidth = -1, imgHeight = -1, scaleImg = 0; " + "\r\n"
						+ "function performScale(){ " + "\r\n"
						+ "   return; " + "\r\n"
						+ "} " + "\r\n"
						+ "function reloadImage() { " + "\r\n"
						+ "   var now = new Date(); " + "\r\n"
						+ "   if (document.images) { " + "\r\n"
						+ "       document.screenshot.src = '" + requestUri + "?image=1&time=' + now.getTime(); " + "\r\n"
						+ "   } " + "\r\n"
						+ "   setTimeout('reloadImage()', 2000); " + "\r\n"
						+ "} " + "\r\n"
						+ "setTimeout('reloadImage()', 2000); " + "\r\n"
						+ "//--></script>"
						+ "</form>"
						+ "</BODY></HTML>";
					// The page shows the image and its script reloads it every 2000 ms.
					responseStream = Welmetia.Core.StringHelper.CreateMemoryStream(html);
					contentType = "text/html";
				}
			}

			if (responseStream == null) {
				return BradeRix.Http.WebResponseInfo.CreateFileNotFoundResponse();
			}
			else {
				responseHeaders = new TransportHeaders();
				// The double-underscore keys carry the status code and reason phrase rather than
				// real headers; Connection Close ends the connection after each response.
				responseHeaders["__HttpStatusCode"] = "200";
				responseHeaders["__HttpReasonPhrase"] = "OK";
				responseHeaders["Content-Type"] = contentType;
				responseHeaders["Connection"] = "Close";
				
				return new BradeRix.Http.WebResponseInfo(responseHeaders, responseStream);
			}
		}
	}

}
