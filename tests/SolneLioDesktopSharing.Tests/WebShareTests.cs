/*
 * Drives the share's web listener with HttpWebRequest and hand-built Digest answers. A share gets
 * a 401 challenge whose realm is its session ID, and a correct answer returns the HTML page, a
 * POST result and the JPEG image. A wrong password, an expired nonce and an unknown share are
 * refused, and a stopped share leaves discovery and answers 404. Get, Challenge and Authorization
 * are the helpers every test shares, and each test stops its share in finally so no share outlives
 * the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

using SolneLio.DesktopSharing;
using Xunit;
using HttpListener = SolneLio.DesktopSharing.HttpListener;

namespace SolneLioDesktopSharing.Tests
{
	public class WebShareTests
	{
		[Fact]
		public void ABrowserGetsThePageAndImageAfterTheDigestHandshake()
		{
			TheProgram.Start();
			RemoteDesktopShare share = DesktopShareManager.ShareDesktop("Web Desktop", "webpass");
			try
			{
				// Waits until the share has produced its first image, so the page and image
				// requests below have something to serve.
				TheProgram.WaitFor(() => RemoteDesktopShare.LocalGetImage(share, "0"), 10000);
				string address = HttpListener.GetUriForRemoteDesktopShare(share);

				HttpWebResponse challenge = Get(address, null);
				Assert.Equal(HttpStatusCode.Unauthorized, challenge.StatusCode);
				string realm = Challenge(challenge, "realm");
				Assert.Equal(share.NetworkInfo.SessionID, realm);

				HttpWebResponse page = Get(address, Authorization(address, realm, Challenge(challenge, "nonce"), "webpass"));
				Assert.Equal(HttpStatusCode.OK, page.StatusCode);
				Assert.Equal("text/html", page.ContentType);
				string path = new Uri(address).AbsolutePath;
				Assert.Contains(path + "?image=1", Body(page));
				// The POST reuses the same nonce, with the method folded into the hash.
				HttpWebResponse posted = Get(address, Authorization(address, realm, Challenge(challenge, "nonce"), "webpass", null, "POST"), "POST");
				Assert.Equal(HttpStatusCode.OK, posted.StatusCode);

				// As the page reloads it, and with qop=auth as browsers answer.
				string imageUri = path + "?image=1&time=1234";
				// The digest uri here includes the query, and the JPEG length must match the
				// share's current image bytes.
				HttpWebResponse image = Get(address + "?image=1&time=1234", Authorization(imageUri, realm, Challenge(challenge, "nonce"), "webpass", "auth"));
				Assert.Equal("image/jpeg", image.ContentType);
				Assert.Equal(RemoteDesktopShare.LocalGetImage(share, "0").ImageBytes.Length, image.ContentLength);
			}
			finally
			{
				DesktopShareManager.StopSharing(share);
			}
		}

		[Fact]
		public void AWrongPasswordAnExpiredNonceAndAnUnknownShareAreRefused()
		{
			TheProgram.Start();
			RemoteDesktopShare share = DesktopShareManager.ShareDesktop("Web Desktop", "webpass");
			try
			{
				string address = HttpListener.GetUriForRemoteDesktopShare(share);
				HttpWebResponse challenge = Get(address, null);
				string realm = Challenge(challenge, "realm");

				HttpWebResponse wrong = Get(address, Authorization(address, realm, Challenge(challenge, "nonce"), "guess"));
				Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
				// stale=false marks the answer itself as wrong, as opposed to the old nonce below.
				Assert.Equal("false", Challenge(wrong, "stale"));

				// The nonce is the base64 of a sortable UTC time one minute back with padding
				// trimmed; the server takes it as expired and answers stale=true.
				string expiredNonce = Convert.ToBase64String(Encoding.UTF8.GetBytes(DateTime.UtcNow.AddMinutes(-1).ToString("s"))).TrimEnd('=');
				HttpWebResponse stale = Get(address, Authorization(address, realm, expiredNonce, "webpass"));
				Assert.Equal(HttpStatusCode.Unauthorized, stale.StatusCode);
				Assert.Equal("true", Challenge(stale, "stale"));

				Assert.Equal(HttpStatusCode.NotFound, Get(HttpListener.ChannelUri + "/999999", null).StatusCode);
			}
			finally
			{
				DesktopShareManager.StopSharing(share);
			}
		}

		[Fact]
		public void StopSharingTakesTheShareOffDiscoveryAndTheWeb()
		{
			TheProgram.Start();
			RemoteDesktopShare share = DesktopShareManager.ShareDesktop("Stopped Desktop", "webpass");
			string address = HttpListener.GetUriForRemoteDesktopShare(share);
			Assert.Contains(share.NetworkInfo, AppState.Platform.LocalEndPoints.GetAllEndPoints());

			DesktopShareManager.StopSharing(share);

			Assert.DoesNotContain(share.NetworkInfo, AppState.Platform.LocalEndPoints.GetAllEndPoints());
			Assert.Equal(HttpStatusCode.NotFound, Get(address, null).StatusCode);
		}

		internal static HttpWebResponse Get(string address, string authorization, string method = "GET")
		{
			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(address);
			request.Method = method;
			// A POST with no body sets its Content-Length to zero explicitly.
			if (method == "POST")
			{
				request.ContentLength = 0;
			}
			if (authorization != null)
			{
				request.Headers["Authorization"] = authorization;
			}
			try
			{
				return (HttpWebResponse) request.GetResponse();
			}
			catch (WebException e) when (e.Response != null)
			{
				return (HttpWebResponse) e.Response;
			}
		}

		private static string Body(HttpWebResponse response)
		{
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				return reader.ReadToEnd();
			}
		}

		private static string Challenge(HttpWebResponse response, string name)
		{
			// Captures the value after name=, with or without a leading quote, up to the next
			// quote or comma; gives an empty string when the header lacks that name.
			return Regex.Match(response.Headers["WWW-Authenticate"], name + "=\"?([^\",]*)").Groups[1].Value;
		}

		/// <summary>
		/// A Digest answer as RFC 2617 gives it, for the empty user name, with or without qop.
		/// </summary>
		private static string Authorization(string address, string realm, string nonce, string password, string qop = null, string method = "GET")
		{
			// Strings starting with / are used as the digest uri as they are; full addresses are
			// cut to their path, which drops any query.
			string uri = address.StartsWith("/") ? address : new Uri(address).AbsolutePath;
			string middle = qop == null ? nonce : nonce + ":00000001:0a4f113b:" + qop;
			// The first hash is of ":realm:password" because the user name is empty; with qop the
			// middle adds the fixed nc 00000001 and cnonce 0a4f113b, which the header below
			// repeats.
			string response = Md5(Md5(":" + realm + ":" + password) + ":" + middle + ":" + Md5(method + ":" + uri));
			string answer = "Digest username=\"\", realm=\"" + realm + "\", nonce=\"" + nonce + "\", uri=\"" + uri + "\", response=\"" + response + "\"";
			return qop == null ? answer : answer + ", qop=" + qop + ", nc=00000001, cnonce=\"0a4f113b\"";
		}

		private static string Md5(string text)
		{
			using (MD5 md5 = MD5.Create())
			{
				// Hex in lower case, two digits per byte, as Digest expects.
				return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
			}
		}
	}
}
