/*
 * Holds the uint tags written into each blob header. UdpRemotingSender stamps RemotingBinary, and
 * UdpRemotingReceiver drops blobs with any other tag. The private constructor prevents instances.
 */
namespace BradeRix.Transports
{
	/// <summary>
	/// This class contains the possible blob classifications.
	/// </summary>
	/// <remarks>
	/// Blobs can be classified with a 32-bit uint, which allows a
	/// blob receiver to dispatch them based on their meaning.
	/// </remarks>
	public class BlobClassification
	{
		/// <summary>
		/// The default blob classification.
		/// </summary>
		public const uint Unknown = 0;

		/// <summary>
		/// The blob contains a binary-formatted remoting packet.
		/// </summary>
		public const uint RemotingBinary = 1;

		private BlobClassification()
		{
		}
	}
}
