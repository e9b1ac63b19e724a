/*
 * Opens an HTTP camera URL on a background thread, checks that the response is a multipart stream,
 * and cuts JPEG frames out of it. Start sets the running flag and launches DownloadStream.
 * DownloadStream builds an authenticated request, reads the boundary from the Content-Type header
 * and passes the response stream to ReadFrames. ReadFrames fills one shared buffer in reads of up
 * to 1 KB, finds a JPEG start marker and then searches for the boundary. The bytes in between are
 * decoded into a Bitmap and raised through NewFrameGrabbed when the frame-rate manager allows it.
 * The volatile running flag is the stop signal: Stop and Dispose clear it, the loop checks it
 * before each read, and the failure paths clear it before raising FrameGrabbingError.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Drawing;
using System.Threading;
using System.Globalization;
using Cameras.FrameGrabber.Properties;
using System.Net.NetworkInformation;
using System.Diagnostics;
using Cameras.Settings;
using System.Runtime.InteropServices;
using Cameras.FrameGrabber;
using ByteSearch;

namespace MjpegFrameGrabbing
{
    internal sealed class MjpegStreamSource : IVideoSource
    {
        #region Private Fields

        /// <summary>
        /// Asked once per complete frame whether that frame is decoded and raised; also supplies
        /// the current frame rate.
        /// </summary>
        private readonly IFrameRateManager frameRateManager;

        private readonly string url;

        private readonly string password;

        private readonly string userName;

        /// <summary>
        /// Volatile because Start, Stop and Dispose write it on the caller's thread while the
        /// download loop reads it on its own thread.
        /// </summary>
        private volatile bool isRunning;

        /// <summary>
        /// ASCII bytes of the boundary parameter from the Content-Type header, set once per
        /// download before ReadFrames runs.
        /// </summary>
        private byte[] boundaryBytes;

        /// <summary>
        /// 3 MB (3145728-byte) working buffer allocated in ReadFrames; the frame being assembled
        /// always begins at index 0 or later, followed by any bytes read past it.
        /// </summary>
        private byte[] frameBuffer;

        /// <summary>
        /// Started when frame reading begins, so frame timestamps are seconds since the first read
        /// rather than clock times.
        /// </summary>
        private readonly Stopwatch stopwatch;

        /// <summary>
        /// The JPEG start-of-image bytes FF D8 plus the FF that opens the next marker; used to find
        /// where each image begins.
        /// </summary>
        private static readonly byte[] JpegStartMarker = {0xFF, 0xD8, 0xFF};

        private AudioFormat audioFormat;
        #endregion Private Fields

        #region Events

        public event EventHandler<NewFrameGrabbedEventArgs> NewFrameGrabbed;

        public event EventHandler<NewAudioSampleGrabbedEventArgs> NewAudioSampleArrived;

        public event EventHandler<FrameGrabbingErrorEventArgs> FrameGrabbingError;

        /// <summary>
        /// Raised only by Stop, not by Dispose and not when the download ends on its own.
        /// </summary>
        public event EventHandler GrabbingStopped;
        #endregion Events

        #region Properties

        public bool IsRunning
        {
            get
            {
                return isRunning;
            }
            private set
            {
                isRunning = value;
            }
        }

        public double CurrentFrameRate
        {
            get
            {
                return frameRateManager.CurrentFrameRate;
            }
        }

        public AudioFormat AudioFormat
        {
            get
            {
                return audioFormat;
            }
            private set
            {
                audioFormat = value;
            }
        }

        /// <summary>
        /// Reads and writes go straight to the frame-rate manager that the running download loop
        /// consults for each frame.
        /// </summary>
        public FrameRateLevel PreferredFrameRate
        {
            get
            {
                return frameRateManager.PreferredFrameRateLevel;
            }
            set
            {
                frameRateManager.PreferredFrameRateLevel = value;
            }
        }
        #endregion Properties

        #region Constructor

        /// <summary>
        /// Only the user name and password are copied from the settings; nothing is opened until
        /// Start.
        /// </summary>
        public MjpegStreamSource(string motionJpegUrl, IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            frameRateManager = FrameRateManagerFactory.CreateFrameRateManager();

            url = motionJpegUrl;
            userName = ipCameraCaptureSettings.UserName;
            password = ipCameraCaptureSettings.Password;

            stopwatch = new Stopwatch();
        }
        #endregion Constructor

        #region Public Methods

        public void Start()
        {
            // The flag is set before the thread starts so that the read loop's first check does
            // not exit at once.
            IsRunning = true;
            Thread downloadThread = CreateDownloadThread();
            downloadThread.Start();
        }

        public void Stop()
        {
            // Only clears the flag; the download thread sees it at its next loop check, so a frame
            // already being read can still be raised after this returns.
            IsRunning = false;
            OnGrabbingStopped();
        }

        public void Dispose()
        {
            // Same stop signal as Stop, but GrabbingStopped is not raised.
            IsRunning = false;
        }
        #endregion Public Methods

        #region Private Methods

        private Thread CreateDownloadThread()
        {
            // A background thread does not keep the process alive, and naming it after the URL
            // identifies it when debugging.
            return new Thread(DownloadStream)
            {
                Priority = ThreadPriority.Lowest,
                Name = url,
                IsBackground = true
            };
        }

        /// <summary>
        /// Runs on the download thread, so every event raised from here reaches handlers on that
        /// thread.
        /// </summary>
        private void DownloadStream()
        {
            HttpWebRequest httpWebRequest = null;
            try
            {
                httpWebRequest = CreateHttpWebRequest();
                // Blocks until headers arrive or the 30-second timeout set in CreateHttpWebRequest
                // expires, which surfaces as a WebException.
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                string contentType = httpWebResponse.ContentType;
                if (!IsMultipartContentType(contentType))
                {
                    IsRunning = false;
                    OnFrameGrabbingError(CaptureFailureReason.ContentTypeError, Resources.ContentTypeErrorMessage());
                    return;
                }

                Stream responseStream = httpWebResponse.GetResponseStream();

                // For example "multipart/x-mixed-replace; boundary=frame" yields "frame", which
                // becomes the byte pattern separating frames.
                string contentBoundaryParameter = GetBoundary(contentType);
                boundaryBytes = GetAsciiBytes(contentBoundaryParameter);
                ReadFrames(responseStream);
            }
            catch (WebException webException)
            {
                WebExceptionExaminer webExceptionExaminer = new WebExceptionExaminer();
                FailureDetails failureDetails = webExceptionExaminer.GetFailureDetails(webException);

                IsRunning = false;
                OnFrameGrabbingError(failureDetails.Reason, failureDetails.Description);
            }
            catch (IOException)
            {
                // An IOException while no network is available is reported as a network failure;
                // otherwise it is handled like the decode errors below.
                if (NetworkInterface.GetIsNetworkAvailable() == false)
                {
                    IsRunning = false;
                    OnFrameGrabbingError(CaptureFailureReason.NetworkFailed, Resources.NetworkFailedMessage());
                    return;
                }
                ReportPreviewNotAvailable();
            }
            catch (ArgumentException)
            {
                ReportPreviewNotAvailable();
            }
            catch (ExternalException)
            {
                ReportPreviewNotAvailable();
            }
            finally
            {
                // releases the response and its connection however the download ended
                httpWebRequest?.Abort();
            }
        }

        /// <summary>
        /// Checks the flag first so that a failure after Stop or Dispose, such as the closed stream
        /// failing a read, is not reported; only the first report clears the flag and raises the
        /// error.
        /// </summary>
        private void ReportPreviewNotAvailable()
        {
            if (IsRunning)
            {
                IsRunning = false;
                OnFrameGrabbingError(CaptureFailureReason.PreviewNotAvailable, string.Empty);
            }
        }

        private HttpWebRequest CreateHttpWebRequest()
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Timeout = 30000;
            // Giving the request a group name from this instance's hash code keeps its connections
            // apart from other requests in the shared connection pool.
            httpWebRequest.ConnectionGroupName = GetHashCode().ToString(CultureInfo.InvariantCulture);
            httpWebRequest.Credentials = CreateCredentials();
            return httpWebRequest;
        }

        private NetworkCredential CreateCredentials()
        {
            return new NetworkCredential
            {
                UserName = userName,
                Password = password
            };
        }

        /// <summary>
        /// Accepts a media type whose part before '/' is exactly "multipart", or any header
        /// containing "boundary" (case-sensitive here, unlike the search in GetBoundaryValueIndex).
        /// </summary>
        private static bool IsMultipartContentType(string contentType)
        {
            return contentType.Split('/')[0] == "multipart" || contentType.Contains("boundary");
        }

        private void OnFrameGrabbingError(CaptureFailureReason captureFailureReason, string captureFailureDescription)
        {
            var frameGrabbingErrorEventArgs = new FrameGrabbingErrorEventArgs(captureFailureReason, captureFailureDescription);
            EventHandler<FrameGrabbingErrorEventArgs> handler = FrameGrabbingError;
            if (handler != null) handler(this, frameGrabbingErrorEventArgs);
        }

        private string GetBoundary(string contentType)
        {
            int boundaryValueIndex = GetBoundaryValueIndex(contentType);
            // Everything after '=' is kept, then leading and trailing spaces and quotes are
            // trimmed, so boundary="abc" gives abc.
            return contentType.Substring(boundaryValueIndex).Trim(new[] {' ', '"'});
        }

        private int GetBoundaryValueIndex(string contentType)
        {
            int index = contentType.IndexOf("boundary", 0, StringComparison.OrdinalIgnoreCase);
            if (index == -1)
            {
                IsRunning = false;
                OnFrameGrabbingError(CaptureFailureReason.ContentTypeError, Resources.ContentTypeErrorMessage());
            }
            // Starts 8 characters past the match, the length of "boundary", and returns the index
            // just after the '='.
            index = contentType.IndexOf("=", index + 8, StringComparison.OrdinalIgnoreCase);
            return index + 1;
        }

        private void ReadFrames(Stream responseStream)
        {
            frameBuffer = new byte[3145728];
            bool foundBeginMark = false;
            int totalBytesRead = 0;
            int jpegStartIndex = 0;
            int endMarkIndex = 0;

            stopwatch.Start();
            while (IsRunning)
            {
                // Appends at most 1024 bytes after the data already held, so a frame grows in the
                // buffer across many reads.
                int bytesRead = responseStream.Read(frameBuffer, totalBytesRead, 1024);
                // Zero bytes means the server closed the stream.
                if (bytesRead == 0)
                {
                    ReportPreviewNotAvailable();
                    break;
                }
                totalBytesRead += bytesRead;
                if (!foundBeginMark)
                {
                    jpegStartIndex = FindJpegStart(totalBytesRead);
                    foundBeginMark = jpegStartIndex != -1;
                    if (!foundBeginMark)
                    {
                        // Without a start marker the bytes are dropped and the next read fills the
                        // buffer from index 0 again.
                        totalBytesRead = 0;
                        continue;
                    }
                    // The boundary search starts right after the marker, so the marker bytes are
                    // not searched.
                    endMarkIndex = jpegStartIndex + JpegStartMarker.Length;
                }
                int searchCount = totalBytesRead - endMarkIndex;
                int boundaryIndex = FindBoundary(endMarkIndex, searchCount);
                if (boundaryIndex != -1)
                {
                    // When the manager declines, the frame is still consumed below; it is just not
                    // decoded.
                    if (frameRateManager.ConfirmNewFrameProcessing())
                    {
                        Image image = ExtractImage(jpegStartIndex, boundaryIndex);
                        OnNewFrameGrabbed(image, stopwatch.Elapsed.TotalSeconds);
                    }

                    // Keeps the bytes after the boundary at the front of the buffer, where the
                    // next pass looks for the next JPEG start.
                    totalBytesRead = ShiftRemainingBytes(boundaryIndex, totalBytesRead);
                    foundBeginMark = false;
                }
                else
                {
                    // Backing up by the boundary length means a boundary split across two reads is
                    // still found: after 2048 bytes with a 10-byte boundary, the next search
                    // starts at 2038.
                    endMarkIndex = totalBytesRead - boundaryBytes.Length;
                }
            }
            // Reached when the flag is cleared or the stream ends.
            responseStream.Close();
        }

        private int FindJpegStart(int count)
        {
            return ByteSequenceSearch.IndexOfSequence(frameBuffer, JpegStartMarker, 0, count);
        }

        private int FindBoundary(int startIndex, int count)
        {
            return ByteSequenceSearch.IndexOfSequence(frameBuffer, boundaryBytes, startIndex, count);
        }

        /// <summary>
        /// With 5000 bytes held, a boundary at 4000 and a 10-byte boundary, bytes 4010 to 4999 move
        /// to index 0 and 990 is returned as the new fill level.
        /// </summary>
        private int ShiftRemainingBytes(int endMarkIndex, int totalBytesRead)
        {
            int remainderStart = endMarkIndex + boundaryBytes.Length;
            int remainderLength = totalBytesRead - remainderStart;
            Array.Copy(frameBuffer, remainderStart, frameBuffer, 0, remainderLength);
            Array.Clear(frameBuffer, remainderStart, remainderLength);
            return remainderLength;
        }

        private Image ExtractImage(int startJpegMark, int endMarkIndex)
        {
            // The image runs from the start marker up to the first byte of the boundary match, so
            // bytes between the JPEG data and the boundary text are included.
            int length = endMarkIndex - startJpegMark;
            byte[] array = new byte[length];
            Array.Copy(frameBuffer, startJpegMark, array, 0, length);
            return CreateBitmap(array);
        }

        private static Image CreateBitmap(byte[] imageBytes)
        {
            // The stream stays open because a Bitmap loaded from a stream needs that stream for as
            // long as the bitmap is used.
            MemoryStream stream = new MemoryStream(imageBytes);
            var bitmap = (Bitmap)Bitmap.FromStream(stream);
            NormalizeResolution(bitmap);
            return bitmap;
        }

        private static void NormalizeResolution(Bitmap bitmap)
        {
            // Every frame gets 96 DPI whatever the camera encoded, so frames from different
            // cameras draw at the same size.
            bitmap.SetResolution(96f, 96f);
        }

        private static byte[] GetAsciiBytes(string text)
        {
            return new ASCIIEncoding().GetBytes(text);
        }

        private void OnNewFrameGrabbed(Image image, double timestamp)
        {
            var newFrameGrabbedEventArgs = new NewFrameGrabbedEventArgs(image, timestamp);
            EventHandler<NewFrameGrabbedEventArgs> handler = NewFrameGrabbed;
            if (handler != null) handler(this, newFrameGrabbedEventArgs);
        }

        private void OnGrabbingStopped()
        {
            EventHandler handler = GrabbingStopped;
            if (handler != null) handler(this, EventArgs.Empty);
        }
        #endregion Private Methods
    }
}
