/*
 * Names preferred frame rate levels; None is zero, the enum's default value.
 */
namespace Cameras.FrameGrabber
{
	public enum FrameRateLevel
	{
		None,
		Live,
		Medium,
		Low
	}
}
