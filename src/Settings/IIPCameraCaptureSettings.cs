using Cameras.Settings.IPCameraModels;

namespace Cameras.Settings
{
	/// <summary>
	/// The settings an IP camera is captured with.
	/// </summary>
	public interface IIPCameraCaptureSettings : ICameraCaptureSettings
	{
		/// <summary>
		/// Gets the host name or IP address of the camera.
		/// </summary>
		string IPAddress { get; }

		/// <summary>
		/// Gets the port of the camera's HTTP server.
		/// </summary>
		int HttpPort { get; }

		/// <summary>
		/// Gets the port of the camera's RTSP server.
		/// </summary>
		int RtspPort { get; }

		/// <summary>
		/// Gets the user name to log in to the camera with; null or empty when no log-in is needed.
		/// </summary>
		string UserName { get; }

		/// <summary>
		/// Gets the password to log in to the camera with.
		/// </summary>
		string Password { get; }

		/// <summary>
		/// Gets or sets the brand of the camera, as named in the camera model file.
		/// </summary>
		string BrandName { get; set; }

		/// <summary>
		/// Gets or sets the model of the camera, as named in the camera model file; null when the model is not known.
		/// </summary>
		string ModelName { get; set; }

		/// <summary>
		/// Gets the camera model of <see cref="BrandName"/> and <see cref="ModelName"/>; null when there is no such model.
		/// </summary>
		IIPCameraModel Model { get; }

		/// <summary>
		/// Gets the number of the camera behind a video server ("1" is the first one); null or empty for a single camera.
		/// </summary>
		string CameraNumber { get; }

		/// <summary>
		/// Gets a value indicating whether the camera is logged in to, that is whether a user name is set.
		/// </summary>
		bool IsAuthenticationRequired { get; }

		/// <summary>
		/// Gets a value indicating whether the camera is asked for its stream over ONVIF.
		/// </summary>
		bool IsOnvifCamera { get; }
	}
}
