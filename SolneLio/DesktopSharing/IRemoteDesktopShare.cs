/*
 * Holds the types that travel between a desktop share host and its clients over .NET remoting. A
 * host announces itself with a DesktopShareHostNetworkInfo, which searches find by its shared
 * endpoint type. A client calls Proxy on that info to reach the IRemoteDesktopShare methods. Each
 * call passes a password hash that the host compares with its own, and the host answers with
 * WindowShareEntry lists or WindowStateInfo images. A mismatch throws RemoteDesktopShareException,
 * whose error code survives serialization across the remoting boundary.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;


namespace SolneLio.DesktopSharing
{
    /// <summary>
    /// IRemoteDesktopShare.cs
    /// 
    /// Defines the remote desktop share endpoint interface and associated data structures.
    /// </summary>
    


    /// <summary>
    ///  DesktopShareHostNetworkInfo - Network info for remote desktop share services.
    /// </summary>
    [Serializable]
    public class DesktopShareHostNetworkInfo : BradeRix.Discovery.NetworkEndPointInfo
    {
        /// <summary>
        /// One endpoint type for every host, so a search for NetworkEndPointType finds all desktop
        /// shares.
        /// </summary>
        private static BradeRix.Discovery.NetworkEndPointType s_endPointType = new BradeRix.Discovery.NetworkEndPointType(
            "http://schemas.welmetia.com/apps/SolneLio",
            "IRemoteDesktopShare",
            "1");

        public string MachineName;
        public string SessionName;
        public string SessionID;

        public DesktopShareHostNetworkInfo(string endPointUrl, string sessionName, string sessionID)
            : base(s_endPointType, endPointUrl, null)
        {
            // Read on the host at construction, so clients that receive the serialized info see
            // the host's machine name, not their own.
            this.MachineName = System.Environment.MachineName;
            this.SessionName = sessionName;
            this.SessionID = sessionID;
        }

        public IRemoteDesktopShare Proxy
        {
            get {
                // Builds a new proxy on every read; nothing reaches the host until a method on it
                // is called.
                return (IRemoteDesktopShare)System.Runtime.Remoting.RemotingServices.Connect( typeof(IRemoteDesktopShare), this.EndPointUrl );
            }
        }

        public static BradeRix.Discovery.NetworkEndPointType NetworkEndPointType
        {
            get { return s_endPointType; }
        }
    }



    /// <summary>
    /// WindowShareEntry - A window share entry returned by the remote desktop share host.
    /// </summary>
    [Serializable]
    public class WindowShareEntry
    {
        private string windowName;
        private string windowID;

        /// <summary>
        /// With the parameterless constructor and the setters, an entry can be built empty and
        /// filled in field by field.
        /// </summary>
        public WindowShareEntry()
        {
        }

        public WindowShareEntry(string windowName, string windowID)
        {
            this.windowName = windowName;
            this.windowID = windowID;
        }

        public string WindowName
        {
            get { return windowName; }
            set { windowName = value; }
        }

        public string WindowID
        {
            get { return windowID; }
            set { windowID = value; }
        }
    }



    /// <summary>
    /// WindowStateInfo - Update information for a window.
    /// </summary>
    [Serializable]
    public class WindowStateInfo
    {
        /// <summary>
        /// The bytes of one window snapshot; the HTTP listener serves them as JPEG.
        /// </summary>
        private byte[] imageBytes;
        /// <summary>
        /// The host's GetImage compares this with the client's last revision, and an equal number
        /// means nothing is sent.
        /// </summary>
        private long revisionNumber;
        private int actualImageWidth;
        private int actualImageHeight;

        public WindowStateInfo(byte[] imageBytes, long revisionNumber, int actualImageWidth, int actualImageHeight)
        {
            this.imageBytes = imageBytes;
            this.revisionNumber = revisionNumber;
            this.actualImageWidth = actualImageWidth;
            this.actualImageHeight = actualImageHeight;
        }

        public byte[] ImageBytes
        {
            get { return imageBytes; }
        }

        public long RevisionNumber
        {
            get { return revisionNumber; }
        }

        public int ActualImageWidth
        {
            get { return actualImageWidth; }
        }
        
        public int ActualImageHeight
        {
            get { return actualImageHeight; }
        }
    }


    public class PasswordHasher
    {
        private const string c_passwordSalt = "2GSA327";


        public static string HashPassword(string password)
        {
            // A null or empty password gives null, not a hash of the salt alone.
            if( password == null  ||  password.Length == 0 ) {
                return null;
            }

            // Salt appended, then UTF-8 bytes, SHA-256 and Base64; for example, the 32-byte digest
            // becomes a 44-character string.
            return HashString( password + c_passwordSalt );
        }

        private static string HashString(string str)
        {
            if( str == null  ||  str.Length == 0 ) {
                return null;
            }

            
            byte[] b = System.Text.Encoding.UTF8.GetBytes( str );
            HashAlgorithm hashAlg = new SHA256Managed();
            byte[] hash = hashAlg.ComputeHash( b );

            return Convert.ToBase64String( hash );
        }
    }



    [Serializable]
    public class RemoteDesktopShareException : Exception
    {
        private RemoteDesktopShareErrorCode errorCode = RemoteDesktopShareErrorCode.Unknown;

        public RemoteDesktopShareException()
        {
        }

        public RemoteDesktopShareException(RemoteDesktopShareErrorCode errorCode)
        {
            this.errorCode = errorCode;
        }

        public RemoteDesktopShareException(string message) : base( message )
        {
        }

        public RemoteDesktopShareException(string message, RemoteDesktopShareErrorCode errorCode) : base( message )
        {
            this.errorCode = errorCode;
        }

        /// <summary>
        /// Deserialization constructor: it reads the code that GetObjectData stored, and falls back
        /// to Unknown when the entry is missing or unreadable.
        /// </summary>
        public RemoteDesktopShareException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base( info, context )
        {
            try {
                errorCode = (RemoteDesktopShareErrorCode)info.GetInt32( "errorCode" );
            }
            catch {
                errorCode = RemoteDesktopShareErrorCode.Unknown;
            }
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
 	        base.GetObjectData (info, context);
            // Stored as an int under the same key the deserialization constructor reads.
            info.AddValue( "errorCode", (int)errorCode );
        }

        public RemoteDesktopShareErrorCode ErrorCode
        {
            get { return errorCode; }
        }
    }



    [Serializable]
    public enum RemoteDesktopShareErrorCode
    {
        /// <summary>
        /// The default for exceptions built without a code; InvalidPassword follows as 1.
        /// </summary>
        Unknown = 0,
        InvalidPassword,
    }



    /// <summary>
    /// IRemoteDesktopShare - A single remote desktop share service.  The remote desktop
    /// share services will be discovered through the peer discovery service.
    /// </summary>
    public interface IRemoteDesktopShare
    {
        /// <summary>
        /// In RemoteDesktopShare, a hash that differs from the host's throws
        /// RemoteDesktopShareException with InvalidPassword.
        /// </summary>
        WindowShareEntry[] GetWindowShareEntries(string passwordHash);
        /// <summary>
        /// Returns null when nothing has changed since lastRevisionNumber or the window ID is
        /// unknown, so a client can poll repeatedly without receiving the same image again.
        /// </summary>
        WindowStateInfo GetImage(string passwordHash, string windowID, long lastRevisionNumber);
    }
}
