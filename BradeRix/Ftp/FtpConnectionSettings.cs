/*
 * Holds the server name, port, user name and password that FtpClient reads during login. Values
 * are set only by the constructors and exposed through read-only properties, so an instance never
 * changes after it is built. The three-argument constructor fills in port 21.
 */
namespace BradeRix.Ftp
{
	#region FtpConnectionSettings

	/// <summary>
	/// Provides FTP connection credentials. Currently the only goal of this class is
	/// to encapsulate FTP server, user name and user password which is required for 
	/// an FtpClient to log into an FTP server.
	/// </summary>
	public class FtpConnectionSettings
	{
		#region Fields

		/// <summary>
		/// Specifies the default FTP port.
		/// </summary>
		private	const int c_defaultPort = 21;

		/// <summary>
		/// Specifies the name of the FTP server.
		/// </summary>
		private string serverName;

		/// <summary>
		/// Specifies the port of the FTP server.
		/// </summary>
		private int serverPort;

		/// <summary>
		/// Specifies the user name.
		/// </summary>
		private string userName;

		/// <summary>
		/// Specifies the password of the specified user.
		/// </summary>
		private string userPassword;
		
		#endregion

		/// <summary>
		/// Creates a new instance of an FtpConnectionSettings object with the 
		/// specified server name, user name and user password using default FTP
		/// port to connect.
		/// </summary>
		/// <param name="serverName"></param>
		/// <param name="userName"></param>
		/// <param name="userPassword"></param>
		public FtpConnectionSettings(string serverName, string userName, string userPassword)
			: this(serverName, c_defaultPort, userName, userPassword)
		{
		}

		/// <summary>
		/// Creates a new instance of an FtpConnectionSettings object with the 
		/// specified server name, server port, user name and user password.
		/// </summary>
		/// <param name="serverName"></param>
		/// <param name="serverPort"></param>
		/// <param name="userName"></param>
		/// <param name="userPassword"></param>
		public FtpConnectionSettings(string serverName, int serverPort, string userName, string userPassword)
		{
			// No argument is checked here. A null server name or an out-of-range port only fails
			// later, when FtpClient builds its endpoint and connects.
			this.serverName = serverName;
			this.serverPort = serverPort;
			this.userName = userName;
			this.userPassword = userPassword;
		}

		#region Properties

		/// <summary>
		/// Gets the FTP server name.
		/// </summary>
		public string ServerName
		{
			get
			{
				return serverName;
			}
		}

		/// <summary>
		/// Gets the FTP server port.
		/// </summary>
		public int ServerPort
		{
			get
			{
				// Port 21 unless the four-argument constructor supplied another.
				return serverPort;
			}
		}

		/// <summary>
		/// Gets the FTP user name.
		/// </summary>
		public string UserName
		{
			get
			{
				return userName;
			}
		}

		/// <summary>
		/// Gets the FTP user password.
		/// </summary>
		public string UserPassword
		{
			get
			{
				// Returned as stored; FtpClient sends it in the PASS command.
				return userPassword;
			}
		}

		#endregion
	}

	#endregion
}
