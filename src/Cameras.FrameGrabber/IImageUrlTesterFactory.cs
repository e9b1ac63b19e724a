/*
 * Declares creating image URL testers: HTTP ones by brand and model, RTSP ones with no arguments,
 * or one chosen for a given image command.
 */
namespace Cameras.FrameGrabber
{
	public interface IImageUrlTesterFactory
	{
		IImageUrlTester CreateHttpBasedImageUrlTester(string brandName, string modelName);

		IImageUrlTester CreateRtspBasedImageUrlTester();

		IImageUrlTester CreateImageUrlTester(IImageCommand imageCommand, string brandName, string modelName);
	}
}
