using System.Drawing;
using Cameras.Settings;
using Xunit;
using Cam = StandInCamera.StandInCamera;

namespace Cameras.FrameGrabber.Tests
{
	/// <summary>
	/// Grabbing from HTTP cameras through Factory.CreateFrameGrabber: MJPEG, JPEG snapshots, a video server's channel and a set-resolution URL.
	/// </summary>
	public class HttpGrabbingTests
	{
		/// <summary>An MJPEG stream, JPEG snapshots polled by IpCameraFrameGrabber, and a Vividix camera, whose requests HttpRequestConfigurator configures.</summary>
		[Theory]
		[InlineData("Generic", "MjpegCamera")]
		[InlineData("Generic", "JpegCamera")]
		[InlineData("Vividix", "Vividix")]
		public void CameraGivesFramesOfItsSizeThenStops(string brand, string model)
		{
			using (Support.StartCamera(out int port))
			{
				Grab grab = Support.Grab(Factory.Instance.CreateFrameGrabber(Support.Settings(brand, model, port)), 3);

				Assert.Null(grab.Error);
				Assert.Equal(3, grab.Frames.Count);
				Assert.All(grab.Frames, frame => Assert.Equal(new Size(320, 240), frame.Size));
				Assert.True(grab.Stopped);
			}
		}

		[Theory]
		[InlineData(true, "wrong", CaptureFailureReason.AccessDenied)]
		[InlineData(false, Support.Password, CaptureFailureReason.ConnectionFailed)]
		public void FailuresGiveTheirReason(bool cameraThere, string password, CaptureFailureReason reason)
		{
			// This free port is overwritten when the camera starts; otherwise nothing listens on
			// it, which gives ConnectionFailed.
			int port = Support.FreePort();
			// A null resource in a using statement is allowed, and then nothing is disposed.
			using (cameraThere ? Support.StartCamera(out port) : null)
			{
				Grab grab = Support.Grab(Factory.Instance.CreateFrameGrabber(Support.Settings("Generic", "MjpegCamera", port, password)), 1);

				Assert.Equal(reason, grab.Error);
				Assert.Empty(grab.Frames);
			}
		}

		/// <summary>The channel command (camera 2 is green) and the set-resolution URL are called before capture, so the frames show them.</summary>
		[Theory]
		[InlineData("VideoServer", "2", 0, 0, 2)]
		[InlineData("SetResolutionCamera", null, 640, 480, 1)]
		public void CommandsCalledBeforeCaptureShowInTheFrames(string model, string cameraNumber, int width, int height, int colourOf)
		{
			using (Support.StartCamera(out int port))
			{
				IPCameraCaptureSettings settings = Support.Settings("Generic", model, port);
				settings.CameraNumber = cameraNumber;
				// A width of 0 means no resolution is set.
				settings.VideoResolution = width == 0 ? (Size?)null : new Size(width, height);
				Grab grab = Support.Grab(Factory.Instance.CreateFrameGrabber(settings), 1);

				Assert.Null(grab.Error);
				Bitmap frame = Assert.Single(grab.Frames);
				Assert.Equal(settings.VideoResolution ?? new Size(320, 240), frame.Size);
				// The centre pixel is compared with a tolerance, and the message shows the actual
				// colour.
				Assert.True(Support.Near(Cam.ColourOf(colourOf), Support.Centre(frame)), "centre " + Support.Centre(frame));
			}
		}
	}
}
