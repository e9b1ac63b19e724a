using System.Drawing;

namespace Cameras.Settings
{
	/// <summary>
	/// The settings a USB (DirectShow) camera is captured with.
	/// </summary>
	public class UsbCameraCaptureSettings : IUsbCameraCaptureSettings
	{
		/// <summary>
		/// Gets or sets the display name of the DirectShow moniker of the video device.
		/// </summary>
		public string VideoDeviceMoniker { get; set; }

		/// <summary>
		/// Gets or sets the resolution the video is wanted in; null for the device's own resolution.
		/// </summary>
		public Size? VideoResolution { get; set; }

		/// <summary>
		/// Creates a member-wise copy of these settings.
		/// </summary>
		/// <returns>The copy.</returns>
		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
