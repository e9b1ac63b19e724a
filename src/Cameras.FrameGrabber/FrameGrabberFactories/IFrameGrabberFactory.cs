/*
 * Declares a factory that builds, from one set of camera capture settings, either a plain frame
 * grabber or a stateful one that also exposes its state.
 */
using Cameras.FrameGrabber;
using Cameras.Settings;

namespace FrameGrabberFactories
{
	internal interface IFrameGrabberFactory
	{
		IFrameGrabber CreateFrameGrabber(ICameraCaptureSettings captureSettings);

		IStatefulFrameGrabber CreateStatefulFrameGrabber(ICameraCaptureSettings captureSettings);
	}
}
