/*
 * Maps a WebException from a failed camera request to a FailureDetails pair of failure reason and
 * resource message. GetFailureDetails switches on the exception's Status and hands protocol errors
 * and closed connections to helpers that map the HTTP status code. After that mapping, a
 * ConnectionFailed or CameraNotFound result is replaced by NetworkFailed when the machine reports
 * no network available, so a local outage is not reported as a missing camera. The class keeps no
 * state between calls.
 */
using System;
using Cameras.FrameGrabber.Properties;
using System.Net;
using System.Net.NetworkInformation;

namespace Cameras.FrameGrabber
{
    /// <summary>
    /// Represents the class capable to examine WebExceptions.
    /// </summary>
    public class WebExceptionExaminer : IWebExceptionExaminer
    {
        /// <summary>
        /// Gets the Failure Details of the Exception.
        /// </summary>
        public FailureDetails GetFailureDetails(WebException exception)
        {
            // A null exception is rejected at once with ArgumentNullException naming the
            // parameter, before its Status is read.
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            FailureDetails failureDetails;

            switch (exception.Status)
            {
                case WebExceptionStatus.ConnectFailure:
                    failureDetails = CreateFailureDetails(CaptureFailureReason.ConnectionFailed, Properties.Resources.ConnectionFailedMessage());
                    break;

                case WebExceptionStatus.ProtocolError:
                    // The response is cast to HttpWebResponse so GetProtocolErrorDetails can map
                    // its StatusCode, for example 403 Forbidden to AccessDenied.
                    failureDetails = GetProtocolErrorDetails((HttpWebResponse)exception.Response);
                    break;

                case WebExceptionStatus.RequestProhibitedByProxy:
                    failureDetails = CreateFailureDetails(CaptureFailureReason.ProxyAuthenticationNeeded, Properties.Resources.ProxyAuthenticationNeededMessage());
                    break;

                // ServerProtocolViolation and Timeout fall through to the same CameraNotFound
                // result.
                case WebExceptionStatus.ServerProtocolViolation:
                case WebExceptionStatus.Timeout:
                    failureDetails = CreateFailureDetails(CaptureFailureReason.CameraNotFound, Properties.Resources.CameraNotFoundMessage());
                    break;

                case WebExceptionStatus.RequestCanceled:
                    failureDetails = CreateFailureDetails(CaptureFailureReason.RequestAbortedByUser, Properties.Resources.RequestAbortedByUserMessage());
                    break;

                case WebExceptionStatus.ConnectionClosed:
                    // The response may be absent here; the null check on the next line substitutes
                    // NotFound in that case.
                    var response = (HttpWebResponse)exception.Response;
                    // Only a response with 200 OK leads to ContentTypeError; a missing response
                    // becomes NotFound and so maps to CameraNotFound.
                    HttpStatusCode statusCode = response == null ? HttpStatusCode.NotFound : response.StatusCode;
                    failureDetails = GetConnectionClosedDetails(statusCode);
                    break;

                default:
                    // Every status not listed above, such as NameResolutionFailure, is reported as
                    // CameraNotFound and may still become NetworkFailed below.
                    failureDetails = CreateFailureDetails(CaptureFailureReason.CameraNotFound, Properties.Resources.CameraNotFoundMessage());
                    break;
            }

            // Only these two reasons are checked against the network state. For example, a Timeout
            // first yields CameraNotFound and becomes NetworkFailed if the machine is offline,
            // while AccessDenied or ProxyAuthenticationNeeded are kept as they are.
            if (failureDetails.Reason == CaptureFailureReason.ConnectionFailed || failureDetails.Reason == CaptureFailureReason.CameraNotFound)
            {
                if (IsNetworkOffline())
                {
                    failureDetails = CreateFailureDetails(CaptureFailureReason.NetworkFailed, Properties.Resources.NetworkFailedMessage());
                }
            }

            return failureDetails;
        }

        /// <summary>
        /// Creates a new instance of the FailureDetails type.
        /// </summary>
        /// <param name="reason">The Capture Failure Reason.</param>
        /// <param name="description">The FailureDescription.</param>
        /// <returns>The new instance.</returns>
        private static FailureDetails CreateFailureDetails(CaptureFailureReason reason, string description)
        {
            return new FailureDetails(reason, description);
        }

        /// <summary>
        /// Gets Failure Details for capturing failures.
        /// </summary>
        /// <param name="webResponse">The WebResponse</param>
        /// <returns>The failure details.</returns>
        private static FailureDetails GetProtocolErrorDetails(HttpWebResponse webResponse)
        {
            // Gateway errors mean the server answered but had no preview, so they get their own
            // reason. Any other code, for example 500 InternalServerError, falls to the default
            // CameraNotFound.
            switch (webResponse.StatusCode)
            {
                case HttpStatusCode.BadGateway:
                case HttpStatusCode.GatewayTimeout:
                    return CreateFailureDetails(CaptureFailureReason.PreviewNotAvailable, Properties.Resources.PreviewNotAvailableMessage());

                case HttpStatusCode.NotFound:
                case HttpStatusCode.RequestTimeout:
                case HttpStatusCode.ServiceUnavailable:
                    return CreateFailureDetails(CaptureFailureReason.CameraNotFound, Properties.Resources.CameraNotFoundMessage());

                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.Forbidden:
                    return CreateFailureDetails(CaptureFailureReason.AccessDenied, Properties.Resources.AccessDeniedMessage());

                case HttpStatusCode.UseProxy:
                case HttpStatusCode.ProxyAuthenticationRequired:
                    return CreateFailureDetails(CaptureFailureReason.ProxyAuthenticationNeeded, Properties.Resources.ProxyAuthenticationNeededMessage());

                default:
                    return CreateFailureDetails(CaptureFailureReason.CameraNotFound, Properties.Resources.CameraNotFoundMessage());
            }
        }

        /// <summary>
        /// Examines whether the network is offline.
        /// </summary>
        private static bool IsNetworkOffline()
        {
            // GetIsNetworkAvailable is true when any network connection is available, so this
            // returns true only when none is.
            return !NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Gets Failure Details for Connection closed
        /// </summary>
        private static FailureDetails GetConnectionClosedDetails(HttpStatusCode statusCode)
        {
            // Any status other than OK, including the NotFound substituted for a missing response,
            // is treated as an unreachable camera.
            if (statusCode != HttpStatusCode.OK)
                return CreateFailureDetails(CaptureFailureReason.CameraNotFound, Properties.Resources.CameraNotFoundMessage());

            // Web Server is up and running. The reported Content-Type is not video.
            return CreateFailureDetails(CaptureFailureReason.ContentTypeError, Properties.Resources.ContentTypeErrorMessage());
        }
    }
}
