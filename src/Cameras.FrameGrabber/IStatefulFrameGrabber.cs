/*
 * Combines all of the frame grabber interfaces with disposal, a current FrameGrabberState and a
 * StateChanged event.
 */
using System;
using Cameras.FrameGrabber.States;

namespace Cameras.FrameGrabber
{
	public interface IStatefulFrameGrabber : IFrameGrabber, IFrameGrabberEvents, IFrameGrabberMethods, IFrameGrabberProperties, IDisposable
	{
		FrameGrabberState State { get; }

		event EventHandler<StateChangedEventArgs> StateChanged;
	}
}
