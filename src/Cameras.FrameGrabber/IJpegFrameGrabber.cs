/*
 * Declares a disposable grabber that returns a System.Drawing image from each Grab call and has an
 * Abort call.
 */
using System;
using System.Drawing;

namespace Cameras.FrameGrabber
{
	public interface IJpegFrameGrabber : IDisposable
	{
		Image Grab();

		void Abort();
	}
}
