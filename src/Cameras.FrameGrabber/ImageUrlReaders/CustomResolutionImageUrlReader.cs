namespace Cameras.FrameGrabber.ImageUrlReaders
{
	using System.Collections.Generic;
	using Cameras.Settings;
	using Cameras.Settings.IPCameraModels;

	/// <summary>
	/// Generates image urls that apply to all cameras of the model.
	/// </summary>
	public class CustomResolutionImageUrlReader : ICustomResolutionImageUrlReader
	{
		#region Private Fields

		private List<ImageCommand> m_FoundUrls;
		private IIPCameraModel m_IPCameraModel;
		private string m_Resolution;

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads the image urls that sets the camera resolution.
        /// </summary>
        public IEnumerable<ImageCommand> ReadImageUrls(IIPCameraModel ipCameraModel, string resolution)
		{
			// The fields are reset before the early return below, so even a null result clears the
			// previous call's list.
			m_FoundUrls = new List<ImageCommand>();
			m_Resolution = resolution;
			m_IPCameraModel = ipCameraModel;

			// These cameras already have a built-in way to set resolutions
			// so there is no need to use this urls format.
			if (ipCameraModel.HasSetResolutionUrl)
			{
				// Returns null rather than an empty list, so callers must tell "not applicable"
				// apart from "no commands".
				return null;
			}

			// The result follows this call order. Formats with no command are skipped.
			ExtractMedia(VideoFormats.Mpeg4);
			ExtractMedia(VideoFormats.H264);
			ExtractMedia(VideoFormats.FixedImage);
			ExtractMedia(VideoFormats.MJpeg);

			return m_FoundUrls;
		}

		#endregion

		#region Private Methods

		private void ExtractMedia(VideoFormats videoFormat)
		{
			var urlCommand = m_IPCameraModel.GetCustomResolutionImageCommand(videoFormat, m_Resolution);

			if(urlCommand != null)
			{
				m_FoundUrls.Add(CreateImageCommand(videoFormat, urlCommand));
			}
		}

		private ImageCommand CreateImageCommand(VideoFormats videoFormats, string url)
		{
			return new ImageCommand(url, videoFormats)
			{
				SupportingModels = { m_IPCameraModel.ModelName }
			};
		}

		#endregion
	}
}
