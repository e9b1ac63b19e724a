/*
 * Builds the image commands for a camera. It combines URLs taken from the camera's CGI parameters
 * with default URLs looked up by camera model, and passes the combined sequence to a prioritizer
 * for ordering. If the parameter reader returns null, the model defaults are returned directly,
 * and the prioritizer is not used.
 */
using System.Collections.Generic;
using System.Linq;
using Cameras.FrameGrabber.ImageUrlReaders;
using Cameras.Settings;

namespace Cameras.FrameGrabber
{
    #region Using Directives

    using System;
    #endregion Using Directives
    public class CgiImageUrlSource : IImageUrlSource, IDisposable
    {

        private readonly ICgiParamsReader cgiParamsReader;

        private readonly ICgiImageUrlExtractor cgiImageUrlExtractor;

        private readonly IDefaultImageUrlReader defaultImageUrlReader;

        private readonly IImageUrlPrioritizer imageUrlPrioritizer;

        public CgiImageUrlSource(ICgiParamsReader cgiParamsReader, ICgiImageUrlExtractor cgiImageUrlExtractor, IDefaultImageUrlReader defaultImageUrlReader, IImageUrlPrioritizer imageUrlPrioritizer)
        {
            this.cgiParamsReader = cgiParamsReader;
            this.cgiImageUrlExtractor = cgiImageUrlExtractor;
            this.defaultImageUrlReader = defaultImageUrlReader;
            this.imageUrlPrioritizer = imageUrlPrioritizer;
        }

        public IEnumerable<IImageCommand> GetImageUrls(IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            var cameraInfo = cgiParamsReader.GetParams(ipCameraCaptureSettings);

            // A null parameter block skips both extraction and prioritization, so the defaults
            // come back in the reader's own order.
            if (cameraInfo == null)
            {
                return GetImageUrlsFromDefaultSource(ipCameraCaptureSettings);
            }

            var imageUrlsFromCgi = cgiImageUrlExtractor.GetImageUrls(cameraInfo);

            // When the extractor returns any non-null sequence, even an empty one, the CGI URLs
            // come first and the defaults are appended after them. Only a null sequence falls back
            // to the defaults alone.
            var imageCommands = IsImageUrlsAvailable(imageUrlsFromCgi)
                ? imageUrlsFromCgi.Concat(GetImageUrlsFromDefaultSource(ipCameraCaptureSettings))
                : GetImageUrlsFromDefaultSource(ipCameraCaptureSettings);

            return imageUrlPrioritizer.Prioritize(imageCommands);
        }

        private static bool IsImageUrlsAvailable(IEnumerable<ImageCommand> imageUrls)
        {
            return imageUrls != null;
        }

        private IEnumerable<ImageCommand> GetImageUrlsFromDefaultSource(IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            // The defaults depend only on the camera model in the settings.
            return defaultImageUrlReader.ReadImageUrls(ipCameraCaptureSettings.Model);
        }

        public void Dispose()
        {
        }

        public void StopImageRetrieval()
        { 
        }
    }
}
