/*
 * Implements an FTP client over a raw TCP control socket, plus a new passive-mode data socket for
 * each listing or transfer. Every operation sends one command line through SendCommand and reads
 * the answer with ReadReply. ReadReply builds single-line or multi-line replies from the
 * replyString carry-over buffer, so bytes received past the end of one reply are kept for the
 * next. Connect must succeed before any other call, because all of them write to the control
 * socket it creates. The 1024-byte replyBuffer is shared by control reads, data reads and uploads,
 * and nothing is locked, so calls on one instance must not overlap.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Globalization;

namespace BradeRix.Ftp
{
	/// <summary>
	/// An FTP client. Provides high-level methods for interacting with an
	/// FTP server.
	/// </summary>
	public class FtpClient
	{
		#region Fields

		/// <summary>
		/// Provides the date format used for the MDTM command that deals with
		/// modification times.
		/// </summary>
		private const string c_mdtmDateFormat = "yyyyMMddHHmmss";

		/// <summary>
		/// Specifies the FTP connection settings used by this client.
		/// </summary>
		private FtpConnectionSettings connectionSettings;

		/// <summary>
		/// The FTP control connection, usually a socket connection to port 21.
		/// </summary>
		private Socket connection;

		/// <summary>
		/// Buffer used to read the reply from the server when using the socket connection.
		/// </summary>
		private byte[] replyBuffer = new byte[1024];

		/// <summary>
		/// The latest buffered reply from the server, the last line in this string is terminated by "\r\n".
		/// </summary>
		private string replyString = "";

		/// <summary>
		/// Specifies whether or not we are still connected.
		/// </summary>
		private bool bConnected = false;

		/// <summary>
		/// Provides a backing field for the LineSent event.
		/// </summary>
		private FtpLineCallback lineSent;

		/// <summary>
		/// Provides a backing field for the LineReceived event.
		/// </summary>
		private FtpLineCallback lineReceived; 
		
		#endregion

		/// <summary>
		/// Creates a new instance of an FtpClient with the specified
		/// connection settings.
		/// </summary>
		/// <param name="connectionSettings"></param>
		public FtpClient(FtpConnectionSettings connectionSettings)
		{
			// Only stores the settings. No socket is opened until Connect, so the settings are
			// read at login time.
			this.connectionSettings = connectionSettings;
		}

		#region Properties

		/// <summary>
		/// Gets whether or not the FtpClient is still connected.
		/// </summary>
		public bool Connected
		{
			get
			{
				// Becomes true only after the login sequence in Login succeeds, and Close resets
				// it. Nothing updates it if the server drops the connection on its own.
				return bConnected;
			}
		}

		/// <summary>
		/// Fires an event when a command line is sent to the FTP server.
		/// The event hander is provided both a reference to the sending FtpClient and
		/// the command line itself.
		/// </summary>
		public event FtpLineCallback LineSent
		{
			// SendCommand calls these handlers synchronously, after the command bytes are sent.
			// Each handler gets the line as sent, without its CR and LF characters.
			add { lineSent += value; }
			remove { lineSent -= value; }
		}

		/// <summary>
		/// Fires an event when a full reply line is received from the FTP server.
		/// The event hander is provided both a reference to the sending FtpClient and
		/// the reply line itself.
		/// </summary>
		public event FtpLineCallback LineReceived
		{
			// Raised once per complete reply, from the top-level parse. A multi-line reply reaches
			// handlers as one string, with its lines joined by CRLF.
			add { lineReceived += value; }
			remove { lineReceived -= value; }
		}

		#endregion	
		#region Connection & Login

		/// <summary>
		/// Establishes a connection to the FTP server and logs in.
		/// Raises an FtpClientException if an error occurs during the login.
		/// </summary>
		public void Connect()
		{
			// Just login, implicitly establishes a socket connection
			Login();
		}

		/// <summary>
		/// Connects login for the FTP site.
		/// </summary>
		private void Login()
		{
			// Establish control connection initially using socket connect to port 21
			connection =  new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);		
			// Only the first resolved address is tried, and the socket is created for IPv4, so the
			// first address must be an IPv4 address.
			IPEndPoint endPoint = new IPEndPoint(Dns.Resolve(connectionSettings.ServerName).AddressList[0], connectionSettings.ServerPort);
			try
			{
				connection.Connect(endPoint);
			}
			catch(Exception)
			{				
				// The socket is disposed and the field cleared before throwing. A later Close then
				// sees no connection and does not try to send QUIT.
				connection.Close();
				connection = null;
				throw new FtpClientException(FtpErrorCode.ServerConnectFailure);
			}

			string strResponse;
			int nResponseCode;

			// Read initial control connection reply
			ReadReply(out strResponse, out nResponseCode);
			// The server greeting must carry code 220. Otherwise Close sends QUIT and drops the
			// socket, and the exception reports the greeting text.
			if(nResponseCode != 220)
			{
				Close();
				throw new FtpClientException(FtpErrorCode.Unknown, strResponse);
			}

			// Send username
			SendCommandAndReadReply("USER " + connectionSettings.UserName, out strResponse, out nResponseCode);

			// If response for username is 331, Username OK, need password,
			// else if response is 230, Username OK, Logged in (no need for password)			
			switch(nResponseCode)
			{
				// Reply 230 means logged in without a password, so the PASS step is skipped. Reply
				// 331 asks for a password, and after PASS either 230 or 202 counts as success. Any
				// other code to USER or PASS closes the connection and throws.
				case 230:
				case 331:
					if(nResponseCode != 230)
					{
						// Send password
						SendCommandAndReadReply("PASS " + connectionSettings.UserPassword, out strResponse, out nResponseCode);
				
						if(nResponseCode != 230 && nResponseCode != 202)
						{
							Close();
							throw new FtpClientException(FtpErrorCode.InvalidPassword, strResponse);
						}
					}
					// The only place the connected flag is set, reached just after a successful
					// login.
					bConnected = true;
					break;
				default:
					Close();
					throw new FtpClientException(FtpErrorCode.Unknown, strResponse);
			}		
		}

		/// <summary>
		/// Closes any existing FTP connection.
		/// </summary>
		public void Close()
		{
			// With no socket, only the flag is reset, so Close may be called more than once.
			if(connection != null)
			{
				string strResponse;
				int nResponseCode;
				try
				{
					// The QUIT reply is read but not checked. The finally block closes and clears
					// the socket even if sending or receiving QUIT throws. That exception then
					// propagates and the connected flag keeps its old value.
					SendCommandAndReadReply("QUIT", out strResponse, out nResponseCode);
				}
				finally
				{
					connection.Close();
					connection = null;
				}
			}
			bConnected = false;
		}

		/// <summary>
		/// Gets a passive connection.
		/// Sends a PASV command and parses the response to determine the IP Address & Port.
		/// </summary>
		private Socket GetPassiveConnection()
		{		
			// Send PASV command and read the response
			string response;
			int responseCode;
			// A data socket is opened before each data command. The server answers 227 with its
			// data address and port in parentheses.
			SendCommandAndReadReply("PASV", out response, out responseCode);		
		
			// Make sure we received a proper reply from server
			if(responseCode != 227)
			{
				throw new FtpClientException(FtpErrorCode.Unknown, response);
			}

			// The six comma-separated numbers between the parentheses are four address bytes
			// followed by two port bytes.
			int i1 = response.IndexOf('(') + 1;
			int i2 = response.IndexOf(')');
			string target = response.Substring(i1, i2 - i1);
			string[] dataParts = target.Split(new char[]{','});

			// Compute the server name
			string serverName = dataParts[0] + "." + dataParts[1] + "." + dataParts[2] + "." + dataParts[3];

			// Compute the server port
			int serverPort = (int.Parse(dataParts[4]) << 8) + int.Parse(dataParts[5]);

			// Create a data connection
			Socket sDataConnection = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			// The port is the fifth number times 256 plus the sixth: for parts 19 and 137 it is 19
			// * 256 + 137 = 5001. The address is the first four parts joined with dots.
			IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(serverName), serverPort);

			try
			{
				sDataConnection.Connect(endPoint);
			}
			catch(Exception)
			{
				// On connect failure the socket is closed here. On success the caller owns the
				// returned socket and must close it.
				sDataConnection.Close();
				throw new FtpClientException(FtpErrorCode.ServerConnectFailure);
			}

			return sDataConnection;
		}

		/// <summary>
		/// Sends the specified command to the FTP server.
		/// </summary>
		/// <param name="command"></param>
		private void SendCommand(string command)
		{
			// Strip line breaks so that arguments cannot inject further commands
			if(command != null)
				command = command.Replace("\r", "").Replace("\n", "");
			// CR and LF characters are already gone, so the appended CRLF is the only line
			// terminator sent. Encoding.ASCII turns any non-ASCII character into '?'.
			byte[] cmdBytes = Encoding.ASCII.GetBytes(command + "\r\n");
			connection.Send(cmdBytes, cmdBytes.Length, SocketFlags.None);
			if(lineSent != null)
			{
				lineSent(this, command);
			}
		}

		/// <summary>
		/// Sends the specified command to the FTP server and reads the reply.
		/// The replyCode is -1 if the server reponse could not be parsed.
		/// The response is the full reply string which starts with the response code.
		/// </summary>
		/// <param name="command"></param>
		/// <param name="replyCode"></param>
		/// <param name="reply"></param>
		public void SendCommandAndReadReply(string command, out string reply, out int replyCode)
		{
			// The reply read here belongs to this command only because every command is followed
			// by exactly one reply read on the same control socket.
			SendCommand(command);						
			ReadReply(out reply, out replyCode);							
		}

		/// <summary>
		/// Reads a full reply string (which may or may not be multiline) from
		/// the FTP server.
		/// </summary>
		/// <param name="reply"></param>
		/// <param name="replyCode"></param>
		private void ReadReply(out string reply, out int replyCode)
		{
			// Null comes back when nothing is buffered after the server closed the connection.
			// Null, a line of three characters or fewer, or non-numeric leading characters all
			// give code -1. For "213 42" the code is 213.
			reply = ReadLineFromSocket(false, null);
			
			// Try to extract the reply code, but if it fails, return -1 anyways
			if(reply != null && reply.Length > 3)
			{
				try
				{
					replyCode = int.Parse(reply.Substring(0, 3));
				}
				catch
				{
					replyCode = -1;
				}
			}
			else
			{
				replyCode = -1;
			}
		}

		/// <summary>
		/// Reads a full reply (terminated by \r\n) from the control connection. Any trailing
		/// \r\n on the response will have been removed. So the return value 
		/// "150 Opening ASCII". The reason for reading character-by-character from the 
		/// socket is because the number of bytes the server expects to send is not known, 
		/// or even if any are sent at all. 
		/// </summary>
		/// <returns>The parsed reply line.</returns>
		private string ReadLineFromSocket(bool bMultipleLineResponse, string multiLineReplyCode)
		{
			// Starting at -1 lets the loop test pass before the first Receive. Only a Receive of 0
			// bytes, meaning the server closed the connection, ends the loop without a full line.
			int replyBufferLength = -1;								
			// Receives until a whole line is here, which it already is when it came in with the line
			// before it, or until the server closes the connection.
			while(replyBufferLength != 0 && replyString.TrimStart('\r', '\n').IndexOf('\n') < 0)
			{				
				// Received text is appended to replyString. That buffer may already hold the start
				// of this line, or whole later lines, from an earlier call.
				replyBufferLength = connection.Receive(replyBuffer, replyBuffer.Length, SocketFlags.None);						
				replyString += Encoding.ASCII.GetString(replyBuffer, 0, replyBufferLength);
			}
			
			return ParseReplyString(bMultipleLineResponse, multiLineReplyCode);		
		}

		/// <summary>
		/// Parses the reply string after a reply has been read and returns a line of what it finds.
		/// </summary>
		/// <param name="bMultipleLineResponse"></param>
		/// <param name="multiLineReplyCode"></param>
		/// <returns></returns>
		private string ParseReplyString(bool bMultipleLineResponse, string multiLineReplyCode)
		{
			// Skip any leading \r\n (empty lines)
			if(replyString == null || replyString.Length == 0)
			{
				// An empty buffer here means the server closed the connection before sending a
				// line.
				return null;
			}
			// Leading CR and LF characters are the terminator left over from the previous line and
			// are skipped.
			int nLeadingCRLFs = 0;
			char ch;
			while(nLeadingCRLFs < replyString.Length)
			{
				ch = replyString[nLeadingCRLFs];
				if(ch != '\r' && ch != '\n')
					break;
				nLeadingCRLFs++;
			}

			// Skip to the first \r
			int nFirstCR = nLeadingCRLFs;
			while(nFirstCR < replyString.Length)
			{
				ch = replyString[nFirstCR];
				if(ch == '\r' || ch == '\n')
				{
					break;
				}
				nFirstCR++;
			}

			string sLine;
			// The line is the text between the skipped breaks and the next CR or LF. If the buffer
			// holds only breaks, the line is empty.
			if(nLeadingCRLFs < nFirstCR)
			{
				sLine = replyString.Substring(nLeadingCRLFs, nFirstCR - nLeadingCRLFs);
			}
			else
			{
				sLine = "";
			}

			// Skip to the first line break
			int nFirstCRFollower = nFirstCR;
			while(nFirstCRFollower < replyString.Length)
			{								
				ch = replyString[nFirstCRFollower];
				if(ch == '\r' || ch == '\n')
				{								
					break;
				}
				nFirstCRFollower++;
			}	
			// The buffer is cut at the terminator, not after it. The CRLF stays at its front and
			// the next parse skips it as leading breaks.
			if(nFirstCRFollower < replyString.Length)
				replyString = replyString.Substring(nFirstCRFollower);
			else
				replyString = "";
			
			// A '-' as fourth character opens a multi-line reply. For "220-Hello", CRLF, "220
			// Ready", the first call records code 220 and recurses. It appends lines until one
			// starts with 220 without a following '-', and returns both lines joined by CRLF.
			if(sLine.Length > 3 && sLine[3] == '-')
			{
				if(!bMultipleLineResponse)
				{
					// Only the outermost call records the code. Nested calls receive it as a
					// parameter, so each later line is compared against it.
					multiLineReplyCode = sLine.Substring(0, 3);
				}
				// A multi-line reply, need to find the terminating code line
				sLine = sLine + "\r\n" + ReadLineFromSocket(true, multiLineReplyCode);				
			}
			else if(bMultipleLineResponse)
			{										
				// Check for the terminating code response, if needed					
				if(sLine.Length < 4)
				{						
					// Inside a multi-line reply, short lines and lines not starting with the
					// recorded code are continuation text, so another line is read and appended.
					sLine = sLine + "\r\n" + ReadLineFromSocket(true, multiLineReplyCode);										
				}
				else if(!sLine.StartsWith(multiLineReplyCode))
				{
					sLine = sLine + "\r\n" + ReadLineFromSocket(true, multiLineReplyCode);
				}	
			}

			// Nested calls skip the event, so handlers see the assembled reply once rather than
			// each fragment.
			if(!bMultipleLineResponse && lineReceived != null)
			{
				lineReceived(this, sLine);							
			}										

			return sLine;
		}

		#endregion
		#region File Transfers

		/// <summary>
		/// Sets the FTP transfer mode.
		/// ASCII is useful for transfering text files.
		/// Binary is useful for transferring image or executable files or anything that
		/// needs to contain binary data.
		/// </summary>
		public void SetTransferMode(FtpTransferMode mode)
		{			
			string command;
			switch(mode)
			{
				case FtpTransferMode.Binary:
					command = "TYPE I";
					break;
				case FtpTransferMode.Ascii:
					command = "TYPE A";
					break;
				default:
					throw new FtpClientException(FtpErrorCode.Unknown, "Unknown FtpTransferMode specified.");
			}

			string sResponse;
			int replyCode;
			SendCommandAndReadReply(command, out sResponse, out replyCode);
			if(replyCode != 200)
			{
				throw new FtpClientException(FtpErrorCode.Unknown, sResponse);
			}
		}

		/// <summary>
		/// Gets a list of files from the current working directory. If
		/// any files are found separated by \r\n, an string array is created from 
		/// this list and returned. Otherwise an empty string array is created and 
		/// returned. The FileMask is used to filter the list of files returned and
		/// can be in whatever format the FTP server will accept (eg "*" or "*.txt").
		/// </summary>		
		/// <param name="fileMask"></param>
		/// <returns></returns>
		public string[] GetFileList(string fileMask)
		{		
			// Connect to port 21 on the server (the command port), then switch it to passive mode,
			// read the response, extract the data connection new port and ip address, connect to it,
			// read the directory listing data, and then close it.
			Socket dataConnection = GetPassiveConnection();

			// Send NLST command to get list of files in the directory
			SetTransferMode(FtpTransferMode.Ascii);
			string dirCommand = "NLST";
			// A null or empty mask sends NLST with no argument.
			if(fileMask != null && fileMask.Length > 0)
				dirCommand += " " + fileMask;
			string sResponse;
			int replyCode;
			SendCommandAndReadReply(dirCommand, out sResponse, out replyCode);				
			// 125 and 150 are the preliminary replies that announce the data transfer. On any
			// other code the data socket is closed before throwing.
			if(replyCode != 150 && replyCode != 125)
			{
				dataConnection.Close();
				throw new FtpClientException(FtpErrorCode.Unknown, sResponse);
			}
			
			// Read the file list reply from the data connection
			string fileList = "";
			int bytes;
			do
			{				
				// The listing ends when the server closes the data connection, which makes Receive
				// return 0. That last zero-length chunk adds nothing.
				bytes = dataConnection.Receive(replyBuffer, replyBuffer.Length, SocketFlags.None);
				// Assuming all data formatted from server as ASCII, decode accordingly
				fileList += Encoding.ASCII.GetString(replyBuffer, 0, bytes);	
			}
			while(bytes > 0);
			
			try
			{
				// Errors while closing the data socket are ignored, since the listing has already
				// been read in full.
				if(dataConnection.Connected)
					dataConnection.Close();
			}
			catch {}

			// Parse the directory list into individual file names and add them into an ArrayList object
			ArrayList fileArray = new ArrayList(10);
			// Splits the text at every CR or LF and skips empty runs. "a.txt", CRLF, "b.txt", CRLF
			// gives a.txt and b.txt, and an empty listing gives an empty array.
			for(int index = 0; index < fileList.Length; ++index)
			{
				// Skip white space
				char ch = fileList[index];
				while((ch == '\r' || ch == '\n') && index < fileList.Length)
				{
					index++;
					if(index < fileList.Length)
						ch = fileList[index];
				}
				if(index >= fileList.Length)
					break;

				// Look for next line end, which would be the end of the string
				int fileEnd = index + 1;
				while(fileEnd < fileList.Length)
				{
					ch = fileList[fileEnd];
					if(ch == '\r' || ch == '\n')
						break;
					fileEnd++;
				}
				string fileName = fileList.Substring(index, fileEnd - index);
				fileArray.Add(fileName);
				// Stepping back one lets the loop increment land on the terminator, which the skip
				// loop then consumes.
				index = fileEnd - 1;
			}

			// Read the response of the command
			ReadReply(out sResponse, out replyCode);
			// The completion reply 226 comes over the control connection after the data connection
			// closes, so it is read only after all data is in.
			if(replyCode != 226)
			{
				throw new FtpClientException(FtpErrorCode.Unknown, sResponse);
			}
								
			// Return the list of file names as a string array
			return (string[])fileArray.ToArray(typeof(string));
		}

		/// <summary>
		/// Gets the file size of a file on the FTP server.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public long GetFileSize(string fileName)
		{
			// Send SIZE command
			string response;
			int replyCode;
			// The size follows the code and one space: "213 1048576" parses to 1048576. Any other
			// text after the number makes long.Parse throw.
			SendCommandAndReadReply("SIZE " + fileName, out response, out replyCode);				
			if(replyCode != 213)
			{
				throw new FtpClientException(FtpErrorCode.Unknown, response);
			}

			// Extract the file size value from the response
			return long.Parse(response.Substring(4));
		}

		/// <summary>
		/// Gets the modification time of a file on the FTP server.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public DateTime GetFileModificationTime(string fileName)
		{
			// Send MDTM command
			string response;
			int replyCode;
			SendCommandAndReadReply("MDTM " + fileName, out response, out replyCode);				
			if(replyCode != 213)
			{
				throw new FtpClientException(FtpErrorCode.Unknown, response);
			}

			// Extract the modificaiton time value from the response
			string modTimeString = response.Substring(4);
			
			// Turn the format string into a dateTime object						
			DateTime gmtModificationTime = 
				DateTime.ParseExact(modTimeString, c_mdtmDateFormat, CultureInfo.InvariantCulture);

			// The text after the code and space must match the 14-digit yyyyMMddHHmmss layout
			// exactly. Extra characters, such as fractional seconds, make ParseExact throw
			// FormatException. The result has DateTimeKind.Unspecified and is not converted.
			return gmtModificationTime;
		}

		/// <summary>
		/// Sets the modification time of a file on the FTP server.
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="dateTime"></param>
		public void SetFileModificationTime(string fileName, DateTime dateTime)
		{
			// The timestamp uses the same 14-digit layout and is placed before the file name. A
			// 213 or 253 reply counts as success.
			string sDateFormat = dateTime.ToString(c_mdtmDateFormat, CultureInfo.InvariantCulture);
			string sResponse;
			int replyCode;
			SendCommandAndReadReply("MDTM " + sDateFormat + " " + fileName, out sResponse, out replyCode);
			switch(replyCode)
			{
				case 213:
				case 253:
					break;
				default:
					throw new FtpClientException(FtpErrorCode.Unknown, sResponse);
			}
		}

		#endregion	
		#region Directory Management

		/// <summary>
		/// Gets the current directory.
		/// </summary>
		/// <returns></returns>
		public string GetCurrentDirectory()
		{
			string response;
			int replyCode;
			SendCommandAndReadReply("PWD", out response, out replyCode);			
			if(replyCode != 257)
			{
				throw new FtpClientException(FtpErrorCode.Unknown, response);
			}
			// Ex: 257 "/" is current directory.

			int nStartPos = 4;
			// The path must sit in double quotes right after the code and space. For 257 "/pub" is
			// current directory, the scan starts after the opening quote and stops at the next
			// quote, giving /pub. With no closing quote, the rest of the reply is returned.
			if(response[nStartPos] != '\"')
				throw new FtpClientException(FtpErrorCode.Unknown, "Expected quote.");
			nStartPos++;
			int nEndPos = nStartPos + 1;
			while(nEndPos < response.Length)
			{
				char ch = response[nEndPos];
				if(ch == '\"')
					break;
				nEndPos++;
			}
			if(nStartPos < nEndPos)
				return response.Substring(nStartPos, nEndPos - nStartPos);
			throw new FtpClientException(FtpErrorCode.Unknown, "Missing path response.");
		}

		/// <summary>
		/// Changes the current directory.
		/// </summary>
		/// <param name="directoryName"></param>
		public void ChangeDirectory(string directoryName)
		{		
			// "." returns at once without a round trip. A null name throws NullReferenceException
			// here.
			if(directoryName.Equals("."))
				return;
			
			string command;
			// ".." is sent as CDUP. Every other name goes to CWD unchanged.
			if(directoryName.Equals(".."))
			{
				command = "CDUP";
			}
			else
			{
				command = "CWD " + directoryName;
			}
			string response;
			int replyCode;
			SendCommandAndReadReply(command, out response, out replyCode);							
			if(replyCode != 250)
			{
				FtpErrorCode errorCode = FtpErrorCode.Unknown;
				// Reply 550 is reported as FileOrDirectoryDoesNotExist and every other code except
				// 250 as Unknown.
				if(replyCode == 550)
					errorCode = FtpErrorCode.FileOrDirectoryDoesNotExist;
				throw new FtpClientException(errorCode, response);
			}
		}

		/// <summary>
		/// Creates the specified directory.
		/// </summary>
		/// <param name="directoryName"></param>
		public void CreateDirectory(string directoryName)
		{		
			string response;
			int replyCode;
			// Both 250 and 257 count as success for MKD.
			SendCommandAndReadReply("MKD " + directoryName, out response, out replyCode);
			switch(replyCode)
			{
				case 250:
				case 257:
					break;
				default:
					throw new FtpClientException(FtpErrorCode.Unknown, response);
			}
		}

		/// <summary>
		/// Deletes the specified directory.
		/// </summary>
		/// <param name="directoryName"></param>
		public void DeleteDirectory(string directoryName)
		{		
			string response;
			int replyCode;
			SendCommandAndReadReply("RMD " + directoryName, out response, out replyCode);
			if(replyCode != 250)
			{
				FtpErrorCode errorCode = FtpErrorCode.Unknown;
				// As in ChangeDirectory, 550 maps to FileOrDirectoryDoesNotExist and everything
				// else but 250 to Unknown.
				if(replyCode == 550)
					errorCode = FtpErrorCode.FileOrDirectoryDoesNotExist;
				throw new FtpClientException(errorCode, response);
			}
		}

		#endregion	
		#region File Management

		/// <summary>
		/// Deletes the specified file.
		/// </summary>
		/// <param name="remoteFileName"></param>
		public void DeleteFile(string remoteFileName)
		{			
			string response;
			int replyCode;
			SendCommandAndReadReply("DELE " + remoteFileName, out response, out replyCode);
			if(replyCode != 250)
			{
				FtpErrorCode errorCode = FtpErrorCode.Unknown;
				// Only 250 confirms the delete, and 550 is reported as a missing file.
				if(replyCode == 550)
					errorCode = FtpErrorCode.FileOrDirectoryDoesNotExist;
				throw new FtpClientException(errorCode, response);
			}
		}

		/// <summary>
		/// Renames the specified file.
		/// </summary>
		/// <param name="oldRemoteFileName"></param>
		/// <param name="newRemoteFileName"></param>
		public void RenameFile(string oldRemoteFileName, string newRemoteFileName)
		{			
			string sResponse;
			int replyCode;
			// Renaming takes two commands in order. RNFR must get 350 before RNTO is sent, and
			// RNTO must get 250.
			SendCommandAndReadReply("RNFR " + oldRemoteFileName, out sResponse, out replyCode);
			if(replyCode != 350)
			{
				FtpErrorCode errorCode = FtpErrorCode.Unknown;
				if(replyCode == 550)
					errorCode = FtpErrorCode.FileOrDirectoryDoesNotExist;
				throw new FtpClientException(errorCode, sResponse);
			}
			
			SendCommandAndReadReply("RNTO " + newRemoteFileName, out sResponse, out replyCode);
			if(replyCode != 250)
			{
				throw new FtpClientException(FtpErrorCode.Unknown, sResponse);
			}
		}

		/// <summary>
		/// Downloads the specified remote file to the specified output stream.
		/// </summary>
		/// <param name="remoteFileName"></param>
		/// <param name="targetStream"></param>
		public void Download(string remoteFileName, FileStream targetStream)
		{			
			// Connect to port 21 on the server (the command port), then switch it to passive mode,
			// read the response, extract the data connection new port and ip address, connect to it,
			// read the file data, and then close it.
			SetTransferMode(FtpTransferMode.Binary);
			// Binary mode is set before the passive socket is opened, so file bytes pass through
			// unchanged. RETR must then answer 125 or 150.
			Socket dataConnection = GetPassiveConnection();

			// Send the RETR command
			string response;
			int replyCode;
			SendCommandAndReadReply("RETR " + remoteFileName, out response, out replyCode);
			if(replyCode != 150 && replyCode != 125)
			{
				dataConnection.Close();
				throw new FtpClientException(FtpErrorCode.Unknown, response);
			}

			// Read the file from the data connection and write it to the file			
			int bytes;
			do
			{
				// Each chunk of up to 1024 bytes is written as received. The loop ends when the
				// server closes the data connection and Receive returns 0.
				bytes = dataConnection.Receive(replyBuffer, replyBuffer.Length, SocketFlags.None);
				targetStream.Write(replyBuffer, 0, bytes);
			}
			while(bytes > 0);
			
			try
			{
				if(dataConnection.Connected)
					dataConnection.Close();
			}
			catch {}

			// Read the response to the RETR command
			ReadReply(out response, out replyCode);			
			// The final RETR reply arrives on the control connection after the data socket closes.
			// 226 or 250 count as success.
			switch(replyCode)
			{
				case 226:
				case 250:
					break;
				default:									
					throw new FtpClientException(FtpErrorCode.Unknown, response);					
			}
		}

		/// <summary>
		/// Downloads the specified remote file to the specified local file.
		/// </summary>
		/// <param name="remoteFileName"></param>
		/// <param name="localFilename"></param>
		public void Download(string remoteFileName, string localFilename)
		{			
			// FileMode.Create creates or truncates the local file. If Download throws, the using
			// block still disposes the stream and the partly written file remains.
			using(FileStream fileStream = new FileStream(localFilename, FileMode.Create, FileAccess.Write))
			{
				Download(remoteFileName, fileStream);
				fileStream.Flush();
				fileStream.Close();
			}			
		}

		/// <summary>
		/// Uploads the specified input stream to the specified remote file.
		/// </summary>
		/// <param name="remoteFileName"></param>
		/// <param name="sourceStream"></param>
		public void Upload(string remoteFileName, Stream sourceStream)
		{			
			// Connect to port 21 on the server (the command port), then switch it to passive mode,
			// read the response, extract the data connection new port and ip address, connect to it,
			// then begin reading the file data from the local source to the remote target
			// chunk-by-chunk. Finally the data connection is closed.
			SetTransferMode(FtpTransferMode.Binary);
			Socket dataConnection = GetPassiveConnection();
					
			// Send the STOR command
			string response;
			int replyCode;
			SendCommandAndReadReply("STOR " + remoteFileName, out response, out replyCode);
			switch(replyCode)
			{
				case 125:
				case 150:
					break;				
				default:					
					dataConnection.Close();
					throw new FtpClientException(FtpErrorCode.Unknown, response);
			}

			// Write the file to the data connection
			int bytes;
			// The source is copied through the shared buffer in chunks of up to 1024 bytes until
			// Read returns 0.
			while((bytes = sourceStream.Read(replyBuffer, 0, replyBuffer.Length)) > 0)
			{
				dataConnection.Send(replyBuffer, bytes, SocketFlags.None);				
			}

			try
			{
				// Closing the data socket marks the end of the stored file, so it must happen
				// before the final reply is awaited.
				if(dataConnection.Connected)
					dataConnection.Close();
			}
			catch {}

			// Read the response to the STOR command
			ReadReply(out response, out replyCode);			
			// A 226 or 250 on the control connection confirms the server stored the file.
			switch(replyCode)
			{
				case 226:
				case 250:
					break;
				default:
					throw new FtpClientException(FtpErrorCode.Unknown, response);
			}						
		}

		/// <summary>
		/// Uploads the specified local file to the specified remote file.
		/// </summary>
		/// <param name="remoteFileName"></param>
		/// <param name="localFilename"></param>
		public void Upload(string remoteFileName, string localFilename)
		{			
			// The local file is opened read-only, and others may still read it during the upload.
			using(FileStream fileStream = new FileStream(localFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				Upload(remoteFileName, fileStream);
				fileStream.Close();
			}			
		}

		#endregion
	}
}
