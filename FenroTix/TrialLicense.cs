/*
 * Provides a wall-clock running-time counter that ignores backward clock jumps, and a small
 * trial-settings record that round-trips through a Base64 string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace FenroTix
{
	public class RunningTimeCounter
	{
		TimeSpan	timeElapsed;
		DateTime	lastTime;
		
		// constructor
		public RunningTimeCounter()
		{
			timeElapsed	= TimeSpan.Zero;
			lastTime	= DateTime.UtcNow;
		}
		
		// get running time without pausing
		public TimeSpan GetElapsedTime()
		{
			DateTime now = DateTime.UtcNow;
			
			// Only forward movement counts. From 10:00 to 10:05 adds 5 minutes; a clock set back
			// to 09:00 adds nothing but resets lastTime, and 09:02 then adds 2 more.
			if ( now > lastTime)
				timeElapsed += ( now - lastTime );
				
			// reset last snapshot time to current
			lastTime = now;
						
			return timeElapsed;
		}
	}

	[Serializable()]
	class TrialSettings
	{
		public DateTime StartDate;
		public int		RevisionNumber;

		/// <summary>
		/// Writes 8 bytes from StartDate.ToBinary, which keeps its DateTimeKind, then 4 bytes of
		/// RevisionNumber, giving 12 bytes and a 16-character Base64 string.
		/// </summary>
		internal string Serialize()
		{
                    using (MemoryStream stream = new MemoryStream()) {
                        BinaryWriter writer = new BinaryWriter(stream);

                        writer.Write(this.StartDate.ToBinary());
                        writer.Write(this.RevisionNumber);
                        writer.Flush();
                        stream.Position = 0;

                        byte[] data = stream.ToArray();
                        string base64Data = Convert.ToBase64String(data);

                        return base64Data;
                    }
		}

		/// <summary>
		/// Reads the fields in the order Serialize wrote them. Invalid Base64 throws
		/// FormatException, and fewer than 12 bytes throws EndOfStreamException.
		/// </summary>
		internal static TrialSettings Deserialize(string serData)
		{
                    using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(serData))) {
                        BinaryReader reader = new BinaryReader(stream);
                        TrialSettings settings = new TrialSettings();

                        settings.StartDate = DateTime.FromBinary(reader.ReadInt64());
                        settings.RevisionNumber = reader.ReadInt32();

                        return settings;
                    }
		}
	}
}
