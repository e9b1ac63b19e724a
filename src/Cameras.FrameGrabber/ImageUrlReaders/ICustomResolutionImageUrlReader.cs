/*
 * Declares reading image commands for an IP camera model and a resolution string.
 */
using System.Collections.Generic;
using Cameras.Settings.IPCameraModels;

namespace Cameras.FrameGrabber.ImageUrlReaders
{
	public interface ICustomResolutionImageUrlReader
	{
		IEnumerable<ImageCommand> ReadImageUrls(IIPCameraModel ipCameraModel, string resolution);
	}
}
