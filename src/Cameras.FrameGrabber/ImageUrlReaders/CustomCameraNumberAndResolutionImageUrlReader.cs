/*
 * Builds ImageCommand entries from one camera model's custom URLs for a given camera number and
 * resolution. ReadImageUrls stores the model, number and resolution in fields, starts a new list,
 * and then asks ExtractMedia for Mpeg4, H264, FixedImage and MJpeg in that order, so results keep
 * that format order. Each call overwrites the fields, so an instance handles one call at a time.
 */
namespace Cameras.FrameGrabber.ImageUrlReaders
{
	using System.Collections.Generic;
	using System.Globalization;
	using Cameras.Settings;
	using Cameras.Settings.IPCameraModels;

	/// <summary>
	/// Generates image urls that apply to all cameras of the model.
	/// </summary>
	public class CustomCameraNumberAndResolutionImageUrlReader : ICustomCameraNumberAndResolutionImageUrlReader
	{
		#region Private Fields

		private List<ImageCommand> m_FoundUrls;
		private IIPCameraModel m_IPCameraModel;
		private string m_CameraNumber;
		private string m_Resolution;
        #endregion

        #region Public Methods

        public IEnumerable<ImageCommand> ReadImageUrls(IIPCameraModel ipCameraModel, int cameraNumber, string resolution)
		{
			m_Resolution = resolution;
			m_IPCameraModel = ipCameraModel;
			// With the invariant culture, the number has no locale-specific formatting, so 12
			// becomes "12".
			m_CameraNumber = cameraNumber.ToString(CultureInfo.InvariantCulture);
			m_FoundUrls = new List<ImageCommand>();

			ExtractMedia(VideoFormats.Mpeg4);
			ExtractMedia(VideoFormats.H264);
			ExtractMedia(VideoFormats.FixedImage);
			ExtractMedia(VideoFormats.MJpeg);

			// The list is never null; it is empty when the model gives no URL for any format.
			return m_FoundUrls;
		}

		#endregion

		#region Private Methods

		private void ExtractMedia(VideoFormats videoFormat)
		{
			var urlCommand = m_IPCameraModel.GetCustomCameraNumberAndResolutionImageUrl(videoFormat, m_CameraNumber, m_Resolution);

			// Null means the model has no URL for this format, so that format is skipped.
			if(urlCommand != null)
			{
				m_FoundUrls.Add(CreateImageUrl(videoFormat, urlCommand));
			}
		}

		private ImageCommand CreateImageUrl(VideoFormats videoFormats, string url)
		{
			// The initializer adds the model name to the list the constructor created.
			return new ImageCommand(url, videoFormats)
			{
				SupportingModels = { m_IPCameraModel.ModelName }
			};
		}

		#endregion
	}
}
