/*
 * Declares a disposable source that yields image commands for given IP camera settings and whose
 * retrieval can be stopped.
 */
using System;
using System.Collections.Generic;
using Cameras.Settings;

namespace Cameras.FrameGrabber
{
	public interface IImageUrlSource : IDisposable
	{
		IEnumerable<IImageCommand> GetImageUrls(IIPCameraCaptureSettings ipCameraCaptureSettings);

		void StopImageRetrieval();
	}
}
