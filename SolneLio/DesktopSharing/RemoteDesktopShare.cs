/*
 * Holds one desktop share: a remoting object published on construction, with its session ID, name,
 * password hashes and the window snappers that supply images. A static table maps each share's
 * object URI to a weak reference. FindShareForObjectUri resolves either that URI or a slash plus
 * the share's Count, which is how the HTTP listener reaches a share. Remote clients go through
 * GetWindowShareEntries and GetImage, both gated by CheckPassword. Local code uses the static
 * Local members to read fields and to add, remove and stop snappers, and LocalRemoveShare drops
 * the share from the table so later lookups fail.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace SolneLio.DesktopSharing {
	
	public class RemoteDesktopShare : MarshalByRefObject, IRemoteDesktopShare {

		/// <summary>
		/// The user name the digest hash is built with in the constructor; browsers must send the
		/// same name.
		/// </summary>
		public const string HttpDigestUserName = "";
		
		private const string c_passwordSalt = "2GSA327";

		private DesktopShareHostNetworkInfo networkInfo;
		/// <summary>
		/// A process-wide sequence number taken from s_count, starting at 1 for the first share; it
		/// forms the numeric web address.
		/// </summary>
		private int count;
		private string sessionID;
		private string sessionName;
		private string passwordHash;
		/// <summary>
		/// Digest hash of the user name, the session ID as realm, and the password; HttpListener
		/// checks requests against it.
		/// </summary>
		private string userRealmPasswordHash;
		/// <summary>
		/// Maps window ID to WindowImageSnapper; adding a second snapper with the same ID replaces
		/// the first.
		/// </summary>
		private Hashtable windowSnappers = new Hashtable();
		
		public RemoteDesktopShare(string sessionName, string password) {
			count = Interlocked.Increment(ref s_count);
			sessionID = Guid.NewGuid().ToString();
			this.sessionName = sessionName;
			this.passwordHash = HashPassword(password);
			this.userRealmPasswordHash = BradeRix.Http.AuthenticationHelper.GetUserRealmPasswordHash(HttpDigestUserName, sessionID, password);

			// Marshal must come first, because it gives the object the URI that the next lines use
			// as the table key.
			RemotingServices.Marshal(this);
			lock (s_shareTable) {
				// A weak reference, so the table itself does not keep the share alive; a collected
				// share reads back as null.
				s_shareTable[RemotingServices.GetObjectUri(this)] = new WeakReference(this);
			}
		}

		internal static RemoteDesktopShare FindShareForObjectUri(string objectUri) {
			// Example: /3 gives 3 and a lookup by count, while /abc or a path without the leading
			// slash gives -1 and an exact URI lookup.
			int uriCount = CheckUriForCount(objectUri);
			if (uriCount < 0) {
				// Non-count objectUri
				WeakReference weakReference = (WeakReference) s_shareTable[objectUri];
				if (weakReference != null) {
					return (RemoteDesktopShare) weakReference.Target;
				}
				
				// Failure.
				return null;
			}
			else {
				lock (s_shareTable) {
					// A linear scan over all shares; entries whose target was collected are
					// skipped.
					foreach (WeakReference weakReference in s_shareTable.Values) {
						RemoteDesktopShare remoteDesktopShare = (RemoteDesktopShare) weakReference.Target;
						if (remoteDesktopShare != null && remoteDesktopShare.count == uriCount) {
							return remoteDesktopShare;
						}
					}
				}
			
				// Failure.
				return null;
			}
		}
	
		private static int CheckUriForCount(string objectUri) {
			if (objectUri.StartsWith("/")) {
				try {
					// A negative number such as /-2 parses, but the caller still sends it to the
					// exact-URI branch because it tests for below zero.
					return int.Parse(objectUri.Substring(1));
				}
				catch {}
			}
			return -1;
		}

		internal static WindowStateInfo LocalGetImage(RemoteDesktopShare share, string windowID) {
			WindowImageSnapper snapper = (WindowImageSnapper) share.windowSnappers[windowID];
			if (snapper != null) {
				return snapper.LatestWindowState;
			}
			return null;
		}

		internal static string LocalGetSessionName(RemoteDesktopShare share) {
			return share.sessionName;
		}

		internal static string LocalGetSessionID(RemoteDesktopShare share) {
			return share.sessionID;
		}

		internal static string LocalGetUserRealmPasswordHash(RemoteDesktopShare share) {
			return share.userRealmPasswordHash;
		}

		public override object InitializeLifetimeService() {
			// A null lease means the marshaled object does not expire while the process runs.
			return null;
		}
		
		public static void LocalAddWindowImageSnapper(RemoteDesktopShare remoteDesktopShare, WindowImageSnapper windowImageSnapper) {
			remoteDesktopShare.AddWindowImageSnapper(windowImageSnapper);
		}

		private void AddWindowImageSnapper(WindowImageSnapper windowImageSnapper) {
			lock (windowSnappers) {
				windowSnappers[windowImageSnapper.WindowID] = windowImageSnapper;
			}
		}

		public static void LocalRemoveWindowImageSnapper(RemoteDesktopShare remoteDesktopShare, WindowImageSnapper windowImageSnapper) {
			remoteDesktopShare.RemoveWindowImageSnapper(windowImageSnapper);
		}

		private void RemoveWindowImageSnapper(WindowImageSnapper windowImageSnapper) {
			// The snapper is stopped before removal so it does not keep running once nothing can
			// reach it.
			windowImageSnapper.StopSnapping();
			lock (windowSnappers) {
				windowSnappers.Remove(windowImageSnapper.WindowID);
			}
		}

		public static void LocalRemoveShare(RemoteDesktopShare remoteDesktopShare) {
			lock (s_shareTable) {
				// After this, web requests for the share end as not found; the snappers keep
				// running until LocalStopAllSnappers.
				s_shareTable.Remove(RemotingServices.GetObjectUri(remoteDesktopShare));
			}
		}

		public static void LocalStopAllSnappers(RemoteDesktopShare remoteDesktopShare) {
			remoteDesktopShare.StopAllSnappers();
		}

		private void StopAllSnappers() {
			lock (windowSnappers) {
				foreach (WindowImageSnapper snapper in windowSnappers.Values) {
					snapper.StopSnapping();
				}
			}
		}

		//
		// Implementation of the 'IRemoteDesktopShare' interface
		//

		public int Count {
			get {
				return count;
			}
		}
		
		public WindowShareEntry[] GetWindowShareEntries(string submittedPasswordHash) {
			CheckPassword(submittedPasswordHash);
			WindowImageSnapper[] snappers;
			lock (windowSnappers) {
				// The values are copied under the lock so the entries can be built without holding
				// it.
				ArrayList arrayList = new ArrayList(windowSnappers.Values);
				snappers = (WindowImageSnapper[]) arrayList.ToArray(typeof(WindowImageSnapper));
			}

			ArrayList windowShareEntriesList = new ArrayList();
			foreach (WindowImageSnapper snapper in snappers) {
				windowShareEntriesList.Add(new WindowShareEntry(snapper.WindowName, snapper.WindowID));
			}

			return (WindowShareEntry[]) windowShareEntriesList.ToArray(typeof(WindowShareEntry));
		}

		public WindowStateInfo GetImage(string submittedPasswordHash, string windowID, long lastRevisionNumber) {
			CheckPassword(submittedPasswordHash);
			WindowImageSnapper snapper = (WindowImageSnapper) windowSnappers[windowID];
			if (snapper == null) {
				return null;
			}
			else if (snapper.LatestWindowState.RevisionNumber != lastRevisionNumber) {
				return snapper.LatestWindowState;
			}
			else {
				return null;
			}
		}

		public DesktopShareHostNetworkInfo NetworkInfo {
			get {
				if (networkInfo == null) {
					// Built on first read and cached for later reads.
					string hostChannelUri = AppState.Platform.GetPrimaryUrlForObject(this);
					networkInfo = new DesktopShareHostNetworkInfo(
						hostChannelUri,
						sessionName,
						sessionID
					);
				}
				return networkInfo;
			}
		}

		private void CheckPassword(string submittedPasswordHash) {
			// A plain string comparison of Base64 hashes; a share created with an empty password
			// stores null, which a null submitted hash, or the hash of an empty password, matches.
			if (this.passwordHash != submittedPasswordHash) {
				throw new RemoteDesktopShareException(
					"Invalid password.",
					RemoteDesktopShareErrorCode.InvalidPassword
				);
			}
		}

		//
		// Utility functions

		internal static string HashPassword(string password) {
			if (password == null || password.Length == 0) {
				return null;
			}

			// The 16-byte MD5 digest becomes a 24-character Base64 string;
			// FindRemoteDesktopShareForm hashes with this same method, so its result can equal
			// passwordHash.
			return HashString(password + c_passwordSalt);
		}

		private static string HashString(string str) {
			if (str == null || str.Length == 0) {
				return null;
			}
			
			// Using UTF8 here because we will probably need a string encoding
			// equality when hashing remotely.
			byte[] ba = Encoding.UTF8.GetBytes(str);

			HashAlgorithm hashAlgorithm = new MD5CryptoServiceProvider();
			byte[] result = hashAlgorithm.ComputeHash(ba);
			
			return Convert.ToBase64String(result);
		}

		/// <summary>
		/// Guarded by locking on the table itself in the constructor, the count lookup and removal.
		/// </summary>
		private static Hashtable s_shareTable = new Hashtable();
		private static int s_count = 0;

	}

}
