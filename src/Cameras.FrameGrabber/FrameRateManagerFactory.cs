using ThrottledFrameRate;

namespace Cameras.FrameGrabber
{
    /// <summary>
    /// Frame Rate Manager Factory Class.
    /// </summary>
    public static class FrameRateManagerFactory
    {
        /// <summary>
        /// Always returns the throttled manager; AveragingFrameRateManager is never created here.
        /// </summary>
        public static IFrameRateManager CreateFrameRateManager()
        {
            return new ThrottledFrameRateManager();
        }
    }
}
