/*
 * Declares reading image commands for an IP camera model with no further parameters.
 */
using System.Collections.Generic;
using Cameras.Settings.IPCameraModels;

namespace Cameras.FrameGrabber.ImageUrlReaders
{
	public interface IDefaultImageUrlReader
	{
		IEnumerable<ImageCommand> ReadImageUrls(IIPCameraModel ipCameraModel);
	}
}
