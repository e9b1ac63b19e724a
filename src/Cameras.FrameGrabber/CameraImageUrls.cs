using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using Cameras.FrameGrabber;
using Cameras.Settings;
using DSErrorReporter;

#pragma warning disable 1591
// ReSharper disable once CheckNamespace
namespace Cameras.FrameGrabber
{
	/// <summary>
	/// This class describes a streaming url that matches a resolution, required by another class
	/// </summary>
	public struct StreamInfo
	{
		public VideoFormats VideoFormats { get; set; }

		public string ImageUrl { get; set; }

		/// <summary>
		/// Chaining to this() zeroes the struct first, so the auto-properties can be assigned in
		/// the constructor.
		/// </summary>
		internal StreamInfo(VideoFormats videoFormats, string imageUrl) : this()
		{
			this.VideoFormats = videoFormats;
			this.ImageUrl = imageUrl;
		}

		public override string ToString()
		{
			// Invariant culture keeps the text the same on every machine.
			return string.Format(CultureInfo.InvariantCulture, "{0}, {1}", this.VideoFormats, this.ImageUrl);
		}

		public override bool Equals(object obj)
		{
			// Null, or any other type, including another boxed struct, is never equal.
			if (null == obj || this.GetType() != obj.GetType())
			{
				return false;
			}
			var streamInfo = (StreamInfo)obj;
			// The static string.Equals is ordinal and case-sensitive, and treats two null urls as
			// equal.
			return this.VideoFormats.Equals(streamInfo.VideoFormats) && string.Equals(this.ImageUrl, streamInfo.ImageUrl);
		}

		public static bool operator ==(StreamInfo leftObj, StreamInfo rightObj)
		{
			// Both values are boxed and compared through the Equals override; since a struct is
			// never null, the type check always runs.
			return object.Equals(leftObj, rightObj);
		}

		public static bool operator !=(StreamInfo leftObj, StreamInfo rightObj)
		{
			return !(leftObj == rightObj);
		}

		public override int GetHashCode()
		{
			// Equal values give equal sums, matching Equals; a null url adds 0, so the hash is
			// then just the format's hash.
			return this.VideoFormats.GetHashCode() + (null == this.ImageUrl ? 0 : this.ImageUrl.GetHashCode());
		}
	}
}

namespace CameraImageUrls
{
	/// <summary>
	/// This class is responsible for extracting the image urls based on the settings
	/// </summary>
	internal sealed class CameraImageUrlBuilder : IImageUrlSource, IDisposable
	{
		/// <summary>
		/// The one list built here is reused on every call and handed straight to callers, so a
		/// sequence returned by GetImageUrls is cleared and refilled by the next call and emptied
		/// by Dispose.
		/// </summary>
		public CameraImageUrlBuilder()
		{
			this.imageCommands = new List<ImageCommand>();
		}

		#region Get Image URL

		/// <summary>
		/// Uses the ip camera source settings to extract the possible urls
		/// </summary>
		/// <param name="ipCameraCaptureSettings">Input ip camera source data</param>
		/// <returns>
		/// The image paths for the camera in source data, categorized by video format
		/// </returns>
		public IEnumerable<IImageCommand> GetImageUrls(IIPCameraCaptureSettings ipCameraCaptureSettings)
		{
			if (null == ipCameraCaptureSettings)
			{
				throw new ArgumentNullException("ipCameraCaptureSettings");
			}
			// Reset so a stop from an earlier run does not block this one. The flag is only read
			// at the start of each step, so StopImageRetrieval never interrupts a loop or a
			// channel request already in progress.
			this.stopRequested = false;

			// setup the source settings variable
			this.settings = ipCameraCaptureSettings;

			// clear the previous container
			this.imageCommands.Clear();

			// extract image urls, based on the settings
			this.AddImageUrls();

			// return the container
			return this.imageCommands;
		}

		public void StopImageRetrieval()
		{
			this.stopRequested = true;
		}

		/// <summary>
		/// Add camera urls, based on extracted settings, to the container
		/// </summary>
		private void AddImageUrls()
		{
			if (this.stopRequested)
			{
				return;
			}
			// first the urls built from the settings, then the default urls
			this.AddCustomImageUrls();
			// Defaults are appended after the custom commands, so custom ones come first; no
			// duplicates are removed, so a format whose custom lookup fell back to its defaults
			// lists them twice.
			this.AddDefaultImageUrls();
		}

		/// <summary>
		/// Add the default urls of every supported format
		/// </summary>
		private void AddDefaultImageUrls()
		{
			if (this.stopRequested)
			{
				return;
			}
			if (this.SupportsJpeg())
			{
				foreach (var each in this.settings.Model.GetDefaultImageCommands(VideoFormats.Jpeg))
				{
					this.imageCommands.Add(new ImageCommand(each, VideoFormats.Jpeg));
				}
			}
			if (this.SupportsMjpeg())
			{
				foreach (var each in this.settings.Model.GetDefaultImageCommands(VideoFormats.Mjpeg))
				{
					this.imageCommands.Add(new ImageCommand(each, VideoFormats.Mjpeg));
				}
			}
			if (this.SupportsH264())
			{
				foreach (var each in this.settings.Model.GetDefaultImageCommands(VideoFormats.H264))
				{
					this.imageCommands.Add(new ImageCommand(each, VideoFormats.H264));
				}
			}
			if (this.SupportsMpeg4())
			{
				foreach (var each in this.settings.Model.GetDefaultImageCommands(VideoFormats.Mpeg4))
				{
					this.imageCommands.Add(new ImageCommand(each, VideoFormats.Mpeg4));
				}
			}
		}

		/// <summary>
		/// Add the urls built from the camera number and the resolution
		/// </summary>
		private void AddCustomImageUrls()
		{
			if (this.stopRequested)
			{
				return;
			}
			// if the camera is not a video server, extract based on the resolution
			// if camera number is not null, extract based on the camera number
			// if camera number is null, extract the resolution urls
			if (!this.settings.Model.IsVideoServer)
			{
				this.AddResolutionImageUrls();
			}
			else if (string.IsNullOrEmpty(this.settings.CameraNumber))
			{
				this.AddDimensionImageUrls();
			}
			else if (this.settings.VideoResolution.HasValue)
			{
				// Resolution-based lookups are only reached here or after a HasValue check,
				// because GetResolutionText reads the value unconditionally.
				this.AddCameraNumberAndResolutionImageUrls();
			}
			else
			{
				this.AddCameraNumberImageUrls();
			}
		}

		private string GetResolutionText()
		{
			// A resolution of 640 by 480 gives "640x480". Calling this without a resolution throws
			// InvalidOperationException.
			return string.Format("{0}x{1}", this.settings.VideoResolution.Value.Width, this.settings.VideoResolution.Value.Height);
		}

		/// <summary>
		/// Flag tests on the model's format set: with Jpeg and Mjpeg set, only SupportsJpeg and
		/// SupportsMjpeg return true.
		/// </summary>
		private bool SupportsMpeg4()
		{
			return (this.settings.Model.SupportedVideoFormats & VideoFormats.Mpeg4) == VideoFormats.Mpeg4;
		}

		private bool SupportsH264()
		{
			return this.settings.Model.SupportedVideoFormats.HasFlag(VideoFormats.H264);
		}

		private bool SupportsMjpeg()
		{
			return (this.settings.Model.SupportedVideoFormats & VideoFormats.Mjpeg) == VideoFormats.Mjpeg;
		}

		private bool SupportsJpeg()
		{
			return (this.settings.Model.SupportedVideoFormats & VideoFormats.Jpeg) == VideoFormats.Jpeg;
		}

		private void AddCameraNumberImageUrls()
		{
			if (this.stopRequested)
			{
				return;
			}
			// The channel is switched by an HTTP call and no command is added here, so only the
			// defaults added afterwards remain for this camera.
			if (this.settings.Model.HasChannelCmd)
			{
				this.ExecuteChannelCommand();
				return;
			}
			// if we have a JPEG format, go for that
			if (this.SupportsJpeg())
			{
				// If we have a JPEG custom camera number string, use that
				var customCommand = this.settings.Model.GetCustomCameraNumberImageCommand(VideoFormats.Jpeg, this.settings.CameraNumber);
				if (null != customCommand)
				{
					this.imageCommands.Add(new ImageCommand(customCommand, VideoFormats.Jpeg));
				}
				else
				{
					var defaultCommands = this.settings.Model.GetDefaultImageCommands(VideoFormats.Jpeg);
					foreach (var each in defaultCommands)
					{
						this.imageCommands.Add(new ImageCommand(each, VideoFormats.Jpeg));
					}
				}
			}

			// if we have a MJPEG format, go for that
			if (this.SupportsMjpeg())
			{
				// If we have a MJPEG custom camera number string, use that
				var customCommand = this.settings.Model.GetCustomCameraNumberImageCommand(VideoFormats.Mjpeg, this.settings.CameraNumber);
				if (null != customCommand)
				{
					this.imageCommands.Add(new ImageCommand(customCommand, VideoFormats.Mjpeg));
				}
				else
				{
					var defaultCommands = this.settings.Model.GetDefaultImageCommands(VideoFormats.Mjpeg);
					foreach (var each in defaultCommands)
					{
						this.imageCommands.Add(new ImageCommand(each, VideoFormats.Mjpeg));
					}
				}
			}

			// if we have a H264 format, go for that
			if (this.SupportsH264())
			{
				// If we have a H264 custom camera number string, use that
				var customCommand = this.settings.Model.GetCustomCameraNumberImageCommand(VideoFormats.H264, this.settings.CameraNumber);
				if (null != customCommand)
				{
					this.imageCommands.Add(new ImageCommand(customCommand, VideoFormats.H264));
				}
				else
				{
					var defaultCommands = this.settings.Model.GetDefaultImageCommands(VideoFormats.H264);
					foreach (var each in defaultCommands)
					{
						this.imageCommands.Add(new ImageCommand(each, VideoFormats.H264));
					}
				}
			}

			// if we have a MPEG4 format, go for that
			if (this.SupportsMpeg4())
			{
				// If we have a MPEG4 custom camera number string, use that
				var customCommand = this.settings.Model.GetCustomCameraNumberImageCommand(VideoFormats.Mpeg4, this.settings.CameraNumber);
				// If we have a custom command, we are done
				if (null != customCommand)
				{
					this.imageCommands.Add(new ImageCommand(customCommand, VideoFormats.Mpeg4));
				}
				else // if we have a default commands list, then we are done too
				{
					var defaultCommands = this.settings.Model.GetDefaultImageCommands(VideoFormats.Mpeg4);
					foreach (var each in defaultCommands)
					{
						this.imageCommands.Add(new ImageCommand(each, VideoFormats.Mpeg4));
					}
				}
			}
		}

		private void AddCameraNumberAndResolutionImageUrls()
		{
			if (this.stopRequested)
			{
				return;
			}
			// When the model has a separate set-resolution URL, the resolution is ignored and the
			// camera-number commands are used instead.
			if (this.settings.Model.HasSetResolutionUrl)
			{
				this.AddCameraNumberImageUrls();
				return;
			}
			// Try Jpeg format first
			if (this.SupportsJpeg())
			{
				// A format with no custom command adds nothing in this method, unlike
				// AddCameraNumberImageUrls, which falls back to that format's defaults.
				if (this.settings.Model.HasCustomCmd(VideoFormats.Jpeg))
				{
					var customCommand = this.settings.Model.GetCustomCameraNumberAndResolutionImageUrl(VideoFormats.Jpeg, this.settings.CameraNumber, GetResolutionText());
					if (null != customCommand)
					{
						this.imageCommands.Add(new ImageCommand(customCommand, VideoFormats.Jpeg));
					}
					else
					{
						var defaultCommands = this.settings.Model.GetDefaultImageCommands(VideoFormats.Jpeg);
						foreach (var each in defaultCommands)
						{
							this.imageCommands.Add(new ImageCommand(each, VideoFormats.Jpeg));
						}
					}
				}
			}

			// Try MJPEG format, if available
			if (this.SupportsMjpeg())
			{
				if (this.settings.Model.HasCustomCmd(VideoFormats.Mjpeg))
				{
					var customCommand = this.settings.Model.GetCustomCameraNumberAndResolutionImageUrl(VideoFormats.Mjpeg, this.settings.CameraNumber, GetResolutionText());
					if (null != customCommand)
					{
						this.imageCommands.Add(new ImageCommand(customCommand, VideoFormats.Mjpeg));
					}
					else
					{
						var defaultCommands = this.settings.Model.GetDefaultImageCommands(VideoFormats.Mjpeg);
						foreach (var each in defaultCommands)
						{
							this.imageCommands.Add(new ImageCommand(each, VideoFormats.Mjpeg));
						}
					}
				}
			}

			// Try H264 format, if available
			if (this.SupportsH264())
			{
				if (this.settings.Model.HasCustomCmd(VideoFormats.H264))
				{
					var customCommand = this.settings.Model.GetCustomCameraNumberAndResolutionImageUrl(VideoFormats.H264, this.settings.CameraNumber, GetResolutionText());
					if (null != customCommand)
					{
						this.imageCommands.Add(new ImageCommand(customCommand, VideoFormats.H264));
					}
					else
					{
						var defaultCommands = this.settings.Model.GetDefaultImageCommands(VideoFormats.H264);
						foreach (var each in defaultCommands)
						{
							this.imageCommands.Add(new ImageCommand(each, VideoFormats.H264));
						}
					}
				}
			}

			// Try MPEG4 format, if available
			if (this.SupportsMpeg4())
			{
				if (this.settings.Model.HasCustomCmd(VideoFormats.Mpeg4))
				{
					var customCommand = this.settings.Model.GetCustomCameraNumberAndResolutionImageUrl(VideoFormats.Mpeg4, this.settings.CameraNumber, GetResolutionText());
					if (null != customCommand)
					{
						this.imageCommands.Add(new ImageCommand(customCommand, VideoFormats.Mpeg4));
						// MPEG4 is the last format, so this return only skips its default list.
						return;
					}
					var defaultCommands = this.settings.Model.GetDefaultImageCommands(VideoFormats.Mpeg4);
					foreach (var each in defaultCommands)
					{
						this.imageCommands.Add(new ImageCommand(each, VideoFormats.Mpeg4));
					}
				}
			}
		}

		/// <summary>
		/// Executes the channel command of the camera
		/// </summary>
		private void ExecuteChannelCommand()
		{
			if (this.stopRequested)
			{
				return;
			}
			try
			{
				var url = this.GetChannelCommandUrl();
				var request = (HttpWebRequest)WebRequest.Create(url);
				if (this.settings.IsAuthenticationRequired)
				{
					request.Credentials = new NetworkCredential(this.settings.UserName, this.settings.Password);
				}
				// The request blocks the calling thread for up to 5000 ms, and the stop flag
				// cannot cut it short.
				request.Timeout = 5000;
				// The body is never read; closing the response releases the connection.
				request.GetResponse().Close();
			}
			catch (WebException ex) // We don't care if its successful or not - this is a 'fire and forget' bit of code
			{
				// Only WebException is logged and swallowed; anything else thrown while building
				// or sending the request reaches the caller of GetImageUrls.
				ApplicationErrorReporter.GetInstance().WriteInLog("Camera Channel Command Failure",
					"Failed to call camera command: " + ex + " Camera: " + this.settings);
			}
		}

		private string GetChannelCommandUrl()
		{
			return string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}{2}", this.settings.IPAddress, this.settings.HttpPort, this.settings.Model.GetChannelCmd(this.settings.CameraNumber));
		}

		private void AddResolutionImageUrls()
		{
			// If the url doesn't work, return directly
			if (this.settings.Model.HasSetResolutionUrl || !this.settings.VideoResolution.HasValue)
			{
				// Returning here adds nothing, leaving only the defaults appended later; it also
				// keeps GetResolutionText from reading a resolution that has no value.
				return;
			}
			if (this.stopRequested)
			{
				return;
			}
			// If we have a MJPEG format specified, use that
			if (this.SupportsMjpeg())
			{
				// If we have a MJPEG custom resolution string, get it, and add it
				if (this.settings.Model.HasCustomCmd(VideoFormats.Mjpeg))
				{
					// Here MJPEG is tried before JPEG, unlike the other builders, so MJPEG
					// resolution commands come first in the list.
					var customCommand = this.settings.Model.GetCustomResolutionImageCommand(VideoFormats.Mjpeg, GetResolutionText());
					if (null != customCommand)
					{
						this.imageCommands.Add(new ImageCommand(customCommand, VideoFormats.Mjpeg));
					}
					else
					{
						var defaultCommands = this.settings.Model.GetDefaultImageCommands(VideoFormats.Mjpeg);
						foreach (var each in defaultCommands)
						{
							this.imageCommands.Add(new ImageCommand(each, VideoFormats.Mjpeg));
						}
					}
				}
			}

			// If we have a JPEG format specified, use that
			if (this.SupportsJpeg())
			{
				// If we have a JPEG custom resolution string, get it, and add it
				if (this.settings.Model.HasCustomCmd(VideoFormats.Jpeg))
				{
					var customCommand = this.settings.Model.GetCustomResolutionImageCommand(VideoFormats.Jpeg, GetResolutionText());
					if (null != customCommand)
					{
						this.imageCommands.Add(new ImageCommand(customCommand, VideoFormats.Jpeg));
					}
					else
					{
						var defaultCommands = this.settings.Model.GetDefaultImageCommands(VideoFormats.Jpeg);
						foreach (var each in defaultCommands)
						{
							this.imageCommands.Add(new ImageCommand(each, VideoFormats.Jpeg));
						}
					}
				}
			}

			// If we have a H264 format specified, use that
			if (this.SupportsH264())
			{
				// If we have a H264 custom resolution string, get it, and add it
				if (this.settings.Model.HasCustomCmd(VideoFormats.H264))
				{
					var customCommand = this.settings.Model.GetCustomResolutionImageCommand(VideoFormats.H264, GetResolutionText());
					if (null != customCommand)
					{
						this.imageCommands.Add(new ImageCommand(customCommand, VideoFormats.H264));
					}
					else
					{
						var defaultCommands = this.settings.Model.GetDefaultImageCommands(VideoFormats.H264);
						foreach (var each in defaultCommands)
						{
							this.imageCommands.Add(new ImageCommand(each, VideoFormats.H264));
						}
					}
				}
			}

			// If we have a MPEG4 format specified, use that
			if (this.SupportsMpeg4())
			{
				// If we have a MPEG4 custom resolution string, get it, and add it
				if (this.settings.Model.HasCustomCmd(VideoFormats.Mpeg4))
				{
					var customCommand = this.settings.Model.GetCustomResolutionImageCommand(VideoFormats.Mpeg4, GetResolutionText());
					if (null != customCommand)
					{
						this.imageCommands.Add(new ImageCommand(customCommand, VideoFormats.Mpeg4));
						return;
					}
					var defaultCommands = this.settings.Model.GetDefaultImageCommands(VideoFormats.Mpeg4);
					foreach (var each in defaultCommands)
					{
						this.imageCommands.Add(new ImageCommand(each, VideoFormats.Mpeg4));
					}
				}
			}
		}

		private void AddDimensionImageUrls()
		{
			// If the url doesn't work, return directly
			if (this.settings.Model.HasSetResolutionUrl || !this.settings.VideoResolution.HasValue)
			{
				return;
			}
			if (this.stopRequested)
			{
				return;
			}
			// If we have a JPEG format specified, use that
			if (this.SupportsJpeg() && this.settings.Model.HasCustomDimensionCmd(VideoFormats.Jpeg))
			{
				// If we have a JPEG custom resolution string, get it, and add it
				var customCommand = this.settings.Model.GetCustomResolutionImageCommand(VideoFormats.Jpeg, GetResolutionText());
				// The gate is HasCustomDimensionCmd, but the command comes from the same
				// resolution lookup AddResolutionImageUrls uses.
				if (null != customCommand)
				{
					this.imageCommands.Add(new ImageCommand(customCommand, VideoFormats.Jpeg));
				}
				else
				{
					var defaultCommands = this.settings.Model.GetDefaultImageCommands(VideoFormats.Jpeg);
					foreach (var each in defaultCommands)
					{
						this.imageCommands.Add(new ImageCommand(each, VideoFormats.Jpeg));
					}
				}
			}

			// If we have a MJPEG format specified, use that
			if (this.SupportsMjpeg() && this.settings.Model.HasCustomDimensionCmd(VideoFormats.Mjpeg))
			{
				// If we have a MJPEG custom resolution string, get it, and add it
				var customCommand = this.settings.Model.GetCustomResolutionImageCommand(VideoFormats.Mjpeg, GetResolutionText());
				if (null != customCommand)
				{
					this.imageCommands.Add(new ImageCommand(customCommand, VideoFormats.Mjpeg));
				}
				else
				{
					var defaultCommands = this.settings.Model.GetDefaultImageCommands(VideoFormats.Mjpeg);
					foreach (var each in defaultCommands)
					{
						this.imageCommands.Add(new ImageCommand(each, VideoFormats.Mjpeg));
					}
				}

			}

			// If we have a H264 format specified, use that
			if (this.SupportsH264() && this.settings.Model.HasCustomDimensionCmd(VideoFormats.H264))
			{
				// If we have a H264 custom resolution string, get it, and add it
				var customCommand = this.settings.Model.GetCustomResolutionImageCommand(VideoFormats.H264, GetResolutionText());
				if (null != customCommand)
				{
					this.imageCommands.Add(new ImageCommand(customCommand, VideoFormats.H264));
				}
				else
				{
					var defaultCommands = this.settings.Model.GetDefaultImageCommands(VideoFormats.H264);
					foreach (var each in defaultCommands)
					{
						this.imageCommands.Add(new ImageCommand(each, VideoFormats.H264));
					}
				}
			}

			// If we have a MPEG4 format specified, use that
			if (this.SupportsMpeg4() && this.settings.Model.HasCustomDimensionCmd(VideoFormats.Mpeg4))
			{
				// If we have a MPEG4 custom resolution string, get it, and add it
				var customCommand = this.settings.Model.GetCustomResolutionImageCommand(VideoFormats.Mpeg4, GetResolutionText());
				if (null != customCommand)
				{
					this.imageCommands.Add(new ImageCommand(customCommand, VideoFormats.Mpeg4));
					return;
				}
				var defaultCommands = this.settings.Model.GetDefaultImageCommands(VideoFormats.Mpeg4);
				foreach (var each in defaultCommands)
				{
					this.imageCommands.Add(new ImageCommand(each, VideoFormats.Mpeg4));
				}
			}
		}

		#endregion Get Image URL

		#region IDisposable

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// The finalizer passes false and returns here, so the list is only touched on an
			// explicit Dispose.
			if (!disposing || this.disposed)
			{
				return;
			}
			this.disposed = true;
			// Setting the stop flag makes a retrieval running on another thread quit at its next
			// check.
			this.stopRequested = true;
			this.imageCommands.Clear();
			// After this, GetImageUrls fails at Clear, so the builder must not be used again.
			this.imageCommands = null;
		}

		~CameraImageUrlBuilder()
		{
			this.Dispose(false);
		}

		#endregion IDisposable	

		/// <summary>
		/// Current ip camera settings
		/// </summary>
		private IIPCameraCaptureSettings settings;
		/// <summary>
		/// Collected image commands
		/// </summary>
		private List<ImageCommand> imageCommands;
		/// <summary>
		/// Abandon all the entire rest of the operation - we want to quit
		/// </summary>
		private bool stopRequested;
		/// <summary>
		/// Dispose Data
		/// </summary>
		private bool disposed;
	}
}
#pragma warning restore 1591
