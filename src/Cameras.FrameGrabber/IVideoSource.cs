/*
 * Declares a disposable video source run by Start and Stop that reports whether it is running, its
 * current frame rate and audio format, takes a preferred frame rate level, and raises frame,
 * audio, error and stopped events; its audio event is named NewAudioSampleArrived, not
 * NewAudioSampleGrabbed as on IFrameGrabberEvents.
 */
using System;

namespace Cameras.FrameGrabber
{
	public interface IVideoSource : IDisposable
	{
		bool IsRunning { get; }

		double CurrentFrameRate { get; }

		AudioFormat AudioFormat { get; }

		FrameRateLevel PreferredFrameRate { get; set; }

		event EventHandler<NewFrameGrabbedEventArgs> NewFrameGrabbed;

		event EventHandler<NewAudioSampleGrabbedEventArgs> NewAudioSampleArrived;

		event EventHandler<FrameGrabbingErrorEventArgs> FrameGrabbingError;

		event EventHandler GrabbingStopped;

		void Start();

		void Stop();
	}
}
