using System.Net;
using Authenticators;
using BrandModels;

namespace WebRequestFactory
{
    /// <summary>
    /// Decides which request authenticator to use regarding camera brand name and model name.
    /// </summary>
    static class WebRequestBuilder
    {
        internal static HttpWebRequest CreateConfiguredRequest(string imagepath, string brandname, string modelname, string username, string password, string hostname)
        {
            // A null authenticator means no brand and model match was found.
            IWebRequestAuthenticator authenticator = BrandModelRepository.GetInstance().GetAuthenticator(brandname, modelname); 

            if (authenticator != null)
            {
                // Credentials and host must be set before AuthenticateRequest is called, which
                // uses them.
                authenticator.UserName = username;
                authenticator.Password = password;
                authenticator.DomainName = hostname;
                // The HttpWebRequest cast throws InvalidCastException for a path whose scheme is
                // not HTTP or HTTPS.
                return authenticator.AuthenticateRequest((HttpWebRequest)WebRequest.Create(imagepath));
            }

            // No brand found, return a simple request without any authentication parameter.

            return (HttpWebRequest)WebRequest.Create(imagepath);
        }
    }
}
