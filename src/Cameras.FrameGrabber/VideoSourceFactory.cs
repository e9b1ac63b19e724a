using System;
using System.Linq;
using BufferedFrameGrabbing;
using IpCameraCapture;
using MjpegFrameGrabbing;
using UsbCameraCapture;
using Cameras.Settings;
using VideoSubTypes = Cameras.Settings.VideoFormats;

namespace Cameras.FrameGrabber
{
    /// <summary>
    /// Factory creating a video source class instance.
    /// </summary>
    public sealed class VideoSourceFactory : IVideoSourceFactory
    {
        /// <summary>
        /// Lazily created singleton instance.
        /// </summary>
        private static readonly Lazy<VideoSourceFactory> SingletonInstance = new Lazy<VideoSourceFactory>(() => new VideoSourceFactory());

        /// <summary>
        /// Prevents a default instance of the <see cref="VideoSourceFactory"/> class from being created.
        /// </summary>
        private VideoSourceFactory()
        {
        }

        /// <summary>
        /// Gets singleton instance of video source factory.
        /// </summary>
        public static IVideoSourceFactory Instance
        {
            // Lazy<T> is thread-safe by default, so every caller gets the same instance, created
            // on first access.
            get
            {
                return SingletonInstance.Value;
            }
        }

        /// <summary>
        /// For now, we need to have a factory creating the right video source (webcam, video, ip camera) depending on the param inputted.
        /// </summary>
        /// <param name="captureSetting">The setting of a webcam camera.</param>
        /// <returns>An instance of the video source class.</returns>
        public IVideoSource CreateWebcamVideoSource(ICameraCaptureSettings captureSetting)
        {
            // The cast throws InvalidCastException unless the settings implement
            // IUsbCameraCaptureSettings. A null passes through the cast unchanged.
            return new UsbVideoSource((IUsbCameraCaptureSettings)captureSetting);
        }

        /// <summary>
        /// For now, we need to have a factory creating the right video source (webcam, video, ip camera) depending on the param inputted.
        /// </summary>
        /// <param name="imageUrl">Image url</param>
        /// <param name="captureSettings">The setting of a webcam camera.</param>
        /// <param name="videoFormats">Image format</param>
        /// <returns>An instance of the video source class.</returns>
        public IVideoSource CreateVideoSource(string imageUrl, ICameraCaptureSettings captureSettings, VideoSubTypes videoFormats)
        {
            // The format selects the source type. Bmp goes to IpCameraFrameGrabber, and Mjpg and
            // Wmv3 go to RtspVideoSource.
            switch (videoFormats)
            {
                case VideoSubTypes.Bmp:
                    return CreateIpCameraSource(imageUrl, captureSettings);
                case VideoSubTypes.Mjpg:
                case VideoSubTypes.Wmv3:
                    return CreateRtspSource(imageUrl, captureSettings);
            }

            // Any format not listed above falls through to the MJPEG stream source.
            return CreateMJpegSource(imageUrl, captureSettings);
        }

        /// <summary>
        /// Creates an RTSP video source.
        /// </summary>
        /// <param name="url">
        /// An URL to the IP camera.
        /// </param>
        /// <param name="settings">
        /// Video source settings.
        /// </param>
        /// <returns>
        /// Returns a video source.
        /// </returns>
        private static IVideoSource CreateRtspSource(string url, ICameraCaptureSettings settings)
        {
            // The cast throws InvalidCastException unless the settings implement
            // IIPCameraCaptureSettings, and the same applies to the IP camera and MJPEG creators.
            return new RtspVideoSource(url, (IIPCameraCaptureSettings)settings);
        }

        /// <summary>
        /// Creates an IP camera source.
        /// </summary>
        /// <param name="url">
        /// An URL to the IP camera.
        /// </param>
        /// <param name="settings">
        /// Settings the IP video source.
        /// </param>
        /// <returns>
        /// Returns an IP video source.
        /// </returns>
        private static IVideoSource CreateIpCameraSource(string url, ICameraCaptureSettings settings)
        {
            return new IpCameraFrameGrabber(url, (IIPCameraCaptureSettings)settings);
        }

        /// <summary>
        /// Creates a MJPEG video source from an given URL.
        /// </summary>
        /// <param name="url">
        /// An URL.
        /// </param>
        /// <param name="settings">
        /// Video source settings.
        /// </param>
        /// <returns>
        /// Returns a video source.
        /// </returns>
        private static IVideoSource CreateMJpegSource(string url, ICameraCaptureSettings settings)
        {
            return new MjpegStreamSource(url, (IIPCameraCaptureSettings)settings);
        }

        /// <summary>
        /// For now, we need to have a factory creating the right video source (webcam, video, ip camera) depending on the param inputted.
        /// </summary>
        /// <param name="videoSource">A reference to the synchronous video source.</param>
        /// <returns>
        /// Returns a Async Video Source.
        /// </returns>
        public IVideoSource CreateAsyncVideoSource(IVideoSource videoSource)
        {
            // The given source is wrapped, not copied. The returned source serves frames that the
            // wrapped one produces.
            return new BufferedVideoSource(videoSource);
        }        
    }
}
