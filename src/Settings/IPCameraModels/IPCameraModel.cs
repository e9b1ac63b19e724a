using System.Collections.Generic;
using System.Linq;

namespace Cameras.Settings.IPCameraModels
{
	/// <summary>
	/// An IP camera model as the camera model file describes it. Filled by <see cref="CameraModelReaderUsingXml"/>.
	/// </summary>
	internal sealed class IPCameraModel : IIPCameraModel
	{
		/// <summary>
		/// The tag a command holds where the camera number goes.
		/// </summary>
		private const string CameraTag = "{CAMERA}";

		/// <summary>
		/// The tag a command holds where the resolution ("WIDTHxHEIGHT") goes.
		/// </summary>
		private const string ResolutionTag = "{RESOLUTION}";

		/// <summary>
		/// The default URLs, with their formats.
		/// </summary>
		private readonly List<KeyValuePair<VideoFormats, string>> defaultUrls = new List<KeyValuePair<VideoFormats, string>>();

		/// <summary>
		/// The URLs holding {CAMERA}, with their formats.
		/// </summary>
		private readonly List<KeyValuePair<VideoFormats, string>> cameraNumberUrls = new List<KeyValuePair<VideoFormats, string>>();

		/// <summary>
		/// The URLs holding {RESOLUTION}, with their formats.
		/// </summary>
		private readonly List<KeyValuePair<VideoFormats, string>> resolutionUrls = new List<KeyValuePair<VideoFormats, string>>();

		/// <summary>
		/// The URLs holding {CAMERA} and {RESOLUTION}, with their formats.
		/// </summary>
		private readonly List<KeyValuePair<VideoFormats, string>> cameraNumberAndResolutionUrls = new List<KeyValuePair<VideoFormats, string>>();

		/// <summary>
		/// Initializes a new instance of the <see cref="IPCameraModel"/> class, with no commands yet.
		/// </summary>
		/// <param name="brandName">The brand of the model.</param>
		/// <param name="modelName">The name of the model.</param>
		/// <param name="isVideoServer">Whether the model is a video server.</param>
		/// <param name="preventCaching">Whether snapshot requests are made unique.</param>
		public IPCameraModel(string brandName, string modelName, bool isVideoServer, bool preventCaching)
		{
			this.BrandName = brandName;
			this.ModelName = modelName;
			this.IsVideoServer = isVideoServer;
			this.PreventCaching = preventCaching;
		}

		/// <inheritdoc />
		public string BrandName { get; private set; }

		/// <inheritdoc />
		public string ModelName { get; private set; }

		/// <inheritdoc />
		public bool IsVideoServer { get; private set; }

		/// <inheritdoc />
		public bool PreventCaching { get; private set; }

		/// <inheritdoc />
		public string StreamInfoRetrievalCmd { get; internal set; }

		/// <summary>
		/// Gets or sets the command, holding {CAMERA}, that selects a camera of a video server; null when there is none.
		/// </summary>
		internal string ChannelCommand { get; set; }

		/// <summary>
		/// Gets or sets the command, holding {RESOLUTION}, that sets the resolution; null when there is none.
		/// </summary>
		internal string SetResolutionCommand { get; set; }

		/// <inheritdoc />
		public bool HasChannelCmd
		{
			get
			{
				return null != this.ChannelCommand;
			}
		}

		/// <inheritdoc />
		public bool HasSetResolutionUrl
		{
			get
			{
				return null != this.SetResolutionCommand;
			}
		}

		/// <inheritdoc />
		public VideoFormats SupportedVideoFormats
		{
			get
			{
				var formats = VideoFormats.None;
				foreach (var url in this.defaultUrls.Concat(this.cameraNumberUrls).Concat(this.resolutionUrls).Concat(this.cameraNumberAndResolutionUrls))
				{
					formats |= url.Key;
				}
				return formats;
			}
		}

		/// <inheritdoc />
		public string GetChannelCmd(string cameraNumber)
		{
			return null == this.ChannelCommand ? null : this.ChannelCommand.Replace(CameraTag, cameraNumber);
		}

		/// <inheritdoc />
		public string GetCustomDimensionCmd(string dimension)
		{
			return null == this.SetResolutionCommand ? null : this.SetResolutionCommand.Replace(ResolutionTag, dimension);
		}

		/// <inheritdoc />
		public bool HasCustomCmd(VideoFormats format)
		{
			return null != FindUrl(this.cameraNumberUrls, format)
				|| null != FindUrl(this.resolutionUrls, format)
				|| null != FindUrl(this.cameraNumberAndResolutionUrls, format);
		}

		/// <inheritdoc />
		public bool HasCustomDimensionCmd(VideoFormats format)
		{
			return null != FindUrl(this.resolutionUrls, format);
		}

		/// <inheritdoc />
		public IEnumerable<string> GetDefaultImageCommands(VideoFormats format)
		{
			return this.defaultUrls.Where(url => url.Key == format).Select(url => url.Value).ToList();
		}

		/// <inheritdoc />
		public string GetCustomCameraNumberImageCommand(VideoFormats format, string cameraNumber)
		{
			var url = FindUrl(this.cameraNumberUrls, format);
			return null == url ? null : url.Replace(CameraTag, cameraNumber);
		}

		/// <inheritdoc />
		public string GetCustomResolutionImageCommand(VideoFormats format, string resolution)
		{
			var url = FindUrl(this.resolutionUrls, format);
			return null == url ? null : url.Replace(ResolutionTag, resolution);
		}

		/// <inheritdoc />
		public string GetCustomCameraNumberAndResolutionImageUrl(VideoFormats format, string cameraNumber, string resolution)
		{
			var url = FindUrl(this.cameraNumberAndResolutionUrls, format);
			return null == url ? null : url.Replace(CameraTag, cameraNumber).Replace(ResolutionTag, resolution);
		}

		/// <summary>
		/// Adds a URL of the model.
		/// </summary>
		/// <param name="kind">The element of the model file holding it: Url, CameraNumberUrl, ResolutionUrl or CameraNumberAndResolutionUrl.</param>
		/// <param name="format">The video format of the URL.</param>
		/// <param name="url">The URL.</param>
		internal void AddUrl(string kind, VideoFormats format, string url)
		{
			var urls = kind == "CameraNumberUrl" ? this.cameraNumberUrls
				: kind == "ResolutionUrl" ? this.resolutionUrls
				: kind == "CameraNumberAndResolutionUrl" ? this.cameraNumberAndResolutionUrls
				: this.defaultUrls;
			urls.Add(new KeyValuePair<VideoFormats, string>(format, url));
		}

		/// <summary>
		/// Finds the first URL of a format.
		/// </summary>
		/// <param name="urls">The URLs with their formats.</param>
		/// <param name="format">The format.</param>
		/// <returns>The URL; null when there is none of that format.</returns>
		private static string FindUrl(IEnumerable<KeyValuePair<VideoFormats, string>> urls, VideoFormats format)
		{
			return urls.Where(url => url.Key == format).Select(url => url.Value).FirstOrDefault();
		}
	}
}
