/*
 * Builds an ordered list of candidate image commands for a camera model by asking XML-backed
 * readers. The choice of readers depends on whether the capture settings carry a non-default
 * camera number and a video resolution. URLs from more specific readers come first, and URLs from
 * the default reader are always appended last. Callers can therefore try the candidates in order
 * and fall back to generic URLs. Each call builds a new list and keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cameras.FrameGrabber.ImageUrlReaders;
using Cameras.Settings;

namespace Cameras.FrameGrabber
{
    /// <summary>
    /// Provides image urls based on reading a xml file
    /// </summary>
    public class XmlImageUrlSource : IImageUrlSource, IDisposable
    {
        /// <summary>
        /// One reader per combination of settings: model only, model plus resolution, model plus
        /// camera number, and model plus both.
        /// </summary>
        private readonly IDefaultImageUrlReader _defaultImageUrlReader;
        private readonly ICustomResolutionImageUrlReader _customResolutionImageUrlReader;
        private readonly ICustomCameraNumberImageUrlReader _customCameraNumberImageUrlReader;
        private readonly ICustomCameraNumberAndResolutionImageUrlReader _customCameraNumberAndResolutionImageUrlReader;

        public XmlImageUrlSource(IDefaultImageUrlReader defaultImageUrlReader,
            ICustomResolutionImageUrlReader customResolutionImageUrlReader,
            ICustomCameraNumberImageUrlReader customCameraNumberImageUrlReader,
            ICustomCameraNumberAndResolutionImageUrlReader customCameraNumberAndResolutionImageUrlReader)
        {
            _defaultImageUrlReader = defaultImageUrlReader;
            _customResolutionImageUrlReader = customResolutionImageUrlReader;
            _customCameraNumberImageUrlReader = customCameraNumberImageUrlReader;
            _customCameraNumberAndResolutionImageUrlReader = customCameraNumberAndResolutionImageUrlReader;
        }

        #region IImageUrlSource Members

        /// <summary>
        /// Get image urls to try based on reading a video source xml file
        /// </summary>
        /// <param name="ipCameraCaptureSettings">The playback settings</param>
        /// <returns>The image Urls</returns>
        public IEnumerable<IImageCommand> GetImageUrls(IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            // The list holds ImageCommand but is returned as IEnumerable<IImageCommand>, which
            // works through interface covariance.
            var returnMjpegVideoUrls = new List<ImageCommand>();
            bool nonDefaultCameraAssigned = HasNonDefaultCameraDetailsAssigned(ipCameraCaptureSettings);
            bool nonDefaultResolutionAssigned = HasNonDefaultResolutionDetailsAssigned(ipCameraCaptureSettings);

            // When both a camera number and a resolution are set, only the combined reader is
            // consulted; the two single-purpose readers are skipped. For example, camera "2" (if
            // not default) with 640x480 gives the combined reader's URLs, then the default ones.
            // With an empty camera number and no resolution, only the default URLs are returned.
            if (nonDefaultCameraAssigned && nonDefaultResolutionAssigned)
            {
                AddGetUrlsFromNonDefaultCameraNumberAndResolutionReader(returnMjpegVideoUrls, ipCameraCaptureSettings);
            }
            else
            {
                if (nonDefaultCameraAssigned)
                {
                    AddGetUrlsFromNonDefaultCameraNumberReader(returnMjpegVideoUrls, ipCameraCaptureSettings);
                }
                if (nonDefaultResolutionAssigned)
                {
                    AddGetUrlsFromNonDefaultResolutionReader(returnMjpegVideoUrls, ipCameraCaptureSettings);
                }
            }
            AddGetUrlsFromDefaultReader(returnMjpegVideoUrls, ipCameraCaptureSettings);

            return returnMjpegVideoUrls;
        }

        private void AddGetUrlsFromNonDefaultCameraNumberAndResolutionReader(List<ImageCommand> imageCommands, IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            // The camera number has already passed the empty and default checks, but
            // Convert.ToInt32 still throws FormatException if the text is not numeric.
            IEnumerable<ImageCommand> readImageUrls = _customCameraNumberAndResolutionImageUrlReader.ReadImageUrls(ipCameraCaptureSettings.Model, Convert.ToInt32(ipCameraCaptureSettings.CameraNumber), GetVideoResolutionString(ipCameraCaptureSettings.VideoResolution));
            // A null result from a custom reader is treated as "no URLs" and skipped.
            if (readImageUrls != null)
            {
                imageCommands.AddRange(readImageUrls);
            }
        }

        private void AddGetUrlsFromNonDefaultCameraNumberReader(List<ImageCommand> imageCommands, IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            IEnumerable<ImageCommand> readImageUrls = _customCameraNumberImageUrlReader.ReadImageUrls(ipCameraCaptureSettings.Model, Convert.ToInt32(ipCameraCaptureSettings.CameraNumber));
            if (readImageUrls != null)
            {
                imageCommands.AddRange(readImageUrls);
            }
        }

        private void AddGetUrlsFromNonDefaultResolutionReader(List<ImageCommand> imageCommands, IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            IEnumerable<ImageCommand> readImageUrls = _customResolutionImageUrlReader.ReadImageUrls(ipCameraCaptureSettings.Model, GetVideoResolutionString(ipCameraCaptureSettings.VideoResolution));
            if (readImageUrls != null)
            {
                imageCommands.AddRange(readImageUrls);
            }
        }

        private void AddGetUrlsFromDefaultReader(List<ImageCommand> imageCommands, IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            IEnumerable<ImageCommand> readImageUrls = _defaultImageUrlReader.ReadImageUrls(ipCameraCaptureSettings.Model);
            // There is no null check here, so the default reader must return a non-null sequence;
            // List.AddRange throws ArgumentNullException on null.
            imageCommands.AddRange(readImageUrls);
        }

        private static bool HasNonDefaultCameraDetailsAssigned(IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            // A null or empty camera number counts as default, so the custom camera readers are
            // not used.
            if (string.IsNullOrEmpty(ipCameraCaptureSettings.CameraNumber))
            {
                return false;
            }
            return !ReaderHelper.IsDefaultCamera(ipCameraCaptureSettings.CameraNumber);
        }

        private static string GetVideoResolutionString(Size? videoResolution)
        {
            if (!videoResolution.HasValue)
            {
                return null;
            }
            // Produces width and height joined by "x", for example Width 640 and Height 480 give
            // "640x480". The null branch is not reached from GetImageUrls, which calls this only
            // when a resolution is present.
            return string.Format("{0}x{1}", videoResolution.Value.Width, videoResolution.Value.Height);
        }

        /// <summary>
        /// Returns a value indicating whether the video resolution was assigned non-default values.
        /// </summary>
        /// <param name="ipCameraCaptureSettings">The capture settings</param>
        /// <returns>A boolean indicating whether custom video resolution has been set</returns>
        private static bool HasNonDefaultResolutionDetailsAssigned(IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            // Any assigned resolution counts as non-default; no particular size is compared
            // against.
            return ipCameraCaptureSettings.VideoResolution.HasValue;
        }

        #endregion

        #region IImageUrlSource Members

        /// <summary>
        /// Has no body: the reading happens synchronously inside GetImageUrls, and no background
        /// work is started by this class.
        /// </summary>
        public void StopImageRetrieval()
        {
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Holds no resources of its own to release; the injected readers are not disposed here.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
