namespace Cameras.Settings
{
	/// <summary>
	/// The names the settings are found under.
	/// </summary>
	internal static class ConstStrings
	{
		/// <summary>
		/// The folder, under the application's startup path, that holds the camera model file.
		/// </summary>
		public const string SettingsFolder = "IPCameraModels";

		/// <summary>
		/// The name of the camera model file.
		/// </summary>
		public const string CamerasFile = "CameraModels.xml";
	}
}
