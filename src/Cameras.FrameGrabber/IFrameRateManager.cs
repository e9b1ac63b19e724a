/*
 * Declares frame rate tracking with a preferred level, a calibration flag, a per-frame
 * confirmation that returns a bool, and a reset.
 */
namespace Cameras.FrameGrabber
{
	public interface IFrameRateManager
	{
		double CurrentFrameRate { get; }

		FrameRateLevel PreferredFrameRateLevel { get; set; }

		bool IsFrameRateCaliberated { get; }

		bool ConfirmNewFrameProcessing();

		void Reset();
	}
}
