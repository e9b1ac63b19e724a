/*
 * Lists frame grabber lifecycle states; None is zero, the enum's default value.
 */
namespace Cameras.FrameGrabber.States
{
	public enum FrameGrabberState
	{
		None,
		Idle,
		Starting,
		Grabbing,
		GrabbingError,
		Stopping,
		Stopped
	}
}
