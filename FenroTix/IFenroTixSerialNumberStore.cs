using System.Windows.Forms;

namespace FenroTix
{
	/// <summary>
	/// Storage for the user's serial number.
	/// </summary>
	public interface IFenroTixSerialNumberStore
	{
		/// <summary>
		/// The stored serial number.
		/// </summary>
		string SerialNumber
		{
			get;
			set;
		}

		/// <summary>
		/// The certificate used in preview mode.
		/// </summary>
		string PreviewCertificate
		{
			// This is read-only here, unlike SerialNumber, so callers can't replace the preview
			// certificate through this interface.
			get;
		}

	}
}
