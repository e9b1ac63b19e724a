using System;

namespace Cameras.FrameGrabber
{
    /// <summary>
    /// Wraps a capture failure for event handlers. Both values are copied from the FailureDetails
    /// at construction and cannot be changed afterwards.
    /// </summary>
    public class ImageUrlFailedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the epicentre of the error.
        /// </summary>
        public CaptureFailureReason FailureReason { get; private set; }

        /// <summary>
        /// Gets an informative description of the error that occured during the connection process.
        /// Assuming this message does not contain sensitive information, it can be shown to the user to assist in diagnosing the problem.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Initializes the <see cref="ImageUrlFailedEventArgs"/> class.
        /// </summary>
        public ImageUrlFailedEventArgs(FailureDetails failureDetails)
        {
            FailureReason = failureDetails.Reason;
            Description = failureDetails.Description;
        }
    }
}
