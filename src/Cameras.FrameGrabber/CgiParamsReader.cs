/*
 * Fetches a camera's parameter text over HTTP. GetParams builds a request from the capture
 * settings, gets the response, opens its stream and reads the whole body as text. Any error while
 * getting the response is reported as null rather than an exception. While opening the stream, a
 * closed, canceled or timed-out connection also gives null, and other stream errors are rethrown.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Cameras.Settings;


namespace Cameras.FrameGrabber
{
    /// <summary>
    /// Reads params from cgi responses.
    /// </summary>
    public class CgiParamsReader : ICgiParamsReader
    {
        #region ICGIParametersReader Members

        /// <summary>
        /// Returns list of params in key="value" format, separated by new line character
        /// </summary>
        /// <param name="captureSettings">The capture settings.</param>
        /// <returns>null if operation fails, parameters in key=value format otherwise</returns>
        public string GetParams(IIPCameraCaptureSettings captureSettings)
        {
            WebRequest req = CreateRequest(captureSettings);

            WebResponse response = ReceiveResponse(req);
            // ReceiveResponse swallows every exception, so unreachable hosts, rejected credentials
            // and HTTP error statuses all end here as null.
            if (response == null)
                return null;

            using (response)
            {
                Stream istream = GetResponseStream(response);
                if (istream == null)
                    return null;

                string data = ReadData(istream);

                istream.Dispose();

                return data;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the response stream.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns></returns>
        private static Stream GetResponseStream(WebResponse response)
        {
            try
            {
                return response.GetResponseStream();
            }
            catch (WebException we)
            {
                // Only these three statuses count as a soft failure mapped to null; any other
                // WebException propagates to the caller of GetParams.
                if (we.Status == WebExceptionStatus.ConnectionClosed ||
                    we.Status == WebExceptionStatus.RequestCanceled ||
                    we.Status == WebExceptionStatus.Timeout)
                {
                    return null;
                }

                throw;
            }
        }

        /// <summary>
        /// Receives the response.
        /// </summary>
        /// <param name="req">The req.</param>
        /// <returns></returns>
        private static WebResponse ReceiveResponse(WebRequest req)
        {
            try
            {
                return req.GetResponse();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the data.
        /// </summary>
        /// <param name="istream">The istream.</param>
        /// <returns></returns>
        private static string ReadData(Stream istream)
        {
            // Decodes as UTF-8 unless a byte order mark in the stream names another encoding, and
            // reads everything up to the end of the body.
            using (StreamReader sr = new StreamReader(istream, Encoding.UTF8, true))
            {
                return sr.ReadToEnd();
            }
        }

        
        private static WebRequest CreateRequest(IIPCameraCaptureSettings captureSettings)
        {
            // The model's stream info command is appended directly after the port with no
            // separator, so it is expected to start with a slash.
            var webRequest = WebRequest.Create(new Uri(String.Format(CultureInfo.InvariantCulture, 
                @"http://{0}:{1}{2}", 
                captureSettings.IPAddress, captureSettings.HttpPort, captureSettings.Model.StreamInfoRetrievalCmd)));
            // The timeout is in milliseconds, so a camera that does not answer is abandoned after
            // 30 seconds.
            webRequest.Timeout = 30000;

            // Credentials are attached only when the settings require authentication; otherwise
            // the request is sent without any.
            if (captureSettings.IsAuthenticationRequired)
                webRequest.Credentials = new NetworkCredential(captureSettings.UserName, captureSettings.Password);
            return webRequest;
        }

        #endregion
    }
}
