/*
 * Builds a machine fingerprint from the system volume's serial number and processor details read
 * from the registry, then hashes it into a 22-character uppercase token. It also checks custom
 * license keys against a hash of the application ID combined with that token.
 * ValidateCustomLicense recomputes the fingerprint on every call, so a key only matches on the
 * machine whose fingerprint was used to make it.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace FenroTix
{
	public class CustomLicense
	{
		public static string GetMachineFingerprint()
		{
			StringBuilder sb = new StringBuilder();

			// Any failure in GetVolumeInformation surfaces here as an exception; this method does
			// not catch it.
			int nHardDriveID = HardDriveID.GetHardDriveID();

			sb.Append(nHardDriveID.ToString());

			try
			{
				// If the subkey is missing, key is null and the GetValue call throws. The empty
				// catch then leaves only the drive serial in the builder, so the fingerprint still
				// succeeds but with less input.
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Hardware\Description\System\CentralProcessor\0"))
				{
					// Convert.ToString turns a missing value into an empty string, so a missing
					// entry yields "CPU_NAME=" rather than an exception.
					string processorName = Convert.ToString(key.GetValue("ProcessorNameString"));
					if (processorName != null)
						processorName = processorName.Trim();

					string sProcessorName = "CPU_NAME=" + processorName;
					sb.Append(sProcessorName);
					
					string processorID = Convert.ToString(key.GetValue("Identifier"));
					string sProcessorID = "CPU_ID=" + processorID;
					sb.Append(sProcessorID);
					
					string processorVendor = Convert.ToString(key.GetValue("VendorIdentifier"));
					string sProcessorVendor = "CPU_VENDOR=" + processorVendor;
					sb.Append(sProcessorVendor);					
				}
			}
			catch
			{ }

			// The order of the appends and their labels are part of the fingerprint, and changing
			// either changes every fingerprint and every key derived from it.
			string hashedFingerprint = HashString(sb.ToString());

			return hashedFingerprint;
		}
		
		public static bool ValidateCustomLicense(string applicationID, string licenseKey)
		{
			string deviceID = GetMachineFingerprint();

			// The key is a hash of the application ID's hash joined to the fingerprint, so it
			// fails for any other application ID or machine.
			string validKey = HashString(HashString(applicationID) + deviceID);

			// This is an exact, case-sensitive comparison, and HashString only emits uppercase
			// letters, digits and X, so a key typed in lowercase fails.
			if (validKey == licenseKey)
				return true;

			return false;
		}
		
		/// <summary>
		/// MD5 always yields 16 bytes, which Base64 encodes as 24 characters ending in "==", so
		/// after trimming the result is always exactly 22 characters.
		/// </summary>
		private static string HashString(string str)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(str);

			HashAlgorithm hash = new MD5CryptoServiceProvider();
			
			byte[] hashBytes = hash.ComputeHash(bytes);
			
			string base64Hash = Convert.ToBase64String(hashBytes);
			
			// strip out the '==' at the end
			base64Hash = base64Hash.Substring(0, base64Hash.Length - 2);
			
			// strip out non-alphanumerics and return a capitalized version of the hash.
			// (should be about 22 characters)
			StringBuilder sb = new StringBuilder(base64Hash.Length);

			foreach (char c in base64Hash)
			{
				// Base64 '+' and '/' both become 'X' and letters are uppercased, so the mapping is
				// many-to-one: 'a' and 'A' both give 'A'.
				if (Char.IsLetterOrDigit(c))
					sb.Append(Char.ToUpper(c));
				else
					sb.Append("X");
			}

			return sb.ToString();
		}
	}
	
	class HardDriveID
	{
		[DllImport("kernel32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool GetVolumeInformation(
			[MarshalAs(UnmanagedType.LPTStr), In] string lpRootPathName, 
			IntPtr lpVolumeNameBuffer, UInt32 nVolumeNameSize, 
			out UInt32 lpVolumeSerialNumber, out UInt32 lpMaximumComponentLength, 
			out UInt32 lpFileSystemFlags, IntPtr lpFileSystemNameBuffer, 
			UInt32 nFileSystemNameSize);

		/// <summary>
		/// Reads the serial of the volume holding the system directory; for example, a system
		/// directory on C: gives the root "C:\".
		/// </summary>
		internal static int GetHardDriveID()
		{
			string systemPath = Environment.SystemDirectory;
			string rootDir = System.IO.Path.GetPathRoot(systemPath);

			UInt32 serNum;
			UInt32 maxCompLength;
			UInt32 flags;

			if (!GetVolumeInformation(rootDir, IntPtr.Zero, 0,
				out serNum, out maxCompLength, out flags, IntPtr.Zero, 0))
			{
				int error = Marshal.GetLastWin32Error();
						
				throw new Exception("Unable to retrieve hard drive ID.");
			}

			// The unsigned serial is reinterpreted as signed, so serials above int.MaxValue become
			// negative (0xFFFFFFFF gives -1), and the fingerprint then contains a minus sign.
			return (int) serNum;
		}
	}
}
