/*
 * Runs a vsftpd process on the loopback port for the tests. The constructor makes a fresh root
 * folder and an empty folder for the secure chroot, creates the test user if needed, sets its
 * password and makes the root its home. It then starts the server and blocks until a TCP connect
 * succeeds. Dispose kills the process, waits for it to exit and deletes the root with its
 * contents.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;

namespace SolneLioDesktopSharing.Tests
{
	/// <summary>
	/// Debian's vsftpd on 127.0.0.1 for the FtpClient tests, with a local test user whose files
	/// live in a new folder; stopped when the tests are done.
	/// </summary>
	public class FtpServer : IDisposable
	{
		public const string Host = "127.0.0.1";
		public const int Port = 2121;
		public const string User = "solneliotest";
		public const string Password = "ftp-secret";

		public readonly string Root = Path.Combine(Path.GetTempPath(), "solnelio-ftp-" + Guid.NewGuid().ToString("N"));
		private Process vsftpd;

		public FtpServer()
		{
			string emptyDirectory = Root + "-empty";
			Directory.CreateDirectory(Root);
			Directory.CreateDirectory(emptyDirectory);
			// id fails for an unknown user, so useradd runs only the first time.
			Run("id " + User + " || useradd -M -s /bin/sh " + User);
			Run("echo " + User + ":" + Password + " | chpasswd && usermod -d " + Root + " " + User + " && chown " + User + " " + Root);

			string config = Path.Combine(Path.GetDirectoryName(typeof(FtpServer).Assembly.Location), "ftp", "vsftpd.conf");
			vsftpd = Process.Start(new ProcessStartInfo("vsftpd", config + " -olisten_port=" + Port + " -osecure_chroot_dir=" + emptyDirectory) { UseShellExecute = false });
			TheProgram.WaitFor(() => CanConnect(), 10000);
		}

		public void Dispose()
		{
			vsftpd.Kill();
			vsftpd.WaitForExit();
			Directory.Delete(Root, true);
		}

		private static bool CanConnect()
		{
			try
			{
				using (TcpClient client = new TcpClient(Host, Port))
				{
					return true;
				}
			}
			catch (SocketException)
			{
				return false;
			}
		}

		private static void Run(string command)
		{
			// The command goes to sh -c inside double quotes, so the shell itself runs the pipes
			// and && chains built above.
			Process process = Process.Start(new ProcessStartInfo("sh", "-c \"" + command + "\"") { UseShellExecute = false });
			process.WaitForExit();
		}
	}
}
