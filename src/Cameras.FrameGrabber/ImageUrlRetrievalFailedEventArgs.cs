using System;

namespace Cameras.FrameGrabber
{
    public class ImageUrlRetrievalFailedEventArgs : EventArgs
    {
        /// <summary>
        /// The epicenter of the error.
        /// </summary>
        public CaptureFailureReason FailureReason { get; private set; }

        /// <summary>
        /// An informative description of the error that occurred during the connection process.
        /// </summary>
        public string FailureDescription { get; private set; }

        /// <summary>
        /// Both values are stored as given and stay fixed after construction.
        /// </summary>
        public ImageUrlRetrievalFailedEventArgs(CaptureFailureReason failureReason, string failureDescription)
        {
            FailureDescription = failureDescription;
            FailureReason = failureReason;
        }
    }
}
