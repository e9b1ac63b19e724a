namespace Cameras.Settings
{
	/// <summary>
	/// The settings a USB (DirectShow) camera is captured with.
	/// </summary>
	public interface IUsbCameraCaptureSettings : ICameraCaptureSettings
	{
		/// <summary>
		/// Gets the display name of the DirectShow moniker of the video device.
		/// </summary>
		string VideoDeviceMoniker { get; }
	}
}
