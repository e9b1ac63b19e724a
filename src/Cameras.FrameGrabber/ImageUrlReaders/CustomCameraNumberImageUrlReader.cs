namespace Cameras.FrameGrabber.ImageUrlReaders
{
	using System.Collections.Generic;
	using System.Globalization;
	using Cameras.Settings;
	using Cameras.Settings.IPCameraModels;

	/// <summary>
	/// Generates image urls that apply to all cameras of the model.
	/// </summary>
	public class CustomCameraNumberImageUrlReader : ICustomCameraNumberImageUrlReader
	{
		#region Private Fields

		private List<ImageCommand> m_FoundUrls;
		private int m_CameraNumber;
		private IIPCameraModel m_IPCameraModel;

		#endregion

		#region Public Methods

		/// <summary>
		/// Reads the image urls belonging to the camera numbers for the specified IP camera.
		/// </summary>
		/// <param name="ipCameraModel"></param>
		/// <param name="cameraNumber">The number representing the camera. Such as 0,1,2,3, 102,103,104.</param>
		/// <returns>The urls specific to the camera numbers.</returns>
		public IEnumerable<ImageCommand> ReadImageUrls(IIPCameraModel ipCameraModel, int cameraNumber)
		{
			// Do nothing if the camera has a channel command.
			if(ipCameraModel.HasChannelCmd)
			{
				// Returns null rather than an empty list, so callers must check for null.
				return null;
			}
			
			// The fields are assigned only after the channel check, so an early return leaves the
			// previous call's state untouched.
			m_IPCameraModel = ipCameraModel;
			m_CameraNumber = cameraNumber;
			m_FoundUrls = new List<ImageCommand>();

			// The result follows this call order. Formats without a command are skipped, so the
			// list may be empty but is never null.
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
			// Invariant culture keeps the number as plain digits, e.g. 3 becomes "3".
			var urlCommand = m_IPCameraModel.GetCustomCameraNumberImageCommand(videoFormat, m_CameraNumber.ToString(CultureInfo.InvariantCulture));

			if (urlCommand != null)
			{
				m_FoundUrls.Add(CreateImageUrl(videoFormat, urlCommand));
			}
		}

		private ImageCommand CreateImageUrl(VideoFormats videoFormats, string url)
		{
			return new ImageCommand(url, videoFormats)
			{
				SupportingModels = { m_IPCameraModel.ModelName }
			};
		}

		#endregion
	}
}
