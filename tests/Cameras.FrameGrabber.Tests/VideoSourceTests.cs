using System;
using System.Drawing;
using System.Net;
using System.Threading;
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
				// A null format selects JpegVideoSource2, built by hand with the test credentials.
				// Other formats come from VideoSourceFactory.
				IVideoSource source = format == null
					? new JpegVideoSource2(new HttpJpegFrameGrabber(url, new NetworkCredential(Support.User, Support.Password)), FrameRateManagerFactory.CreateFrameRateManager(), new WebExceptionExaminer())
					: VideoSourceFactory.Instance.CreateVideoSource(url, Support.Settings("Generic", "MjpegCamera", port), format.Value);
				// When buffered, the same source is wrapped in the factory's async source.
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
				// One frame is wanted, but a page must end the grab with an error and no frames.
				Grab grab = Play(VideoSourceFactory.Instance.CreateVideoSource(url, Support.Settings("Generic", "MjpegCamera", port), VideoFormats.Mjpeg), 1);

				Assert.Equal(CaptureFailureReason.ContentTypeError, grab.Error);
				Assert.Empty(grab.Frames);
			}
		}

		/// <summary>A JPEG source stopped during its first request and started again at once, while its worker still finishes, gives frames.</summary>
		[Fact]
		public void JpegSourceStartedAgainRightAfterStopGivesFrames()
		{
			using (var camera = Support.StartCamera(out int port))
			{
				var served = new ManualResetEvent(false);
				camera.Served += line => served.Set();
				IVideoSource source = VideoSourceFactory.Instance.CreateVideoSource("http://127.0.0.1:" + port + "/image.jpg", Support.Settings("Generic", "JpegCamera", port), VideoFormats.Jpeg);
				Grab grab = Play(source, 1, () =>
				{
					source.Start();
					// Stop comes once the camera has served the first request. Start follows at
					// once, without waiting for GrabbingStopped.
					served.WaitOne(10000);
					source.Stop();
					source.Start();
				});

				// Grab keeps at most the one wanted frame, so Single also means a frame came.
				Assert.Single(grab.Frames);
			}
		}

		/// <summary>A JPEG source given a page that is no image retries with a pause, not at once: far fewer than 300 requests in 3 seconds.</summary>
		[Fact]
		public void JpegSourceGivenAPageRetriesWithAPause()
		{
			using (var camera = Support.StartCamera(out int port))
			{
				int served = 0;
				var many = new ManualResetEvent(false);
				camera.Served += line =>
				{
					// Served may be raised on several camera threads, so the count is kept with
					// Interlocked. Only the 300th request sets the event.
					if (Interlocked.Increment(ref served) == 300)
					{
						many.Set();
					}
				};
				IVideoSource source = VideoSourceFactory.Instance.CreateVideoSource("http://127.0.0.1:" + port + "/index.html", Support.Settings("Generic", "JpegCamera", port), VideoFormats.Jpeg);
				source.PreferredFrameRate = FrameRateLevel.Live;
				source.Start();

				// 300 requests in 3 seconds would be one per 10 ms. The message reports the count
				// seen.
				Assert.False(many.WaitOne(3000), served + " requests");
				source.Stop();
				source.Dispose();
			}
		}

		/// <summary>
		/// Starts the source at the Live level (through <paramref name="start"/> when given) and runs a <see cref="Tests.Grab"/> on it; then disposes it.
		/// </summary>
		private static Grab Play(IVideoSource source, int frames, Action start = null)
		{
			var grab = new Grab(frames);
			source.PreferredFrameRate = FrameRateLevel.Live;
			source.NewFrameGrabbed += grab.OnFrame;
			source.FrameGrabbingError += grab.OnError;
			source.GrabbingStopped += grab.OnStopped;
			// The custom start replaces source.Start, so the test controls the start and stop
			// sequence.
			grab.Run(start ?? source.Start, source.Stop, 20000);
			source.Dispose();
			return grab;
		}
	}
}
