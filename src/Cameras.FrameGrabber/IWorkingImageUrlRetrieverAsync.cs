/*
 * Declares an event-driven retriever: Start it with IP camera settings, and results come through
 * ImageUrlRetrieved or ImageUrlRetrievalFailed, while ImageUrlRetrievalStopped signals that it
 * stopped.
 */
using System;
using Cameras.Settings;

namespace Cameras.FrameGrabber
{
	public interface IWorkingImageUrlRetrieverAsync
	{
		event EventHandler<ImageUrlRetrievedEventArgs> ImageUrlRetrieved;

		event EventHandler<ImageUrlRetrievalFailedEventArgs> ImageUrlRetrievalFailed;

		void Start(IIPCameraCaptureSettings ipCameraCaptureSettings);

		void Stop();

		event EventHandler ImageUrlRetrievalStopped;
	}
}
