/*
 * Frames byte blobs for UDP. Each frame is an 8-byte header, holding the classification and the
 * data length as big-endian uint32 values, followed by the data. FormatBlob builds one frame.
 * ParseBlob reads one frame at a time, so UdpBlobReceiver can pull several frames out of a single
 * datagram by feeding newOffset back in.
 */
using System;

namespace BradeRix.Transports
{
	/// <summary>
	/// This class is responsible for formatting blobs into a buffer for
	/// network packing or unpacking.
	/// </summary>
	internal class BlobFormatter
	{
		/// <summary>
		/// Formats the specified blob for network transport.
		/// </summary>
		/// <param name="classification">The blob classification.</param>
		/// <param name="data">The blob.</param>
		/// <returns>A buffer containing the blob data, ready for network transport.</returns>
		public static byte[] FormatBlob(uint classification, byte[] data)
		{
			// Example: classification 1 with 3 data bytes gives an 11-byte buffer whose header is
			// 00 00 00 01 00 00 00 03.
			byte[] returnBuffer = new byte[data.Length + 8];
			FormatUInt32(classification, returnBuffer, 0);
			FormatUInt32((uint)data.Length, returnBuffer, 4);
			System.Buffer.BlockCopy(data, 0, returnBuffer, 8, data.Length);
			return returnBuffer;
		}

		/// <summary>
		/// Attempts to parse a blob from the given buffer.
		/// </summary>
		/// <param name="blobBuffer">The buffer to parse from.</param>
		/// <param name="offset">The offset to begin parsing from.</param>
		/// <param name="count">The total number of valid bytes in the buffer.</param>
		/// <param name="classification">The blob classification, if there is a valid blob.</param>
		/// <param name="data">The parsed blob data, if there is a valid blob.</param>
		/// <param name="newOffset">The new offset in the buffer to begin parsing from subsequently, if there is a valid blob.</param>
		/// <returns>True if there was a single valid blob in buffer[offset..count], false otherwise.</returns>
		public static bool ParseBlob(byte[] blobBuffer, int offset, int count, out uint classification,
									   out byte[] data, out int newOffset)
		{
			classification = 0;
			data = null;
			newOffset = offset;

			// count is the end of the valid bytes, not a length measured from offset. With count
			// 20 and offset 11, only 9 bytes remain.
			if(count - offset < 8)
			{
				// Not enough bytes for classification + length, blob is not finished
				return false;
			}

			classification = ParseUInt32(blobBuffer, offset);
			uint nblobBytes = ParseUInt32(blobBuffer, offset+4);

			// A frame shorter than its declared length returns false and leaves newOffset at
			// offset, which ends the caller's parse loop.
			if(count - (offset+8) < nblobBytes)
			{
				// We know how long the blob is, but it isn't done yet
				return false;
			}

			data = new byte[nblobBytes];
			System.Buffer.BlockCopy(blobBuffer, offset+8, data, 0, (int)nblobBytes);

			// Example: a 3-byte blob at offset 0 gives newOffset 11, where the next frame's header
			// would start.
			newOffset = (int)(offset+8+nblobBytes);

			return true;
		}

		private BlobFormatter()
		{
		}

		private static void FormatUInt32(uint i, byte[] data, int offset)
		{
			data[offset  ] = (byte)((i>>24)&0xff);
			data[offset+1] = (byte)((i>>16)&0xff);
			data[offset+2] = (byte)((i>> 8)&0xff);
			data[offset+3] = (byte)((i    )&0xff);
		}

		private static uint ParseUInt32(byte[] data, int offset)
		{
			return ((uint)data[offset+0]<<24)
					+((uint)data[offset+1]<<16)
					+((uint)data[offset+2]<< 8)
					+((uint)data[offset+3]    );
		}


	}
}
