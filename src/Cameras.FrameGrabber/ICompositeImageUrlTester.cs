/*
 * Declares a check of whether one image command works with given IP camera settings.
 */
using Cameras.Settings;

namespace Cameras.FrameGrabber
{
	public interface ICompositeImageUrlTester
	{
		bool IsImageUrlWorking(ImageCommand imageCommand, IIPCameraCaptureSettings captureSettings);
	}
}
