using System.Collections.Concurrent;
using System.Drawing;
using System.Threading;
using Cameras.Settings;
using Xunit;

namespace Cameras.FrameGrabber.Tests
{
	/// <summary>
	/// WorkingImageUrlRetriever and WorkingImageUrlRetrieverAsync over the model file's URLs and the HTTP testers.
	/// </summary>
	public class ImageUrlRetrieverTests
	{
		/// <summary>
		/// The MJPEG camera's resolution URL comes first and fails (the camera refuses 8x8), so the default URL is the first working one;
		/// a refused password ends the probing at the first URL.
		/// </summary>
		[Theory]
		[InlineData(Support.Password, "/video.mjpg", null, 2)]
		[InlineData("wrong", null, CaptureFailureReason.AccessDenied, 1)]
		public void RetrieversGiveTheFirstWorkingUrlOrTheFailureReason(string password, string command, CaptureFailureReason? reason, int urlsProbed)
		{
			using (var camera = Support.StartCamera(out int port))
			{
				var probed = new ConcurrentDictionary<string, bool>();
				// This records the path of each request, the second word of the request line (for
				// example "GET /video.mjpg HTTP/1.1" gives "/video.mjpg"), so a repeated path
				// counts once.
				camera.Served += line => probed[line.Split(' ')[1]] = true;
				IPCameraCaptureSettings settings = Support.Settings("Generic", "MjpegCamera", port, password);
				// At 8x8 the resolution URL is listed first and the camera refuses it.
				settings.VideoResolution = new Size(8, 8);
				var retriever = new WorkingImageUrlRetriever(ImageUrlSourceFactory.Instance, new ImageUrlTesterFactory());
				IImageCommand working = retriever.GetWorkingImageUrl(settings);

				Assert.Equal(command, working?.Command);
				Assert.Equal(reason, working == null ? retriever.FailureReason : (CaptureFailureReason?)null);
				// This is checked before the async retriever runs, because its requests would add
				// to the count. 2 is the resolution URL plus the default; 1 means a refused
				// password stopped at the first URL.
				Assert.Equal(urlsProbed, probed.Count);

				var async = new WorkingImageUrlRetrieverAsync(new WorkingImageUrlRetriever(ImageUrlSourceFactory.Instance, new ImageUrlTesterFactory()));
				var done = new ManualResetEvent(false);
				ImageUrlRetrievedEventArgs retrieved = null;
				ImageUrlRetrievalFailedEventArgs failed = null;
				async.ImageUrlRetrieved += (sender, e) =>
				{
					retrieved = e;
					done.Set();
				};
				async.ImageUrlRetrievalFailed += (sender, e) =>
				{
					failed = e;
					done.Set();
				};
				async.Start(settings);

				// Whichever event fires sets done, and the other event's arguments stay null. The
				// wait is at most 10 seconds.
				Assert.True(done.WaitOne(10000));
				Assert.Equal(command, retrieved?.ImageCommand);
				Assert.Equal(reason, failed?.FailureReason);
			}
		}
	}
}
