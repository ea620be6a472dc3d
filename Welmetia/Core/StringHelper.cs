using System;
using System.IO;
using System.Text;

namespace Welmetia.Core
{
	/// <summary>
	/// String utilities shared by the HTTP parts.
	/// </summary>
	public class StringHelper
	{
		private StringHelper()
		{
		}

		/// <summary>
		/// Creates a readable stream, positioned at its start, holding the UTF-8 bytes of the text.
		/// </summary>
		public static MemoryStream CreateMemoryStream(string text)
		{
			return new MemoryStream(Encoding.UTF8.GetBytes(text));
		}

		public static bool StartsWithIgnoreCase(string text, string prefix)
		{
			return text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
		}
	}
}
