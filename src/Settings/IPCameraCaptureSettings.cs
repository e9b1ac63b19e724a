using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Cameras.Settings.IPCameraModels;

namespace Cameras.Settings
{
	/// <summary>
	/// The settings an IP camera is captured with. Its <see cref="Model"/> is read from the camera model file
	/// shipped with the library (IPCameraModels/CameraModels.xml under the application's startup path).
	/// </summary>
	public class IPCameraCaptureSettings : IIPCameraCaptureSettings
	{
		/// <summary>
		/// Guards the creation of <see cref="modelReader"/>.
		/// </summary>
		private static readonly object ModelReaderLock = new object();

		/// <summary>
		/// The reader of the shipped camera model file, shared by all settings; created at the first look-up.
		/// </summary>
		private static ICameraModelReader modelReader;

		/// <summary>
		/// Gets or sets the host name or IP address of the camera.
		/// </summary>
		public string IPAddress { get; set; }

		/// <summary>
		/// Gets or sets the port of the camera's HTTP server.
		/// </summary>
		public int HttpPort { get; set; }

		/// <summary>
		/// Gets or sets the port of the camera's RTSP server.
		/// </summary>
		public int RtspPort { get; set; }

		/// <summary>
		/// Gets or sets the user name to log in to the camera with; null or empty when no log-in is needed.
		/// </summary>
		public string UserName { get; set; }

		/// <summary>
		/// Gets or sets the password to log in to the camera with.
		/// </summary>
		public string Password { get; set; }

		/// <summary>
		/// Gets or sets the brand of the camera, as named in the camera model file.
		/// </summary>
		public string BrandName { get; set; }

		/// <summary>
		/// Gets or sets the model of the camera, as named in the camera model file; null when the model is not known.
		/// </summary>
		public string ModelName { get; set; }

		/// <summary>
		/// Gets or sets the number of the camera behind a video server ("1" is the first one); null or empty for a single camera.
		/// </summary>
		public string CameraNumber { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the camera is asked for its stream over ONVIF.
		/// </summary>
		public bool IsOnvifCamera { get; set; }

		/// <summary>
		/// Gets or sets the resolution the video is wanted in; null for the camera's own resolution.
		/// </summary>
		public Size? VideoResolution { get; set; }

		/// <summary>
		/// Gets a value indicating whether the camera is logged in to: true when a user name is set.
		/// </summary>
		public bool IsAuthenticationRequired
		{
			get
			{
				return !string.IsNullOrEmpty(this.UserName);
			}
		}

		/// <summary>
		/// Gets the camera model of <see cref="BrandName"/> and <see cref="ModelName"/> from the camera model file;
		/// null when <see cref="ModelName"/> is null or the file holds no such model.
		/// </summary>
		/// <exception cref="FileNotFoundException">The camera model file is missing.</exception>
		public IIPCameraModel Model
		{
			get
			{
				if (null == this.ModelName)
				{
					return null;
				}
				return GetModelReader().GetModel(this.BrandName, this.ModelName);
			}
		}

		/// <summary>
		/// Creates a member-wise copy of these settings.
		/// </summary>
		/// <returns>The copy.</returns>
		public object Clone()
		{
			return this.MemberwiseClone();
		}

		/// <summary>
		/// Returns the camera's brand, model, address and ports (not its password).
		/// </summary>
		/// <returns>The description of the camera.</returns>
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0} {1} at {2} (HTTP port {3}, RTSP port {4})",
				this.BrandName, this.ModelName, this.IPAddress, this.HttpPort, this.RtspPort);
		}

		/// <summary>
		/// Gets the reader of the shipped camera model file, creating it at the first call.
		/// </summary>
		/// <returns>The reader.</returns>
		private static ICameraModelReader GetModelReader()
		{
			lock (ModelReaderLock)
			{
				if (null == modelReader)
				{
					modelReader = SettingsFactory.Instance.CreateIPCameraModelReader(
						Path.Combine(Application.StartupPath, ConstStrings.SettingsFolder, ConstStrings.CamerasFile),
						Path.Combine(Application.StartupPath, ConstStrings.SettingsFolder));
				}
				return modelReader;
			}
		}
	}
}
