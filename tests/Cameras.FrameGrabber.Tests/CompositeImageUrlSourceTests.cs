using System.Linq;
using Cameras.Settings;
using Xunit;

namespace Cameras.FrameGrabber.Tests
{
	/// <summary>
	/// CompositeImageUrlSource over the models of a brand, through DefaultRetrieverFactory's sources.
	/// </summary>
	public class CompositeImageUrlSourceTests
	{
		/// <summary>
		/// VS100's getparam.cgi answer read by Vivotek100Series gives its RTSP streams; when the request fails, the model's defaults.
		/// CgiCamera's stream-info answer (/cgi-bin/params) cannot be read by Vivotek100Series, so its default /video.mjpg,
		/// already listed by the XML sources of the other Generic models, counts CgiCamera among its models.
		/// </summary>
		[Theory]
		[InlineData("Vivotek", "VS100", Support.Password, "/live /live", new[] { VideoFormats.H264, VideoFormats.Mpeg4 })]
		[InlineData("Vivotek", "VS100", "wrong", "/video.mjpg", new[] { VideoFormats.Mjpeg })]
		[InlineData("Generic", "CgiCamera", Support.Password, "/video.mjpg /image.jpg /live", new[] { VideoFormats.Mjpeg, VideoFormats.Jpeg, VideoFormats.H264 })]
		public void ListsTheReportedStreamsOrTheModelDefaults(string brand, string model, string password, string commands, VideoFormats[] formats)
		{
			int port;
			using (Support.StartCamera(out port))
			using (var source = new CompositeImageUrlSource())
			{
				var urls = source.GetImageUrls(Support.Settings(brand, model, port, password)).ToList();
				// Commands are compared in order, so both the list and its order are pinned; for
				// VS100 "/live" appears twice, once as H264 and once as Mpeg4.
				Assert.Equal(commands.Split(' '), urls.Select(url => url.Command));
				Assert.Equal(formats.Select(format => (int)format), urls.Select(url => (int)url.VideoFormat));
				// Only the first URL is checked for the model among its supporting models.
				Assert.Contains(model, urls[0].SupportingModels);
			}
		}

		/// <summary>A reader released before it read an answer (retrieval stopped early) releases nothing.</summary>
		[Fact]
		public void VivotekReaderDisposedBeforeReading()
		{
			// Nothing is asserted: the test passes as long as Dispose does not throw before any
			// answer was read.
			new Vivotek100Series().Dispose();
		}
	}
}
