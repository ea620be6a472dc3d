/*
 * Exception thrown by FtpClient operations. It carries an FtpErrorCode so callers can tell a
 * connect failure, a bad password or a missing file from other errors. FtpClient passes the server
 * reply text as the message in most cases.
 */
using System;

namespace BradeRix.Ftp
{
	#region FtpClientException

	/// <summary>
	/// Represents an exception that occurs during the usage of the FtpClient.
	/// </summary>
	[Serializable]
	public class FtpClientException : Exception
	{
		/// <summary>
		/// Provides the backing store for the ErrorCode property.
		/// </summary>
		private FtpErrorCode errorCode = FtpErrorCode.Unknown;

		/// <summary>
		/// Creates a new instance of the FtpClientException object with the 
		/// specified FtpErrorCode.
		/// </summary>
		/// <param name="errorCode"></param>
		public FtpClientException(FtpErrorCode errorCode)
		{
			// Without a message, the base Exception supplies its default message text.
			this.errorCode = errorCode;
		}

		/// <summary>
		/// Creates a new instance of the FtpClientException object with the 
		/// specified FtpErrorCode and a message.
		/// </summary>
		/// <param name="errorCode"></param>
		/// <param name="message"></param>
		public FtpClientException(FtpErrorCode errorCode, string message) : base(message)
		{
			this.errorCode = errorCode;
		}

		/// <summary>
		/// Provides the FtpErrorCode corresponding to the specific error.
		/// </summary>
		public FtpErrorCode FtpErrorCode
		{
			get
			{
				return errorCode;
			}
		}
	}

	#endregion
}
