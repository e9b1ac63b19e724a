using System.Drawing;
using Xunit;

namespace Cameras.FrameGrabber.Tests
{
	/// <summary>
	/// An ONVIF camera, its resolution set over ONVIF and the stream URI it reports played.
	/// </summary>
	public class OnvifTests
	{
		// The RTSP-only model has no URL the stand-in serves over HTTP: frames come only from the URI ONVIF reports.
		[Fact]
		public void PlaysTheReportedStreamAtTheResolutionSetOverOnvif()
		{
			int port;
			using (Support.StartCamera(out port))
			{
				var settings = Support.Settings("Generic", "RtspCamera", port);
				settings.IsOnvifCamera = true;
				settings.VideoResolution = new Size(640, 480);
				var grab = Support.Grab(Factory.Instance.CreateFrameGrabber(settings), 3);
				Assert.Null(grab.Error);
				Assert.Equal(3, grab.Frames.Count);
				Assert.All(grab.Frames, frame => Assert.Equal(new Size(640, 480), frame.Size));
				Assert.True(grab.Stopped);
			}
		}

		[Fact]
		public void WrongPasswordIsAccessDenied()
		{
			int port;
			using (Support.StartCamera(out port))
			{
				var settings = Support.Settings("Generic", "RtspCamera", port, "wrong");
				settings.IsOnvifCamera = true;
				var grab = Support.Grab(Factory.Instance.CreateFrameGrabber(settings), 1);
				// Credentials refused over ONVIF must surface as AccessDenied, the same as
				// refusals over HTTP and RTSP.
				Assert.Equal(CaptureFailureReason.AccessDenied, grab.Error);
				Assert.Empty(grab.Frames);
			}
		}
	}
}
