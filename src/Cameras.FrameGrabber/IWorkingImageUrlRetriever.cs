/*
 * Declares a lookup that returns a working image command for IP camera settings, with
 * FailureReason and FailureDescription properties, a request timeout and Stop.
 */
using System;
using Cameras.Settings;

namespace Cameras.FrameGrabber
{
	public interface IWorkingImageUrlRetriever
	{
		IImageCommand GetWorkingImageUrl(IIPCameraCaptureSettings captureSettings);

		CaptureFailureReason FailureReason { get; }

		string FailureDescription { get; }

		TimeSpan RequestTimeout { get; set; }

		void Stop();
	}
}
