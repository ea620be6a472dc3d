/*
 * Tests for the FTP client. Most tests run against a shared FtpServer fixture; two run against
 * scripted TCP servers that send replies at awkward moments. xUnit builds a new instance for each
 * test, so every test gets its own client, and Dispose closes it afterwards. The tests cover login
 * and its errors, uploads and downloads through streams and files, listing, sizes, modification
 * times, directories, renames and deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using BradeRix.Ftp;
using Xunit;

namespace SolneLioDesktopSharing.Tests
{
	public class FtpClientTests : IClassFixture<FtpServer>, IDisposable
	{
		private readonly FtpServer server;
		private readonly FtpClient ftp;

		public FtpClientTests(FtpServer server)
		{
			this.server = server;
			// The client is only configured here; each test calls Connect itself.
			ftp = new FtpClient(new FtpConnectionSettings(FtpServer.Host, FtpServer.Port, FtpServer.User, FtpServer.Password));
		}

		public void Dispose()
		{
			ftp.Close();
		}

		[Fact]
		public void LoginReportsItsLinesAndRefusesAWrongPasswordOrAMissingServer()
		{
			List<string> sent = new List<string>();
			List<string> received = new List<string>();
			ftp.LineSent += (client, line) => sent.Add(line);
			ftp.LineReceived += (client, line) => received.Add(line);

			ftp.Connect();

			Assert.True(ftp.Connected);
			// Logging in sends exactly USER and PASS and no other command.
			Assert.Equal(new[] { "USER " + FtpServer.User, "PASS " + FtpServer.Password }, sent);
			// The first line received is the 220 greeting and the last is the 230 login reply.
			Assert.StartsWith("220", received[0]);
			Assert.StartsWith("230", received[received.Count - 1]);

			FtpClient wrong = new FtpClient(new FtpConnectionSettings(FtpServer.Host, FtpServer.Port, FtpServer.User, "wrong"));
			// A refused login throws FtpClientException with InvalidPassword and leaves Connected
			// false.
			Assert.Equal(FtpErrorCode.InvalidPassword, Assert.Throws<FtpClientException>(() => wrong.Connect()).FtpErrorCode);
			Assert.False(wrong.Connected);

			// Nothing is expected to listen on the port after the fixture's, so the connect itself
			// fails.
			FtpClient nobody = new FtpClient(new FtpConnectionSettings(FtpServer.Host, FtpServer.Port + 1, FtpServer.User, FtpServer.Password));
			Assert.Equal(FtpErrorCode.ServerConnectFailure, Assert.Throws<FtpClientException>(() => nobody.Connect()).FtpErrorCode);
		}

		[Fact]
		public void AnUploadedFileIsListedSizedAndDownloadedWithTheSameBytes()
		{
			byte[] bytes = new byte[5000];
			// The fixed seed gives the same 5000 bytes on every run.
			new Random(7).NextBytes(bytes);
			string local = Path.GetTempFileName();
			File.WriteAllBytes(local, bytes);
			ftp.Connect();

			ftp.Upload("from-stream.bin", new MemoryStream(bytes));
			ftp.Upload("from-file.bin", local);

			// The server's listing order is not fixed, so the names are sorted by ordinal order
			// before they are compared.
			Assert.Equal(new[] { "from-file.bin", "from-stream.bin" }, SortedList(ftp.GetFileList("*.bin")));
			Assert.Equal(bytes.Length, ftp.GetFileSize("from-stream.bin"));
			// Overwrites the local file, so the comparison below checks only the downloaded bytes.
			ftp.Download("from-stream.bin", local);
			Assert.Equal(bytes, File.ReadAllBytes(local));
			// FileMode.Create empties the file first, so leftover bytes from before cannot pass
			// the comparison.
			using (FileStream stream = new FileStream(local, FileMode.Create))
			{
				ftp.Download("from-file.bin", stream);
			}
			Assert.Equal(bytes, File.ReadAllBytes(local));
		}

		[Fact]
		public void AModificationTimeThatIsSetIsReadBack()
		{
			ftp.Connect();
			ftp.Upload("dated.txt", new MemoryStream(Encoding.ASCII.GetBytes("dated")));
			DateTime time = new DateTime(2005, 6, 7, 8, 9, 10);

			ftp.SetFileModificationTime("dated.txt", time);

			// Needs an exact match, so the time must come back to the second.
			Assert.Equal(time, ftp.GetFileModificationTime("dated.txt"));
		}

		[Fact]
		public void DirectoriesAreMadeEnteredLeftAndRemoved()
		{
			ftp.Connect();
			string home = ftp.GetCurrentDirectory();

			ftp.CreateDirectory("folder");
			ftp.ChangeDirectory("folder");
			// TrimEnd makes the expected path correct whatever home looks like: "/" gives
			// "/folder" and "/pub/" gives "/pub/folder".
			Assert.Equal(home.TrimEnd('/') + "/folder", ftp.GetCurrentDirectory());
			ftp.ChangeDirectory("..");
			Assert.Equal(home, ftp.GetCurrentDirectory());
			ftp.DeleteDirectory("folder");

			// Once the directory is removed, changing into it reports FileOrDirectoryDoesNotExist.
			Assert.Equal(FtpErrorCode.FileOrDirectoryDoesNotExist, Assert.Throws<FtpClientException>(() => ftp.ChangeDirectory("folder")).FtpErrorCode);
		}

		[Fact]
		public void AFileIsRenamedThenDeletedAndAMissingFileCannotBeDeleted()
		{
			ftp.Connect();
			ftp.Upload("old-name.txt", new MemoryStream(Encoding.ASCII.GetBytes("renamed")));

			ftp.RenameFile("old-name.txt", "new-name.txt");
			// Checked on the server's disk under server.Root, not through the client.
			Assert.Equal("renamed", File.ReadAllText(Path.Combine(server.Root, "new-name.txt")));
			ftp.DeleteFile("new-name.txt");

			Assert.False(File.Exists(Path.Combine(server.Root, "new-name.txt")));
			Assert.Equal(FtpErrorCode.FileOrDirectoryDoesNotExist, Assert.Throws<FtpClientException>(() => ftp.DeleteFile("new-name.txt")).FtpErrorCode);
		}

		[Fact]
		public void ADownloadEndsWhenTheServerSendsBothItsRepliesAtOnce()
		{
			// A scripted server that writes the RETR replies 150 and 226 in one piece, as a fast
			// server's replies also arrive when the client reads them late.
			TcpListener control = new TcpListener(IPAddress.Loopback, 0);
			TcpListener data = new TcpListener(IPAddress.Loopback, 0);
			control.Start();
			data.Start();
			// The port the PASV reply announces, split below into its high and low bytes.
			int dataPort = ((IPEndPoint) data.LocalEndpoint).Port;
			Task.Run(() =>
			{
				using (TcpClient client = control.AcceptTcpClient())
				{
					StreamReader reader = new StreamReader(client.GetStream());
					// The byte count is text.Length, which is right only because every reply here
					// is ASCII.
					Action<string> write = text => client.GetStream().Write(Encoding.ASCII.GetBytes(text), 0, text.Length);
					Action<string, string> reply = (expected, text) =>
					{
						Assert.StartsWith(expected, reader.ReadLine());
						write(text);
					};
					write("220 ready\r\n");
					reply("USER", "230 logged in\r\n");
					reply("TYPE I", "200 binary\r\n");
					// For example, port 50000 is sent as 195,80, because 195 * 256 + 80 = 50000.
					reply("PASV", "227 Entering Passive Mode (127,0,0,1," + (dataPort >> 8) + "," + (dataPort & 255) + ")\r\n");
					// The data connection is accepted before the RETR line is read. Disposing it
					// after the three bytes closes the data connection, which marks the end of the
					// file.
					using (TcpClient dataClient = data.AcceptTcpClient())
					{
						reply("RETR file.bin", "150 sending\r\n226 sent\r\n");
						dataClient.GetStream().Write(new byte[] { 1, 2, 3 }, 0, 3);
					}
					// Keeps the control connection open until the client sends another line or
					// closes.
					reader.ReadLine();
				}
			});
			FtpClient scripted = new FtpClient(new FtpConnectionSettings(FtpServer.Host, ((IPEndPoint) control.LocalEndpoint).Port, "user", "password"));
			string local = Path.GetTempFileName();

			Task download = Task.Run(() =>
			{
				scripted.Connect();
				scripted.Download("file.bin", local);
			});

			// A client that waits for a second read to bring the 226 would block here, and the
			// wait would time out after ten seconds.
			Assert.True(download.Wait(10000));
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(local));
			control.Stop();
			data.Stop();
		}

		[Fact]
		public void AReplyThatArrivesInPiecesIsReadWhole()
		{
			// A scripted server whose multi-line greeting comes in three writes, the middle one
			// ending inside a line.
			TcpListener control = new TcpListener(IPAddress.Loopback, 0);
			control.Start();
			Task.Run(() =>
			{
				using (TcpClient client = control.AcceptTcpClient())
				{
					StreamReader reader = new StreamReader(client.GetStream());
					foreach (string piece in new[] { "220-Welcome\r\n", "220 rea", "dy\r\n" })
					{
						client.GetStream().Write(Encoding.ASCII.GetBytes(piece), 0, piece.Length);
						// The pauses make each write arrive on its own, so one read can end in the
						// middle of a line.
						Thread.Sleep(300);
					}
					Assert.StartsWith("USER", reader.ReadLine());
					// 15 is the length of "230 logged in\r\n".
					client.GetStream().Write(Encoding.ASCII.GetBytes("230 logged in\r\n"), 0, 15);
					reader.ReadLine();
				}
			});
			FtpClient scripted = new FtpClient(new FtpConnectionSettings(FtpServer.Host, ((IPEndPoint) control.LocalEndpoint).Port, "user", "password"));
			List<string> received = new List<string>();
			scripted.LineReceived += (client, line) => received.Add(line);

			scripted.Connect();

			Assert.True(scripted.Connected);
			// A multi-line reply is reported as a single line whose parts are joined by CRLF, with
			// no final CRLF.
			Assert.Equal(new[] { "220-Welcome\r\n220 ready", "230 logged in" }, received);
			control.Stop();
		}

		private static string[] SortedList(string[] names)
		{
			// Sorts the array in place and returns that same array.
			Array.Sort(names, StringComparer.Ordinal);
			return names;
		}
	}
}
