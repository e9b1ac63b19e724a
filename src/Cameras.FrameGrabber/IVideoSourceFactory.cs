using Cameras.Settings;

namespace Cameras.FrameGrabber
{
    /// <summary>
    /// For our convenience, we should have a factory responsible for the creation of a video source for a specific type of camera.
    /// </summary>
    public interface IVideoSourceFactory
    {
        /// <summary>
        /// For now, we need to have a factory creating the right video source (webcam, video, ip camera) depending on the param inputted.
        /// </summary>
        /// <param name="captureSettings">The setting of a webcam camera.</param>
        /// <returns>An instance of the video source class.</returns>
        IVideoSource CreateWebcamVideoSource(ICameraCaptureSettings captureSettings);        
        
        /// <summary>
        /// For now, we need to have a factory creating the right video source (webcam, video, ip camera) depending on the param inputted.
        /// </summary>
        /// <param name="imageUrl">Image url</param>
        /// <param name="captureSettings">The setting of a webcam camera.</param>
        /// <param name="videoFormats">Image format</param>
        /// <returns>An instance of the video source class.</returns>
        IVideoSource CreateVideoSource(string imageUrl, ICameraCaptureSettings captureSettings, VideoFormats videoFormats);

        /// <summary>
        /// Creates an asynchronous video source.
        /// </summary>
        /// <param name="videoSource">
        /// A reference to the synchronous video source.
        /// </param>
        /// <returns>
        /// Returns a Async Video Source.
        /// </returns>
        IVideoSource CreateAsyncVideoSource(IVideoSource videoSource);
    }
}
