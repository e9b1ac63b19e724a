/*
 * Wraps a camera model's default image commands, unchanged, in ImageCommand objects tagged with
 * the model name. ReadImageUrls resets the list and model fields, then ExtractMedia queries Mpeg4,
 * H264, FixedImage and MJpeg in turn. The result is grouped in that format order, and one format
 * can add several commands.
 */
namespace Cameras.FrameGrabber.ImageUrlReaders
{
    using System.Collections.Generic;
    using System.Linq;
    using Cameras.FrameGrabber;
    using Cameras.Settings;
    using Cameras.Settings.IPCameraModels;

    /// <summary>
    /// Generates unmodified image urls
    /// </summary>
    public class DefaultImageUrlReader : IDefaultImageUrlReader
    {
        private List<ImageCommand> m_FoundUrls;
        private IIPCameraModel m_IPCameraModel;

        /// <summary>
        /// Reads the default image urls
        /// </summary>
        public IEnumerable<ImageCommand> ReadImageUrls(IIPCameraModel ipCameraModel)
        {
            m_IPCameraModel = ipCameraModel;
            m_FoundUrls = new List<ImageCommand>();

            ExtractMedia(VideoFormats.Mpeg4);
            ExtractMedia(VideoFormats.H264);
            ExtractMedia(VideoFormats.FixedImage);
            ExtractMedia(VideoFormats.MJpeg);

            return m_FoundUrls;
        }

        private void ExtractMedia(VideoFormats videoFormat)
        {
            var imageCommands = m_IPCameraModel.GetDefaultImageCommands(videoFormat);

            // Null means no default commands for this format; an empty collection simply adds
            // nothing.
            if (imageCommands != null)
            {
                // AddRange enumerates the Select at once, so each command takes this call's
                // videoFormat.
                m_FoundUrls.AddRange(imageCommands.Select((imageCommand) => CreateImageCommand(videoFormat, imageCommand)));
            }
        }

        private ImageCommand CreateImageCommand(VideoFormats videoFormats, string imageCommand)
        {
            return new ImageCommand(imageCommand, videoFormats)
            {
                SupportingModels = { m_IPCameraModel.ModelName }
            };
        }
    }
}
