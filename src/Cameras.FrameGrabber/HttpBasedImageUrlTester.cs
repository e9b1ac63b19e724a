/*
 * Checks whether a camera returns image or multipart stream content for an HTTP path.
 * IsImageUrlWorking substitutes credentials into the URL and gets a brand-configured request from
 * WebRequestBuilder. It then adds a timeout, credentials and a private connection group, and
 * checks the response content type. Web failures raise ImageUrlFailed with details from
 * WebExceptionExaminer and return false. The pending request is kept so Stop can abort it.
 */
using System;
using System.Globalization;
using System.Net;
using WebRequestFactory;

namespace Cameras.FrameGrabber
{
    public class HttpBasedImageUrlTester : IImageUrlTester
    {
        #region Member Variables
        private readonly string m_brandName;
        private readonly string m_modelName;
        private HttpWebRequest m_request;
        private EventHandler<ImageUrlFailedEventArgs> ImageUrlFailedEvent;
        #endregion

        #region Class Operations

        public HttpBasedImageUrlTester(string brandName, string modelName)
        {
            this.m_modelName = modelName;
            m_brandName = brandName;
            SetInstanceDefaults();
        }

        private void SetInstanceDefaults()
        {
            // Applied to each request as 100000 ms; callers may change it between checks.
            RequestTimeout = TimeSpan.FromSeconds(100);
        }

        public event EventHandler<ImageUrlFailedEventArgs> ImageUrlFailed
        {
            add { ImageUrlFailedEvent += value; }
            remove { ImageUrlFailedEvent -= value; }
        }

        private void OnImageUrlFailedEvent(ImageUrlFailedEventArgs e)
        {
            // Copying the delegate keeps a handler removed between the null check and the call
            // from leaving a null invocation.
            EventHandler<ImageUrlFailedEventArgs> tempEvent = ImageUrlFailedEvent;
            if (tempEvent != null)
            {
                tempEvent(this, e);
            }
        }
        #endregion

        #region Properties
        public TimeSpan RequestTimeout { get; set; }
        #endregion
        
        #region IImageUrlTester Members

        public bool IsImageUrlWorking(string imagePath, string ipAddress, int httpPort, string userName, string password)
        {
            try
            {
                var url = constructUrl(imagePath, ipAddress, httpPort, userName, password);

                m_request = getHttpRequest(ipAddress, httpPort, userName, password, url);

                // Blocks until headers arrive or the timeout elapses; timeouts and HTTP error
                // statuses surface as WebException.
                WebResponse response = m_request.GetResponse();

                string contentType = response.ContentType;

                // Only the content type is needed, so the response is closed before it is
                // examined. The "image" test is case-sensitive and matches anywhere in the type,
                // while the multipart prefix check ignores case.
                response.Close();

                // Accept image or stream only
                return contentType.Contains("image") || contentType.StartsWith("multipart/x-mixed-replace", StringComparison.OrdinalIgnoreCase);
            }
            catch (WebException e)
            {
                // Only WebException becomes an event and a false result; other exceptions reach
                // the caller.
                var details = new WebExceptionExaminer().GetFailureDetails(e);
                OnImageUrlFailedEvent(new ImageUrlFailedEventArgs(details));
                return false;
            }
        }

        private static string constructUrl(string url, string ip, int httpPort, string username, string password)
        {
            // Every {UserName} and {Password} token anywhere in the formatted URL is replaced with
            // the given values.
            string connectionUrl = String.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/{2}", ip, httpPort, url);
            connectionUrl = connectionUrl.Replace("{UserName}", username);
            connectionUrl = connectionUrl.Replace("{Password}", password);
            return connectionUrl;
        }

        private HttpWebRequest getHttpRequest(string ip, int httpPort, string username, string password, string url)
        {
            HttpWebRequest webRequest =
                WebRequestBuilder.CreateConfiguredRequest(url, m_brandName, m_modelName, username, password, ip);
            webRequest.Timeout = (int)RequestTimeout.TotalMilliseconds;

            setRequestCredentialInfo(webRequest, username, password);

            // Hash code plus a new GUID differs on each call, so no request shares a pooled
            // keep-alive connection with another.
            webRequest.ConnectionGroupName = getConnectionGroupName();

            return webRequest;
        }
        
        private static void setRequestCredentialInfo(HttpWebRequest webRequest, string username, string password)
        {
            webRequest.Credentials = new NetworkCredential
            {
                UserName = username,
                Password = password
            };
        }

        /// <summary>
        /// Finds unique connection group name for this connection.
        /// </summary>
        private string getConnectionGroupName()
        {
            return string.Format("{0}{1}", GetHashCode().ToString(CultureInfo.InvariantCulture), Guid.NewGuid());
        }
        public void Stop()
        {
            // Aborting makes a pending GetResponse throw WebException, so the check raises
            // ImageUrlFailed and returns false.
            if (m_request != null) m_request.Abort();
        }

        #endregion
    }
}
