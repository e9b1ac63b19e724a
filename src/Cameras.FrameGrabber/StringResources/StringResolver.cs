using System.Collections.Generic;

namespace StringResources
{
	/// <summary>
	/// Resolves the strings of the USB capture by their number.
	/// </summary>
	internal static class StringResolver
	{
		/// <summary>
		/// The strings, by number.
		/// </summary>
		private static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
		{
			{ 4424, "Video Capture" },
			{ 4466, "Sample Grabber" },
			{ 4498, "The camera reports no video format." },
		};

		/// <summary>
		/// Gets the string of the given number.
		/// </summary>
		/// <param name="id">The string's number.</param>
		/// <returns>The string.</returns>
		public static string GetString(int id)
		{
			// Throws KeyNotFoundException for any number not in the table; only the three numbers
			// above exist.
			return Strings[id];
		}
	}
}
