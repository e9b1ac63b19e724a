using System.Drawing;
using System.Net;
using Cameras.JpegHttp;
using Cameras.Settings;
using Xunit;

namespace Cameras.FrameGrabber.Tests
{
	/// <summary>
	/// Video sources used directly on a camera URL: those of VideoSourceFactory, its buffered async source, JpegVideoSource2.
	/// </summary>
	public class VideoSourceTests
	{
		[Theory]
		[InlineData("/video.mjpg", VideoFormats.Mjpeg, false)]
		[InlineData("/image.jpg", VideoFormats.Jpeg, false)]
		[InlineData("/video.mjpg", VideoFormats.Mjpeg, true)]
		[InlineData("/image.jpg", null, false)]
		public void SourcePlaysTheCameraUrl(string path, VideoFormats? format, bool buffered)
		{
			using (Support.StartCamera(out int port))
			{
				string url = "http://127.0.0.1:" + port + path;
				IVideoSource source = format == null
					? new JpegVideoSource2(new HttpJpegFrameGrabber(url, new NetworkCredential(Support.User, Support.Password)), FrameRateManagerFactory.CreateFrameRateManager(), new WebExceptionExaminer())
					: VideoSourceFactory.Instance.CreateVideoSource(url, Support.Settings("Generic", "MjpegCamera", port), format.Value);
				Grab grab = Play(buffered ? VideoSourceFactory.Instance.CreateAsyncVideoSource(source) : source, 2);

				Assert.Null(grab.Error);
				Assert.Equal(2, grab.Frames.Count);
				Assert.All(grab.Frames, frame => Assert.Equal(new Size(320, 240), frame.Size));
				Assert.True(grab.Stopped);
			}
		}

		[Fact]
		public void MjpegSourceGivenAPageGivesContentTypeError()
		{
			using (Support.StartCamera(out int port))
			{
				string url = "http://127.0.0.1:" + port + "/index.html";
				Grab grab = Play(VideoSourceFactory.Instance.CreateVideoSource(url, Support.Settings("Generic", "MjpegCamera", port), VideoFormats.Mjpeg), 1);

				Assert.Equal(CaptureFailureReason.ContentTypeError, grab.Error);
				Assert.Empty(grab.Frames);
			}
		}

		/// <summary>Starts the source at the Live level and runs a <see cref="Tests.Grab"/> on it; then disposes it.</summary>
		private static Grab Play(IVideoSource source, int frames)
		{
			var grab = new Grab(frames);
			source.PreferredFrameRate = FrameRateLevel.Live;
			source.NewFrameGrabbed += grab.OnFrame;
			source.FrameGrabbingError += grab.OnError;
			source.GrabbingStopped += grab.OnStopped;
			grab.Run(source.Start, source.Stop, 20000);
			source.Dispose();
			return grab;
		}
	}
}
