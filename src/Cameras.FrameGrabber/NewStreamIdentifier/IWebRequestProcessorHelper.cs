/*
 * Declares the HTTP steps of building a request from a URL, brand, model and credentials, getting
 * its response, and reading the response content type.
 */
using System.Net;

namespace Cameras.FrameGrabber.NewStreamIdentifier
{
	public interface IWebRequestProcessorHelper
	{
		HttpWebRequest CreateHttpWebRequest(string url, string brandName, string modelName, string userName, string password, string domainName);

		HttpWebResponse GetResponse(HttpWebRequest httpWebRequest);

		string GetContentType(HttpWebResponse httpWebResponse);
	}
}
