using Cameras.FrameGrabber;
using Cameras.Settings;

namespace ntSCmOy2ES29kXRZa0
{
	internal interface IFrameGrabberFactory
	{
		IFrameGrabber CreateFrameGrabber(ICameraCaptureSettings captureSettings);

		IStatefulFrameGrabber CreateStatefulFrameGrabber(ICameraCaptureSettings captureSettings);
	}
}
