using System;
using System.Drawing;
using System.Linq;
using Xunit;

namespace Cameras.FrameGrabber.Tests
{
	/// <summary>
	/// The URL sources ImageUrlSourceFactory gives for a model of the shipped model file, and their URLs in order.
	/// </summary>
	public class ImageUrlSourceTests
	{
		/// <summary>A model without a stream-info command: the camera-number and resolution URLs it has, then its defaults ("1" is the default camera).</summary>
		[Theory]
		[InlineData("2", 640, 480, "/video.mjpg?camera=2&resolution=640x480 /video.mjpg")]
		[InlineData("2", 0, 0, "/image.jpg?camera=2 /video.mjpg?camera=2 /video.mjpg")]
		[InlineData("1", 640, 480, "/video.mjpg?resolution=640x480 /video.mjpg")]
		[InlineData(null, 0, 0, "/video.mjpg")]
		public void XmlSourceListsCameraNumberAndResolutionUrlsBeforeDefaults(string cameraNumber, int width, int height, string expected)
		{
			// No camera is started: the XML source builds its URLs from the model file alone, so
			// port 80 is never contacted.
			var settings = Support.Settings("Generic", "MjpegCamera", 80);
			settings.CameraNumber = cameraNumber;
			settings.VideoResolution = width == 0 ? (Size?)null : new Size(width, height);
			// For example, camera "2" with 640x480 gives "/video.mjpg?camera=2&resolution=640x480"
			// and then the default "/video.mjpg"; camera "1" adds no camera parameter.
			var source = ImageUrlSourceFactory.Instance.CreateImageUrlSource("Generic", "MjpegCamera", settings.Model.StreamInfoRetrievalCmd);
			Assert.IsType<XmlImageUrlSource>(source);
			// The order is asserted, so URLs with a camera number or resolution must come before
			// the defaults.
			Assert.Equal(expected.Split(' '), source.GetImageUrls(settings).Select(url => url.Command));
		}

		/// <summary>
		/// A model with /cgi-bin/params: the URLs the camera reports and the defaults by priority (only the defaults when the camera
		/// does not answer); a brand without a model: every model's URLs, each once, naming the models it came from.
		/// </summary>
		[Theory]
		[InlineData("CgiCamera", Support.Password, typeof(CgiImageUrlSource),
			"rtsp://127.0.0.1:554/live /video.mjpg http://127.0.0.1:{0}/image.jpg?camera=1 http://127.0.0.1:{0}/video.mjpg /image.jpg")]
		[InlineData("CgiCamera", "wrong", typeof(CgiImageUrlSource), "/image.jpg /video.mjpg")]
		[InlineData(null, Support.Password, typeof(CompositeImageUrlSource2),
			"/video.mjpg /image.jpg http://127.0.0.1:{0}/image.jpg?camera=1 http://127.0.0.1:{0}/video.mjpg /live rtsp://127.0.0.1:554/live")]
		public void CameraReportedAndBrandWideUrls(string model, string password, Type sourceType, string expected)
		{
			int port;
			using (Support.StartCamera(out port))
			{
				var settings = Support.Settings("Generic", model, port, password);
				// With no model, settings.Model is null, so no stream-info command is passed and
				// the brand-wide source is expected.
				var source = ImageUrlSourceFactory.Instance.CreateImageUrlSource("Generic", model, settings.Model?.StreamInfoRetrievalCmd);
				Assert.IsType(sourceType, source);
				var urls = source.GetImageUrls(settings).ToList();
				Assert.Equal(string.Format(expected, port).Split(' '), urls.Select(url => url.Command));
				if (model == null)
				{
					// Each brand-wide URL has to name at least one model it came from.
					Assert.All(urls, url => Assert.NotEmpty(url.SupportingModels));
				}
			}
		}
	}
}
