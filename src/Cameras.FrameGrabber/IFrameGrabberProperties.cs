/*
 * Declares settable capture settings and preferred frame rate level, plus a read-only current
 * frame rate and audio format.
 */
using Cameras.Settings;

namespace Cameras.FrameGrabber
{
	public interface IFrameGrabberProperties
	{
		ICameraCaptureSettings Settings { get; set; }

		double FrameRate { get; }

		FrameRateLevel PreferredFrameRateLevel { get; set; }

		AudioFormat AudioFormat { get; }
	}
}
