/*
 * Checks how capture failures map to reasons and formats to players: WebExceptionExaminer for each
 * WebExceptionStatus and for HTTP status codes answered by a local HttpListener, and which URL
 * tester and video source each VideoFormat gets. Each test stands alone; the HTTP test registers
 * the listener's callback before sending its one request.
 */
using System;
using System.Net;
using System.Threading;
using Cameras.Settings;
using Xunit;

namespace Cameras.FrameGrabber.Tests
{
	public class FailureMappingTests
	{
		[Theory]
		[InlineData(WebExceptionStatus.ConnectFailure, CaptureFailureReason.ConnectionFailed)]
		[InlineData(WebExceptionStatus.RequestProhibitedByProxy, CaptureFailureReason.ProxyAuthenticationNeeded)]
		[InlineData(WebExceptionStatus.Timeout, CaptureFailureReason.CameraNotFound)]
		[InlineData(WebExceptionStatus.RequestCanceled, CaptureFailureReason.RequestAbortedByUser)]
		[InlineData(WebExceptionStatus.ConnectionClosed, CaptureFailureReason.CameraNotFound)]
		[InlineData(WebExceptionStatus.NameResolutionFailure, CaptureFailureReason.CameraNotFound)]
		public void WebExceptionExaminerGivesTheReasonOfEachStatus(WebExceptionStatus status, CaptureFailureReason reason)
		{
			// A WebException built from a message and a status carries no response, so the
			// examiner has only its Status to go on.
			FailureDetails details = new WebExceptionExaminer().GetFailureDetails(new WebException("failed", status));

			Assert.Equal(reason, details.Reason);
			// Every mapping must also give a description, not just a reason.
			Assert.False(string.IsNullOrEmpty(details.Description));
		}

		[Theory]
		[InlineData(401, CaptureFailureReason.AccessDenied)]
		[InlineData(403, CaptureFailureReason.AccessDenied)]
		[InlineData(404, CaptureFailureReason.CameraNotFound)]
		[InlineData(407, CaptureFailureReason.ProxyAuthenticationNeeded)]
		[InlineData(502, CaptureFailureReason.PreviewNotAvailable)]
		[InlineData(500, CaptureFailureReason.CameraNotFound)]
		public void WebExceptionExaminerGivesTheReasonOfEachHttpStatus(int httpStatus, CaptureFailureReason reason)
		{
			int port = Support.FreePort();
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				listener.Start();
				// The callback answers the single request with the chosen status and closes it; it
				// must be registered before the request, or GetResponse would wait until it times
				// out.
				listener.BeginGetContext(result =>
				{
					HttpListenerContext context = listener.EndGetContext(result);
					context.Response.StatusCode = httpStatus;
					context.Response.Close();
				}, null);
				// A status of 400 or more makes GetResponse throw a WebException that carries the
				// response, so the reason comes from its code: 502 gives PreviewNotAvailable,
				// while 500 gives CameraNotFound.
				var exception = Assert.Throws<WebException>(() => WebRequest.Create("http://127.0.0.1:" + port + "/").GetResponse());

				Assert.Equal(reason, new WebExceptionExaminer().GetFailureDetails(exception).Reason);
			}
		}

		[Theory]
		[InlineData(VideoFormats.Jpeg, "HttpBasedImageUrlTester", "IpCameraFrameGrabber")]
		[InlineData(VideoFormats.Mjpeg, "HttpBasedImageUrlTester", "MjpegStreamSource")]
		[InlineData(VideoFormats.Mpeg4, "RtspImageUrlTester", "RtspVideoSource")]
		[InlineData(VideoFormats.H264, "RtspImageUrlTester", "RtspVideoSource")]
		[InlineData(VideoFormats.Onvif, null, "MjpegStreamSource")]
		[InlineData(VideoFormats.H265, null, "MjpegStreamSource")]
		public void EachVideoFormatGetsATesterAndASourceThatCanPlayIt(VideoFormats format, string tester, string source)
		{
			IImageUrlTester urlTester = new ImageUrlTesterFactory().CreateImageUrlTester(new ImageCommand("/video", format), "Generic", "MjpegCamera");
			IPCameraCaptureSettings settings = Support.Settings("Generic", "MjpegCamera", 80);

			// Formats with no tester (Onvif, H265) give null, compared here as a null type name.
			Assert.Equal(tester, urlTester == null ? null : urlTester.GetType().Name);
			using (IVideoSource videoSource = VideoSourceFactory.Instance.CreateVideoSource("http://127.0.0.1/video", settings, format))
			{
				Assert.Equal(source, videoSource.GetType().Name);
			}
		}
	}
}
