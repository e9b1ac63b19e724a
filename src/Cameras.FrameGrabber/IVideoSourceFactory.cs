using Cameras.Settings;

namespace Cameras.FrameGrabber
{
	public interface IVideoSourceFactory
	{
		IVideoSource CreateWebcamVideoSource(ICameraCaptureSettings captureSettings);

		IVideoSource CreateVideoSource(string videoUrl, ICameraCaptureSettings captureSettings, VideoFormats videoFormats);

		IVideoSource CreateAsyncVideoSource(IVideoSource videoSource);
	}
}
