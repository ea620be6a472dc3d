/*
 * Declares the types FTP client code shares: a callback that receives a client and one line, error
 * codes, and ASCII or binary transfer modes.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace BradeRix.Ftp
{
	public delegate void FtpLineCallback(FtpClient ftpClient, string line);

	[Serializable()]
	public enum FtpErrorCode
	{
		Unknown,
		ServerConnectFailure,
		InvalidPassword,
		FileOrDirectoryDoesNotExist
	}

	public enum FtpTransferMode
	{
		Ascii,
		Binary
	}
}
