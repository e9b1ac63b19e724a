/*
 * Declares a tester that checks one image path at an address and port with credentials, under a
 * settable timeout, raising ImageUrlFailed and able to stop.
 */
using System;

namespace Cameras.FrameGrabber
{
	public interface IImageUrlTester
	{
		TimeSpan RequestTimeout { get; set; }

		event EventHandler<ImageUrlFailedEventArgs> ImageUrlFailed;

		bool IsImageUrlWorking(string imagePath, string ipAddress, int port, string userName, string password);

		void Stop();
	}
}
