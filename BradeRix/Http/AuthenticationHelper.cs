/*
 * Static helpers for server-side HTTP Basic and Digest authentication. They detect the scheme in
 * an Authorization header, parse its credentials, and recompute and compare a Digest response
 * hash. They also build 401 challenge responses, and issue and check nonces that encode their own
 * expiry time. A Digest flow puts a GetExpirationTimeNonce nonce in the challenge. Each later
 * request is parsed with GetDigestAuthInfo and checked by CheckDigestHash, using the
 * GetUserRealmPasswordHash result, and then by ValidateExpirationTimeNonce. Every hash is
 * lowercase hex MD5 of UTF-8 text.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;
using System.Collections;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Runtime.Remoting.Channels;

using Welmetia.Core;

namespace BradeRix.Http
{
	/// <summary>
	/// Provides helpers for dealing with HTTP authentication.
	/// </summary>
	public class AuthenticationHelper
	{
		#region Constants

		/// <summary>
		/// The standard sortable pattern, which writes a date and time without any time zone.
		/// </summary>
		private const string c_nonceTimeFormat = "s";
		
		#endregion

		/// <summary>
		/// Prevent instantiability of class.
		/// </summary>
		private AuthenticationHelper()
		{

		}

		#region General

		/// <summary>
		/// Checks the authentication type for the given Authorization header text.
		/// </summary>
		/// <param name="authorizationHeader"></param>
		/// <returns></returns>
		public static AuthenticationType CheckAuthenticationType(string authorizationHeader)
		{			
			// Prefix checks are case-sensitive and need the trailing space, so lowercase "basic"
			// or a bare "Digest" gives None.
			if(authorizationHeader == null || authorizationHeader.Length == 0)
			{
				return AuthenticationType.None;
			}
			if(authorizationHeader.StartsWith("Basic "))
			{
				return AuthenticationType.Basic;
			}
			else if(authorizationHeader.StartsWith("Digest "))
			{
				return AuthenticationType.Digest;
			}
			else
			{
				return AuthenticationType.None;
			}
		}

		#endregion
		#region Basic Authentication

		/// <summary>
		/// Attempts to extract the Basic Authentication information from 
		/// an Authorization header.
		/// </summary>
		/// <param name="authorizationHeader"></param>
		/// <param name="user"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		public static bool GetBasicAuthInfo(string authorizationHeader, out string user, out string password)
		{			
			user = null;
			password = null;
			if(authorizationHeader == null)
				return false;
			if(!authorizationHeader.StartsWith("Basic "))
				return false;	
			
			try
			{
				// The part after the prefix is base64 text decoded as UTF-8. Invalid base64 lands
				// in the catch and returns false.
				string authValues = authorizationHeader.Substring("Basic ".Length);
				byte[] tokenBytes = Convert.FromBase64String(authValues);
				string userPass = Encoding.UTF8.GetString(tokenBytes);	
				// Splitting at the first colon only lets the password contain colons. A token with
				// no colon leaves one element, so the password index throws and false is returned,
				// with user possibly already set.
				string[] userPassSplit = userPass.Split(new char[]{':'}, 2);
				user = userPassSplit[0];
				password = userPassSplit[1];
				return true;	
			}
			catch
			{
				return false;
			}					
		}

		#endregion
		#region Digest Authentication

		/// <summary>
		/// Attempts to extract the Digest Authentication information from 
		/// an Authorization header.
		/// </summary>
		/// <param name="authorizationHeader"></param>
		/// <param name="properties"></param>
		/// <returns></returns>
		public static bool GetDigestAuthInfo(string authorizationHeader, out IDictionary properties)
		{						
			properties = null;
			if(authorizationHeader == null)
				return false;
			if(!authorizationHeader.StartsWith("Digest "))
				return false;	
			string authValues = authorizationHeader.Substring("Digest ".Length);

			// Break up the key value pairs into new, clean properties			
			properties = new ListDictionary();
			try
			{
				// Commas inside a quoted value, as in a uri, do not end a pair
				string[] keyValuePairs = Regex.Split(authValues, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
				// The split pattern matches only a comma followed by an even number of quotes up
				// to the end, which means a comma outside any quoted value.
				foreach(string keyValuePair in keyValuePairs)
				{
					// Each pair splits at the first '=', so values may contain '='. Spaces and
					// quotes are trimmed from both ends of key and value. A pair without '='
					// throws on the index, and a repeated key makes ListDictionary.Add throw. Both
					// cases return false with properties left partly filled.
					string[] kvSplit = keyValuePair.Split(new char[]{'='}, 2);				
					string key = kvSplit[0].Trim(new char[]{' ', '\"'});
					string value = kvSplit[1].Trim(new char[]{' ', '\"'});
					properties.Add(key, value);
				}
				return true;
			}
			catch
			{
				return false;
			}			
		}

		/// <summary>
		/// Generates the user-realm-password hash.
		/// </summary>
		/// <param name="username"></param>
		/// <param name="realm"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		public static string GetUserRealmPasswordHash(string username, string realm, string password)
		{			
			// This is the first Digest hash. For user u, realm r and password p, the text hashed
			// is u:r:p.
			return HashMD5(string.Format("{0}:{1}:{2}", username, realm, password));
		}

		/// <summary>
		/// Checks the digest hash against a request's digest hash.
		/// </summary>
		/// <param name="requestInfo"></param>
		/// <param name="userRealmPasswordHash"></param>
		/// <param name="method">The request's method, such as GET or POST.</param>
		/// <returns></returns>
		public static bool CheckDigestHash(IDictionary requestInfo, string userRealmPasswordHash, string method)
		{
			// Missing entries come back from the dictionary as null and format as empty text, so
			// the computed hash then cannot match.
			string uri = (string)requestInfo["uri"];
			string response = (string)requestInfo["response"];
				
			// Calculate hash
			string a2Fmt = string.Format("{0}:{1}", method, uri);
			// The second hash covers the request method and the uri exactly as the client sent it
			// in the header.
			string a2 = HashMD5(a2Fmt);
			string concatFmt;
			string computedResponse;
			// When the client sent qop, the text hashed is user-realm-password hash, nonce, nc,
			// cnonce, qop and method-uri hash, joined by colons. Without qop it is only the first
			// hash, the nonce and the method-uri hash.
			if(requestInfo["qop"] != null)
			{					
				concatFmt = "{0}:{1}:{2}:{3}:{4}:{5}";		
				string[] concatRefs = new string[6];
				concatRefs[0] = userRealmPasswordHash;
				concatRefs[1] = (string)requestInfo["nonce"];
				concatRefs[2] = (string)requestInfo["nc"];
				concatRefs[3] = (string)requestInfo["cnonce"];
				concatRefs[4] = (string)requestInfo["qop"];
				concatRefs[5] = a2;
				computedResponse = string.Format(concatFmt, concatRefs);							
			}
			else
			{					
				concatFmt = "{0}:{1}:{2}";
				string[] concatRefs = new string[3];
				concatRefs[0] = userRealmPasswordHash;
				concatRefs[1] = (string)requestInfo["nonce"];
				concatRefs[2] = a2;
				computedResponse = string.Format(concatFmt, concatRefs);
			}
			// The comparison below is ordinal and case-sensitive, so the client's response must be
			// in lowercase hex, as HashMD5 produces.
			string hash = HashMD5(computedResponse);

			// Authorize if hashes match
			if(response == hash)
			{
				return true;
			}			
			return false;
		}

		/// <summary>
		/// Generates a basic 401 Authentication Required response for the specified realm
		/// with no visible content in the body of the message.
		/// </summary>
		/// <param name="realm"></param>
		/// <returns></returns>
		public static WebResponseInfo CreateBasicAuthenticationFailureResponse(string realm)
		{
			Stream responseBody = StringHelper.CreateMemoryStream("Authentication is required for this site.");
			
			ITransportHeaders responseHeaders = new TransportHeaders();
			// The __HttpStatusCode and __HttpReasonPhrase entries set the 401 status line of the
			// response.
			responseHeaders["__HttpStatusCode"] = "401";
			responseHeaders["__HttpReasonPhrase"] = "Unauthorized";
			responseHeaders["Content-Type"] = "text/plain";
			responseHeaders["Connection"] = "Close";
			// The realm is placed between quotes exactly as given, without escaping.
			responseHeaders["WWW-Authenticate"] = string.Format("Basic realm=\"{0}\"", realm);							

			return new WebResponseInfo(responseHeaders, responseBody);
		}

		/// <summary>
		/// Generates a 401 Authentication Required response for the specified realm
		/// with no visible content in the body of the message that includes a
		/// challenge to perform Digest Authentication with the specified domain
		/// and nonce (the extra security token).
		/// </summary>
		/// <param name="realm"></param>
		/// <param name="domain"></param>
		/// <param name="nonce"></param>
		/// <returns></returns>
		public static WebResponseInfo CreateDigestAuthenticationFailureResponse(string realm, string domain, string nonce)
		{
			// Delegates with stale=false, which tells the client its credentials were rejected
			// rather than its nonce expired.
			return CreateDigestAuthenticationFailureResponse(realm, domain, nonce, false);
		}

		/// <summary>
		/// Same as CreateDigestAuthenticationFailureResponse() except that
		/// the nonceStale parameter is supplied to indicate that the client
		/// should be allowed to try the login again because the nonce has
		/// merely expired as opposed to being false (this behavior only works
		/// on IE & Mozilla). 
		/// </summary>
		/// <param name="realm"></param>
		/// <param name="domain"></param>
		/// <param name="nonce"></param>
		/// <param name="nonceStale"></param>
		/// <returns></returns>
		public static WebResponseInfo CreateDigestAuthenticationFailureResponse(string realm, string domain, string nonce, bool nonceStale)
		{
			Stream responseBody = StringHelper.CreateMemoryStream("Authentication is required for this site.");		
		
			ITransportHeaders responseHeaders = new TransportHeaders();
			responseHeaders["__HttpStatusCode"] = "401";
			responseHeaders["__HttpReasonPhrase"] = "Unauthorized";
			responseHeaders["Content-Type"] = "text/plain";
			responseHeaders["Connection"] = "Close";
			// The challenge offers MD5 with qop auth and auth-int. stale=true lets the client
			// retry with the new nonce.
			responseHeaders["WWW-Authenticate"] = 
				string.Format(@"Digest realm=""{0}"", domain=""{1}"", nonce=""{2}"", stale={3}, algorithm=MD5, qop=""auth,auth-int""", realm, domain, nonce, nonceStale ? "true" : "false");			

			return new WebResponseInfo(responseHeaders, responseBody);
		}

		private static string HashMD5(string data)
		{			
			// Returns the MD5 of the UTF-8 bytes as 32 lowercase hex characters, two per byte.
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			byte[] hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(data));
			string hashString = "";
			for (int i=0; i < hashBytes.Length ;i++) 
				hashString += string.Format("{0:x02}", hashBytes[i]);			
			return hashString;
		}

		private static string KD(string secret, string data)
		{			
			// Joins secret and data with a colon and hashes the result with HashMD5.
			return HashMD5(secret + ":" + data);
		}

		/// <summary>
		/// Generates a nonce string that is good until the specified expiration 
		/// time is reached.
		/// </summary>
		/// <param name="expirationTime"></param>
		/// <returns></returns>
		public static string GetExpirationTimeNonce(DateTime expirationTime)
		{
			// The 's' pattern writes the time as 19 characters with no zone, so the caller must
			// pass UTC to match the UtcNow comparison in ValidateExpirationTimeNonce. Those 19
			// bytes encode to 28 base64 characters ending in "==", trimmed to 26.
			string str = expirationTime.ToString(c_nonceTimeFormat, CultureInfo.InvariantCulture);
			string strB64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
			strB64 = strB64.TrimEnd(new char[]{'='});
			return strB64;
		}

		/// <summary>
		/// Validates an expiration time nonce and determines if it has expired or not.
		/// </summary>
		/// <returns></returns>
		public static bool ValidateExpirationTimeNonce(string nonce)
		{
			// We need to pad the base64 string with '=' to force it
			// to be a multiple of 4 for .NET's ability to parse it
			try
			{
				// Restores the stripped padding. A 26-character nonce gives 26 % 4 = 2, so "==" is
				// added for 28 characters. A null nonce throws here and the catch returns false.
				switch(nonce.Length % 4)
				{
					case 1:
						nonce += "===";
						break;
					case 2:
						nonce += "==";
						break;
					case 3:
						nonce += "=";
						break;
					default:
						break;
				}

				// Parse out the expiration time and compare it
				byte[] bytes = Convert.FromBase64String(nonce);
				string str = Encoding.UTF8.GetString(bytes);			
				// Any text not in the exact sortable layout throws and returns false. The nonce is
				// valid only while its parsed time is still later than UtcNow.
				DateTime expirationTime = DateTime.ParseExact(str, c_nonceTimeFormat, CultureInfo.InvariantCulture);
				if(expirationTime > DateTime.UtcNow)
					return true;
				return false;
			}
			catch
			{
				return false;
			}
		}

		#endregion
	}
}
