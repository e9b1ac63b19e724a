/*
 * Finds a working camera image URL on a low-priority background thread and reports the result
 * through events. Start creates a fresh thread for each call, and that thread runs the injected
 * synchronous retriever once. A non-null result raises ImageUrlRetrieved. A null result raises
 * ImageUrlRetrievalFailed, using the failure reason and description read back from the same
 * retriever. Both of these events fire on the worker thread, so handlers must marshal to a UI
 * thread themselves. Stop forwards to the retriever and then raises ImageUrlRetrievalStopped on
 * the caller's thread, without waiting for the worker.
 */
using System;
using System.Threading;
using Cameras.Settings;

namespace Cameras.FrameGrabber
{
    public class WorkingImageUrlRetrieverAsync : IWorkingImageUrlRetrieverAsync
    {
        /// <summary>
        /// The synchronous retriever that does the actual work; after a null result, its
        /// FailureReason and FailureDescription are read to build the failure event.
        /// </summary>
        private readonly IWorkingImageUrlRetriever _workingImageUrlRetriever;
        public WorkingImageUrlRetrieverAsync(IWorkingImageUrlRetriever workingImageUrlRetriever)
        {
            _workingImageUrlRetriever = workingImageUrlRetriever;
        }

        /// <summary>
        /// Occurs when a image url was discovered
        /// </summary>
        public event EventHandler<ImageUrlRetrievedEventArgs> ImageUrlRetrieved;

        /// <summary>
        /// Occurs when the image url could not be retrieved.
        /// </summary>
        public event EventHandler<ImageUrlRetrievalFailedEventArgs> ImageUrlRetrievalFailed;

        /// <summary>
        /// Occurs after the image url retrieval has been stopped
        /// </summary>
        public event EventHandler ImageUrlRetrievalStopped;
        
        /// <summary>
        /// Start retrieving image url async using provided ipCameraCaptureSettings
        /// </summary>
        public void Start(IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            // Each call builds a new thread, so calling Start twice runs two independent
            // retrievals against the same retriever.
            Thread thread = GetThread(ipCameraCaptureSettings);
            thread.Start();
        }

        /// <summary>
        /// Creates a thread which will attempt to get the correct image url using the specified ipCameraCaptureSettings
        /// </summary>
        private Thread GetThread(IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            // A background thread does not keep the process alive on exit, and lowest priority
            // keeps the probing from competing with other work.
            return new Thread(() => BeginRetrievingImageUrl(ipCameraCaptureSettings))
            {
                Name = "Image Url Retrieval Thread",
                IsBackground = true,
                Priority = ThreadPriority.Lowest
            };
        }

        private void BeginRetrievingImageUrl(IIPCameraCaptureSettings ipCameraCaptureSettings)
        {
            // Blocks the worker thread until the retriever returns; null means no working URL was
            // found.
            IImageCommand workingUrl = _workingImageUrlRetriever.GetWorkingImageUrl(ipCameraCaptureSettings);
            RaiseAppropriateEvent(workingUrl);
        }

        private void RaiseAppropriateEvent(IImageCommand workingUrl)
        {
            if (workingUrl != null)
            {
                ImageUrlRetrievedEventArgs imageUrlRetrievedEventArgs = GetImageUrlRetrievedEventArgs(workingUrl);
                OnImageUrlReceived(imageUrlRetrievedEventArgs);
            }
            else
            {
                // The failure details are read after GetWorkingImageUrl returns, so they reflect
                // the retriever's state from this attempt.
                ImageUrlRetrievalFailedEventArgs imageUrlRetrievalFailedEventArgs = GetImageUrlRetrievalFailedEventArgs(_workingImageUrlRetriever.FailureReason, _workingImageUrlRetriever.FailureDescription);
                OnImageUrlRetrievalFailed(imageUrlRetrievalFailedEventArgs);
            }
        }

        private ImageUrlRetrievalFailedEventArgs GetImageUrlRetrievalFailedEventArgs(CaptureFailureReason captureFailureReason, string localizedFailureDescription)
        {
            return new ImageUrlRetrievalFailedEventArgs(captureFailureReason, localizedFailureDescription);
        }

        private static ImageUrlRetrievedEventArgs GetImageUrlRetrievedEventArgs(IImageCommand imageCommand)
        {
            return new ImageUrlRetrievedEventArgs(imageCommand);
        }

        private void OnImageUrlReceived(ImageUrlRetrievedEventArgs e)
        {
            // Copying the delegate to a local first means that a subscriber removed on another
            // thread between the null check and the call cannot cause a NullReferenceException.
            EventHandler<ImageUrlRetrievedEventArgs> handler = ImageUrlRetrieved;
            if (handler != null) handler(this, e);
        }

        private void OnImageUrlRetrievalFailed(ImageUrlRetrievalFailedEventArgs e)
        {
            EventHandler<ImageUrlRetrievalFailedEventArgs> handler = ImageUrlRetrievalFailed;
            if (handler != null) handler(this, e);
        }

        protected virtual void RaiseWorkingImageUrlRetrievalStoppedEvent()
        {
            EventHandler handler = ImageUrlRetrievalStopped;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stop the image url retrieval
        /// </summary>
        public void Stop()
        {
            // Nothing here joins the worker thread, so the Stopped event can be raised while a
            // retrieval is still finishing.
            _workingImageUrlRetriever.Stop();
            RaiseWorkingImageUrlRetrievalStoppedEvent();
        }
    }
}
