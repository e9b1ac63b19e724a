/*
 * Declares reading image commands for an IP camera model and a camera number.
 */
using System.Collections.Generic;
using Cameras.Settings.IPCameraModels;

namespace Cameras.FrameGrabber.ImageUrlReaders
{
	public interface ICustomCameraNumberImageUrlReader
	{
		IEnumerable<ImageCommand> ReadImageUrls(IIPCameraModel ipCameraModel, int cameraNumber);
	}
}
