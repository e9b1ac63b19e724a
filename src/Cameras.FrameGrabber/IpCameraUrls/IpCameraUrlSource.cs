namespace IpCameraUrls
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Text;
	using Cameras.FrameGrabber;
	using Cameras.Settings;

	/// <summary>
	/// A concrete source that generates image URLs depending on the type of camera.
	/// In this case it returns URLs for fixed position cameras.
	/// </summary>
	internal sealed class IpCameraUrlSource : IImageUrlSource, IDisposable
	{
		/// <summary>
		/// List of image URLs
		/// </summary>
		private readonly List<ImageCommand> imageCommands;

		/// <summary>
		/// Http web request.
		/// </summary>
		private HttpWebRequest httpWebRequest;

		/// <summary>
		/// Web response.
		/// </summary>
		private WebResponse webResponse;

		/// <summary>
		/// Response reader.
		/// </summary>
		private ResponseReader responseReader;

		/// <summary>
		/// Holds response data.
		/// </summary>
		private string response;

		/// <summary>
		/// Camera configuration.
		/// </summary>
		private IIPCameraCaptureSettings ipCameraSettings;

		/// <summary>
		/// Stop the worker thread.
		/// </summary>
		private bool stopThreadSignal;

		/// <summary>
		/// Stream infos.
		/// </summary>
		private IEnumerable<StreamInfo> streamInfos;

		/// <summary>
		/// Tracks whether dispose has been called.
		/// </summary>
		private bool alreadyDisposed;

		/// <summary>
		/// Initializes a new instance of the <see cref="IpCameraUrlSource"/> class.
		/// </summary>
		public IpCameraUrlSource()
		{
			this.imageCommands = new List<ImageCommand>();
		}

		/// <summary>
		/// Gets a value indicating whether MPEG4 video format is supported.
		/// </summary>
		private bool Mpeg4IsSupported
		{
			get
			{
				// A format counts as supported only when all of its bits are set in the model's
				// flags.
				return (this.ipCameraSettings.Model.SupportedVideoFormats & VideoFormats.Mpeg4) == VideoFormats.Mpeg4;
			}
		}

		/// <summary>
		/// Gets a value indicating whether MJPEG video format is supported.
		/// </summary>
		private bool MjpegIsSupported
		{
			get
			{
				return (this.ipCameraSettings.Model.SupportedVideoFormats & VideoFormats.Mjpeg) == VideoFormats.Mjpeg;
			}
		}

		/// <summary>
		/// Gets a value indicating whether H264 video format is supported.
		/// </summary>
		private bool H264IsSupported
		{
			get
			{
				return (this.ipCameraSettings.Model.SupportedVideoFormats & VideoFormats.H264) == VideoFormats.H264;
			}
		}

		/// <summary>
		/// Gets a value indicating whether H265 video format is supported.
		/// </summary>
		private bool H265IsSupported
		{
			get
			{
				return (this.ipCameraSettings.Model.SupportedVideoFormats & VideoFormats.H265) == VideoFormats.H265;
			}
		}

		/// <summary>
		/// This method returns a list of formats and calls.
		/// </summary>
		/// <returns>
		/// A list of formats and calls.
		/// </returns>
		public IEnumerable<IImageCommand> GetImageUrls(IIPCameraCaptureSettings ipCameraSettings)
		{
			if (ipCameraSettings == null)
			{
				throw new ArgumentNullException("ipCameraSettings");
			}

			// Reset the stop flag so an earlier StopImageRetrieval does not cancel this retrieval.
			// The same list instance is cleared and returned on every call, so earlier results
			// change under the caller.
			this.stopThreadSignal = false;
			this.ipCameraSettings = ipCameraSettings;
			this.imageCommands.Clear();

			this.GenerateImageUrls();
			return this.imageCommands;
		}

		/// <summary>
		/// This method decides the thread to stop
		/// </summary>
		public void StopImageRetrieval()
		{
			// May be called while GenerateImageUrls is blocked in GetResponse. Aborting the
			// request makes that call throw. The stop flag is set first so the catch adds no
			// default commands.
			this.stopThreadSignal = true;
			this.AbortHttpWebRequest();
			this.CloseWebResponse();
			this.DisposeResponseReader();
		}

		/// <summary>
		/// Disposes the class.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="IpCameraUrlSource" /> class.
		/// </summary>
		~IpCameraUrlSource()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Disposes the object resources.
		/// </summary>
		/// <param name="disposing">If true the method has been called directly
		/// or indirectly by a user's code. Managed and unmanaged resources
		/// can be disposed.</param>
		private void Dispose(bool disposing)
		{
			if (this.alreadyDisposed)
			{
				return;
			}

			// When called from the finalizer, nothing is released and alreadyDisposed stays false.
			// Cleanup happens only on an explicit Dispose.
			if (!disposing)
			{
				return;
			}

			this.alreadyDisposed = true;
			this.stopThreadSignal = true;
			this.AbortHttpWebRequest();
			this.CloseWebResponse();
			this.DisposeResponseReader();
		}

		/// <summary>
		/// This method is responsible to generate images URL's
		/// </summary>
		private void GenerateImageUrls()
		{
			this.CreateHttpWebRequest();
			if (this.stopThreadSignal)
			{
				return;
			}

			// true means the request is finished: either defaults were added or retrieval was
			// stopped.
			if (this.CreateResponse())
			{
				return;
			}

			if (this.stopThreadSignal)
			{
				return;
			}

			try
			{
				if (!this.ReceiveResponse(this.webResponse))
				{
					return;
				}
			}
			finally
			{
				// Closes the response whether reading succeeds, returns false or throws.
				this.CloseWebResponse();
			}
		}

		/// <summary>
		/// This method tries to create respons
		/// </summary>
		/// <returns>
		/// A flag indicating whether the default values have been used or retrieval was stopped
		/// </returns>
		private bool CreateResponse()
		{
			try
			{
				if (this.stopThreadSignal)
				{
					return true;
				}

				// Any exception, including a timeout or rejected credentials, falls back to the
				// model's default commands unless retrieval was stopped.
				this.webResponse = this.httpWebRequest.GetResponse();
			}
			catch (Exception)
			{
				if (!this.stopThreadSignal)
				{
					this.PopulateWithDefaultValues();
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// This method sets up http request
		/// </summary>
		private void CreateHttpWebRequest()
		{
			this.httpWebRequest = (HttpWebRequest)WebRequest.Create(
				new Uri(
					string.Format(
					CultureInfo.InvariantCulture,
					"http://{0}:{1}{2}",
					this.ipCameraSettings.IPAddress,
					this.ipCameraSettings.HttpPort,
					this.ipCameraSettings.Model.StreamInfoRetrievalCmd)));

			// The timeout is 30000 ms, or 30 s, for GetResponse.
			this.httpWebRequest.Timeout = 30000;

			// provide authentication information
			if (this.ipCameraSettings.IsAuthenticationRequired)
			{
				this.httpWebRequest.Credentials = new NetworkCredential(this.ipCameraSettings.UserName, this.ipCameraSettings.Password);
			}
		}

		/// <summary>
		/// This method tries to receive respons
		/// </summary>
		/// <param name="webResponse">
		/// The webResponse.
		/// </param>
		/// <returns>
		/// A flag indicating whether response has been successfully received
		/// </returns>
		private bool ReceiveResponse(WebResponse webResponse)
		{
			try
			{
				// true enables byte order mark detection, so a BOM in the reply overrides UTF-8.
				using (StreamReader httpResponseStreamReader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8, true))
				{
					this.response = httpResponseStreamReader.ReadToEnd();
				}
			}
			catch (WebException ex)
			{
				// These statuses end retrieval with no commands added, leaving the list empty. Any
				// other WebException propagates out of GetImageUrls.
				if (ex.Status == WebExceptionStatus.ConnectionClosed || ex.Status == WebExceptionStatus.RequestCanceled || ex.Status == WebExceptionStatus.Timeout)
				{
					return false;
				}

				throw;
			}

			ResponseReader reader = this.CreateResponseReader();

			this.streamInfos = reader.ReadResponse(this.ipCameraSettings.BrandName, this.ipCameraSettings.ModelName, this.response);

			// A null result means the reply was not understood, so defaults are used. A non-null
			// empty result adds no commands at all.
			if (this.streamInfos == null)
			{
				this.PopulateWithDefaultValues();
				return true;
			}

			this.PopulateWithIncomingValues();
			return true;
		}

		/// <summary>
		/// Iterates through the image command generation routines of all the supported 
		/// video formats and adds each generated <see cref="ImageCommand"/> to the 
		/// collection of image requests.
		/// </summary>
		private void PopulateWithIncomingValues()
		{
			// This order, H265, H264, Mjpeg, Mpeg4, sets the order of the returned list, matching
			// the defaults. Unlike the defaults, received streams are not filtered by the model's
			// supported formats.
			this.GenerateImageUrlsByVideoFormat(VideoFormats.H265);
			this.GenerateImageUrlsByVideoFormat(VideoFormats.H264);
			this.GenerateImageUrlsByVideoFormat(VideoFormats.Mjpeg);
			this.GenerateImageUrlsByVideoFormat(VideoFormats.Mpeg4);
		}

		/// <summary>
		/// Falls back to the default image commands of all the supported video 
		/// formats and adds each generated <see cref="ImageCommand"/> to the 
		/// collection of image requests.
		/// </summary>
		private void PopulateWithDefaultValues()
		{
			if (this.H265IsSupported)
			{
				foreach (var command in this.ipCameraSettings.Model.GetDefaultImageCommands(VideoFormats.H265))
				{
					this.imageCommands.Add(new ImageCommand(command, VideoFormats.H265));
				}
			}

			if (this.H264IsSupported)
			{
				foreach (var command in this.ipCameraSettings.Model.GetDefaultImageCommands(VideoFormats.H264))
				{
					this.imageCommands.Add(new ImageCommand(command, VideoFormats.H264));
				}
			}

			if (this.MjpegIsSupported)
			{
				foreach (var command in this.ipCameraSettings.Model.GetDefaultImageCommands(VideoFormats.Mjpeg))
				{
					this.imageCommands.Add(new ImageCommand(command, VideoFormats.Mjpeg));
				}
			}

			if (this.Mpeg4IsSupported)
			{
				foreach (var command in this.ipCameraSettings.Model.GetDefaultImageCommands(VideoFormats.Mpeg4))
				{
					this.imageCommands.Add(new ImageCommand(command, VideoFormats.Mpeg4));
				}
			}
		}

		/// <summary>
		/// Adds an image command for every received stream of the given video format.
		/// </summary>
		/// <param name="formats">
		/// The video format.
		/// </param>
		private void GenerateImageUrlsByVideoFormat(VideoFormats formats)
		{
			// Exact equality is used, so a stream whose format combines several flags matches none
			// of these calls.
			foreach (var stream in this.streamInfos.Where(t => t.VideoFormats == formats))
			{
				this.imageCommands.Add(new ImageCommand(stream.ImageUrl, stream.VideoFormats));
			}
		}

		/// <summary>
		/// This method decides the type of response reader
		/// </summary>
		/// <returns>The new response reader</returns>
		private ResponseReader CreateResponseReader()
		{
			this.DisposeResponseReader();
			// A chain of a single reader with no successor; the previous reader is disposed first.
			ResponseReader reader = new Vivotek100Series();
			reader.SetSuccessor(null);
			this.responseReader = reader;
			return reader;
		}

		/// <summary>
		/// This method closes web response
		/// </summary>
		private void CloseWebResponse()
		{
			if (this.webResponse == null)
			{
				return;
			}

			this.webResponse.Close();
			this.webResponse = null;
		}

		/// <summary>
		/// This method aborts http web request
		/// </summary>
		private void AbortHttpWebRequest()
		{
			if (this.httpWebRequest == null)
			{
				return;
			}

			this.httpWebRequest.Abort();
			this.httpWebRequest = null;
		}

		/// <summary>
		/// This method disposes the response reader
		/// </summary>
		private void DisposeResponseReader()
		{
			if (this.responseReader == null)
			{
				return;
			}

			this.responseReader.Dispose();
			this.responseReader = null;
		}
	}
}
