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
            IWebRequestAuthenticator brand = BrandModelRepository.GetInstance().GetBrand(brandname, modelname); 

            if (brand != null)
            {
                brand.UserName = username;
                brand.Password = password;
                brand.DomainName = hostname;
                return brand.AuthenticateRequest((HttpWebRequest)WebRequest.Create(imagepath));
            }

            // No brand found, return a simple request without any authentication parameter.

            return (HttpWebRequest)WebRequest.Create(imagepath);
        }
    }
}
