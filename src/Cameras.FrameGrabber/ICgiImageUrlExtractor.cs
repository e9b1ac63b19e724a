/*
 * Declares extraction of image commands from a camera information string.
 */
using System.Collections.Generic;

namespace Cameras.FrameGrabber
{
	public interface ICgiImageUrlExtractor
	{
		IEnumerable<ImageCommand> GetImageUrls(string cameraInfo);
	}
}
