using Xunit;

namespace Cameras.FrameGrabber.Tests
{
	public class FrameRateTests
	{
		/// <summary>Calls the manager until it has calibrated (within a bound), then counts what it passes of 20 quick frames.</summary>
		private static int PassedOfTwentyAfterCalibration(FrameRateLevel level)
		{
			IFrameRateManager manager = FrameRateManagerFactory.CreateFrameRateManager();
			manager.PreferredFrameRateLevel = level;
			// The loop is empty on purpose: it calls the manager until it first confirms a frame,
			// at most 200 times.
			for (int i = 0; i < 200 && !manager.ConfirmNewFrameProcessing(); i++)
			{
			}
			Assert.True(manager.CurrentFrameRate > 0);
			int passed = 0;
			// These 20 calls come back to back, faster than any calibrated rate, so a lower level
			// has to drop most of them.
			for (int i = 0; i < 20; i++)
			{
				passed += manager.ConfirmNewFrameProcessing() ? 1 : 0;
			}
			return passed;
		}

		[Fact]
		public void LivePassesEveryFrameOnceCalibratedAndLowPassesFewer()
		{
			// Each call builds its own manager. Live passes all 20, and Low passes at most 5.
			Assert.Equal(20, PassedOfTwentyAfterCalibration(FrameRateLevel.Live));
			Assert.InRange(PassedOfTwentyAfterCalibration(FrameRateLevel.Low), 0, 5);
		}
	}
}
