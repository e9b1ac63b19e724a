/*
 * Declares conversion of USB camera capture settings, or of a video device moniker string, into an
 * untyped object.
 */
using Cameras.Settings;

namespace CaptureSettingsConverters
{
	internal interface ICaptureSettingsConverter
	{
		object ConvertSettings(IUsbCameraCaptureSettings captureSettings);

		object ConvertSettings(string videoDeviceMoniker);
	}
}
