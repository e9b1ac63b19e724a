/*
 * Declares reading a parameters string for an IP camera from its capture settings.
 */
using Cameras.Settings;

namespace Cameras.FrameGrabber
{
	public interface ICgiParamsReader
	{
		string GetParams(IIPCameraCaptureSettings captureSettings);
	}
}
