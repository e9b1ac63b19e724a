/*
 * Puts HTTP request handling behind an interface: request creation with brand, model, credentials
 * and domain is passed to WebRequestBuilder, GetResponse blocks for the response and casts it, and
 * GetContentType reads its header.
 */
using System.Net;
using WebRequestFactory;

namespace Cameras.FrameGrabber.NewStreamIdentifier
{
    public sealed class WebRequestProcessorHelper : IWebRequestProcessorHelper
    {
        public HttpWebRequest CreateHttpWebRequest(string url, string brandName, string modelName, string userName, string password, string domainName)
        {
            return WebRequestBuilder.CreateConfiguredRequest(url, brandName, modelName, userName, password, domainName);
        }

        public HttpWebResponse GetResponse(HttpWebRequest httpWebRequest)
        {
            return (HttpWebResponse)httpWebRequest.GetResponse();
        }

        public string GetContentType(HttpWebResponse httpWebResponse)
        {
            return httpWebResponse.ContentType;
        }
    }
}
