/*
 * Declares the events a frame grabber raises: new video frames, new audio samples, grabbing
 * errors, and the end of grabbing, which carries plain EventArgs.
 */
using System;

namespace Cameras.FrameGrabber
{
	public interface IFrameGrabberEvents
	{
		event EventHandler<NewFrameGrabbedEventArgs> NewFrameGrabbed;

		event EventHandler<NewAudioSampleGrabbedEventArgs> NewAudioSampleGrabbed;

		event EventHandler<FrameGrabbingErrorEventArgs> FrameGrabbingError;

		event EventHandler GrabbingStopped;
	}
}
