using System.Collections.Generic;
using System.Net;
using Authenticators;
using Cameras.FrameGrabber.Properties;

namespace CameraRequestAuth
{
    /// <summary>
    /// Keeps the credentials for a device and adds the package header to its web requests
    /// </summary>
    internal sealed class RequestAuthenticator : IWebRequestAuthenticator
    {
        /// <summary>
        /// Package header values
        /// </summary>
        private static readonly Dictionary<string, List<string>> PackageIdHeader = new Dictionary<string, List<string>>
                                                                                      {
                                                                                          {
                                                                                              "Accept-Encoding",
                                                                                              new List<string>
                                                                                                  {"gzip"}
                                                                                              }
                                                                                      };

        /// <summary>
        /// Gets or sets the user name
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the domain name
        /// </summary>
        public string DomainName { get; set; }

        /// <summary>
        /// Adds the package header to the request
        /// </summary>
        /// <param name="httpWebRequest">HTTP web request</param>
        /// <returns>modified HTTP web request</returns>
        public HttpWebRequest AuthenticateRequest(HttpWebRequest httpWebRequest)
        {
            // Mutates the passed request and returns that same instance. The value is PackageId
            // directly followed by PackageName, with no separator. WebHeaderCollection.Add appends
            // to an existing header, so authenticating one request twice leaves both copies in it.
            httpWebRequest.Headers.Add(Resources.PackageIdHeader, Resources.PackageId + Resources.PackageName);
            return httpWebRequest;
        }

        /// <summary>
        /// Checks whether a header holds the given value
        /// </summary>
        /// <param name="headerName">Header name</param>
        /// <param name="value">Header value</param>
        /// <returns>True if the header holds the value</returns>
        public static bool HasHeaderValue(string headerName, string value)
        {
            // Looks only at the static table, never at a request. The table holds just
            // Accept-Encoding with gzip and both lookups are case-sensitive, so
            // ("Accept-Encoding", "gzip") is true but "accept-encoding" is false. A null name
            // throws.
            return PackageIdHeader.ContainsKey(headerName) && PackageIdHeader[headerName].Contains(value);
        }
    }
}
