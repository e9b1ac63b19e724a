namespace Cameras.Settings
{
	/// <summary>
	/// Helps the readers of camera URLs.
	/// </summary>
	internal static class ReaderHelper
	{
		/// <summary>
		/// Tells whether a camera number names the default camera, the first camera of a video server ("1").
		/// </summary>
		/// <param name="cameraNumber">The camera number.</param>
		/// <returns>true for the default camera; otherwise, false.</returns>
		public static bool IsDefaultCamera(string cameraNumber)
		{
			return cameraNumber == "1";
		}
	}
}
