/*
 * Chooses an image-URL tester for a camera's image command and grabs single JPEG frames over HTTP.
 * The factory tests the command for an HTTP-based URL first, then RTSP, and returns null when
 * neither matches. The grabber builds a fresh request on each Grab and keeps it in a field, so
 * Abort or Dispose can cancel a download in progress.
 */
using Cameras.JpegHttp;
using Cameras.Exceptions;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
namespace Cameras.FrameGrabber {
	public class ImageUrlTesterFactory : IImageUrlTesterFactory
	{
		public IImageUrlTester CreateHttpBasedImageUrlTester(string brandName, string modelName)
		{
			return new HttpBasedImageUrlTester(brandName, modelName);
		}

		public IImageUrlTester CreateRtspBasedImageUrlTester() {
			return new Cameras.Rtsp.RtspImageUrlTester();
		}

		#region IImageUrlTesterFactory Members
		/// <summary>
		/// HTTP is checked before RTSP, so a command reporting both gets the HTTP tester, and
		/// callers must handle a null result.
		/// </summary>
		public IImageUrlTester CreateImageUrlTester(IImageCommand imageCommand, string brandName, string modelName){
			if (imageCommand.IsHttpBasedImageUrl())
				return CreateHttpBasedImageUrlTester(brandName, modelName);

			if (imageCommand.IsRtspBasedImageUrl())
				return CreateRtspBasedImageUrlTester();

			return null;
		}

		#endregion
	}
}
namespace Cameras.Exceptions {
	internal sealed class CameraException : Exception
	{
		public CameraException(string message) : base(message){}
	}
}
namespace Cameras.JpegHttp {
	using Cameras.FrameGrabber;
	internal class HttpJpegFrameGrabber : IJpegFrameGrabber, IDisposable
	{
		private readonly string _url;
		private readonly NetworkCredential _credential;
		/// <summary>
		/// Holds only the latest request made by Grab, and Abort acts on that one.
		/// </summary>
		private HttpWebRequest _request;

		public HttpJpegFrameGrabber(string url, NetworkCredential credential)
		{
			this._url  = url;
			this._credential = credential;
		}

		public Image Grab() {
			_request = CreateHttpWebRequest();
			using (WebResponse response = _request.GetResponse()) {
				Stream stream = response.GetResponseStream();
				// The decoded image is copied before this using block disposes it and the response
				// closes, so the caller gets an image it can keep using.
				using (Image image = LoadImage(stream)) {
					return DSUtilities.Drawing.ImageUtilities.CreateDeepCopy(image);
				}
			}
		}

		private HttpWebRequest CreateHttpWebRequest()
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this._url);
			request.Credentials = this._credential;
			// The timeout is in milliseconds, so 30000 gives 30 seconds.
			request.Timeout = 30000;
			return request;
		}

		/// <summary>
		/// Returns null instead of throwing when the stream cannot be decoded as an image.
		/// </summary>
		private static Image LoadImage(Stream stream)
		{
			try {
				return Image.FromStream(stream);
			} catch (ArgumentException) {
				return null; //likely error image returned from Camera server.
			} catch (IOException) {
				return null; // image stream data corrupted
			}
		}

		#region IJpegFrameGrabber Members
		public void Abort()
		{
			if(this._request != null) this._request.Abort();
		}

		#endregion
		#region IDisposable Members
		public void Dispose() {
			this.Abort();
			this._request = null;
		}

		#endregion
	}
}
