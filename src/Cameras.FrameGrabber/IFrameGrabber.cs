/*
 * Joins the grabber's event, method and property interfaces with IDisposable.
 */
using System;

namespace Cameras.FrameGrabber
{
	public interface IFrameGrabber : IFrameGrabberEvents, IFrameGrabberMethods, IFrameGrabberProperties, IDisposable
	{
	}
}
