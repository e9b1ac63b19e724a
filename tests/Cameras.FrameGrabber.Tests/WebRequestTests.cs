using System.Net;
using Cameras.FrameGrabber.NewStreamIdentifier;
using Cameras.FrameGrabber.Properties;
using Xunit;
using Cam = StandInCamera.StandInCamera;

namespace Cameras.FrameGrabber.Tests
{
	/// <summary>
	/// WebRequestProcessorHelper's requests, configured for the brand, and the camera's response.
	/// </summary>
	public class WebRequestTests
	{
		/// <summary>Vividix requests carry HttpRequestConfigurator's headers and cookie (domain: the host name); other brands' are plain.</summary>
		[Theory]
		[InlineData("Vividix", "Vividix", true)]
		[InlineData("Generic", "MjpegCamera", false)]
		public void RequestIsConfiguredForTheBrand(string brand, string model, bool configured)
		{
			int port = Support.FreePort();
			// No user or password on the camera. The request still carries the test credentials.
			using (var camera = new Cam(port, null, null))
			{
				camera.Start();
				var helper = new WebRequestProcessorHelper();
				// The last argument is the host name that becomes the cookie domain.
				var request = helper.CreateHttpWebRequest("http://127.0.0.1:" + port + "/image.jpg", brand, model, Support.User, Support.Password, "127.0.0.1");
				// The response is disposed so its connection is released before the camera is.
				using (var response = helper.GetResponse(request))
				{
					Assert.Equal("image/jpeg", helper.GetContentType(response));
				}

				// The headers as sent, the cookie included.
				Assert.Equal(configured ? Resources.Cookie_Name + "=" + Resources.Cookie_PathValue : null, request.Headers[HttpRequestHeader.Cookie]);
				// The header values expected for a configured brand come from the resources. A
				// plain request sends neither header.
				Assert.Equal(configured ? Resources.Header_Language : null, request.Headers[HttpRequestHeader.AcceptLanguage]);
				Assert.Equal(configured ? Resources.UserAgent : null, request.UserAgent);
			}
		}
	}
}
