using System;
using Cameras.FrameGrabber;
using System.Runtime.InteropServices;
using Cameras.Settings;

namespace UsbCameraCapture
{
    /// <summary>
    ///     Represents the video source capable of grabbing video from usb cameras.
    /// </summary>
    internal sealed class UsbVideoSource : IVideoSource, IDisposable
    {
        /// <summary>
        /// The constructor subscribes to the capture's frame event and Dispose detaches it, so each
        /// frame is re-raised with this source as the sender.
        /// </summary>
        public UsbVideoSource(IUsbCameraCaptureSettings settings)
        {
            capture = new DirectShowCapture(settings);
            capture.NewFrameGrabbed += OnCaptureNewFrameGrabbed;
        }

        private void OnCaptureNewFrameGrabbed(object sender, NewFrameGrabbedEventArgs e)
        {
            OnNewFrameGrabbed(e);
        }

        /// <summary>
        ///     Raises the NewFrameGrabbed event.
        /// </summary>
        private void OnNewFrameGrabbed(NewFrameGrabbedEventArgs e)
        {
            // The handler is copied to a local first, so an unsubscribe from another thread
            // between the null check and the call cannot cause a NullReferenceException.
            EventHandler<NewFrameGrabbedEventArgs> handler = NewFrameGrabbed;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Runs the Usb camera to start reading the video frames.
        /// </summary>
        public void Start()
        {
            // IsRunning is set before the capture starts. Each caught failure resets it and
            // reports through FrameGrabbingError instead of throwing to the caller.
            IsRunning = true;

            try
            {
                capture.Start();
            }
            catch (COMException exception)
            {
                IsRunning = false;

                // The COM error code picks the failure reason and its description.
                FailureDetails failureDetails = CaptureFailures.FailureMapper.CreateForRuntimeError(exception.ErrorCode);
                OnFrameGrabbingError(failureDetails);
            }
            catch (Cameras.Exceptions.CameraException typeException)
            {
                IsRunning = false;

                // Every CameraException is reported as ContentTypeError, with the exception's own
                // message as the description.
                OnFrameGrabbingError(new FailureDetails(CaptureFailureReason.ContentTypeError, typeException.Message));
            }
        }

        /// <summary>
        /// Raises the FrameGrabbingError event.
        /// </summary>
        private void OnFrameGrabbingError(FailureDetails failureDetails)
        {
            var frameGrabbingErrorEventArgs = new FrameGrabbingErrorEventArgs(failureDetails.Reason,
                        failureDetails.Description
                );

            EventHandler<FrameGrabbingErrorEventArgs> handler = FrameGrabbingError;

            if (handler != null)
            {
                handler(this, frameGrabbingErrorEventArgs);
            }
        }

        /// <summary>
        /// Stops the Usb Camera from working.
        /// </summary>
        public void Stop()
        {
            // IsRunning is cleared before the capture stops, and GrabbingStopped is raised only
            // after capture.Stop returns.
            IsRunning = false;
            capture.Stop();

            OnGrabbingStopped();
        }

        /// <summary>
        /// Raises the GrabbingStopped event.
        /// </summary>
        private void OnGrabbingStopped()
        {
            EventHandler handler = GrabbingStopped;

            if (handler != null)
            {
                handler(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Releases allocated resources.
        /// </summary>
        public void Dispose()
        {
            // This only detaches from the capture's frame event. It does not stop the capture or
            // raise GrabbingStopped.
            capture.NewFrameGrabbed -= OnCaptureNewFrameGrabbed;
        }
        
        private readonly DirectShowCapture capture;
        
        /// <summary>
        /// New frame handler.
        /// </summary>
        public event EventHandler<NewFrameGrabbedEventArgs> NewFrameGrabbed;

        /// <summary>
        /// New audio sample handler.
        /// </summary>
        public event EventHandler<NewAudioSampleGrabbedEventArgs> NewAudioSampleArrived;

        /// <summary>
        /// Frame Grabbing error event.
        /// </summary>
        public event EventHandler<FrameGrabbingErrorEventArgs> FrameGrabbingError;

        /// <summary>
        /// Grabbing stopped event.
        /// </summary>
        public event EventHandler GrabbingStopped;

        /// <summary>
        /// Gets whether the capture is running.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Returns the current Frame rate.
        /// </summary>
        public double CurrentFrameRate { get { return capture.FrameRateAchieved; } }

        /// <summary>
        /// Gets the Audio Format
        /// </summary>
        public AudioFormat AudioFormat { get; private set; }

        /// <summary>
        /// Gets or sets Preferred Frame Rate
        /// </summary>
        public FrameRateLevel PreferredFrameRate { get { return capture.FrameRate; } set { capture.FrameRate = value; } }
    }
}
