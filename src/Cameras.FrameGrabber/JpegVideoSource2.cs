using System;
using System.Drawing;
using System.Net;
using System.Threading;

namespace Cameras.FrameGrabber
{
    /// <summary>
    /// Gets images from base URL of Internet camera. 
    /// </summary>
    public class JpegVideoSource2 : IVideoSource, IDisposable
    {
        #region Properties

        /// <summary>
        /// Indicates whether video source is working.
        /// </summary>
        /// <remarks>
        /// <para><see langword="true"/> value indicates that video source is currently working and <see cref="NewFrameGrabbed"/> events are occurring.</para>
        /// <para><see langword="false"/> value indicates that video source is stopped and doesn't provide new video frames.</para>
        /// <para>Setting this property to <see langword="false"/> value will signal internal thread to stop.</para>
        /// </remarks>
        public bool IsRunning { get; set; }

        /// <summary>
        /// Gets current average time required in order to get new frame.
        /// </summary>
        /// <remarks>Value represents current mean duration of getting frame from camera and has nothing to do with value of <see cref="PreferredFrameRate"/>.</remarks>
        public double CurrentFrameRate => m_frameRateManager.CurrentFrameRate;

        /// <summary>
        /// Gets and sets audio format.
        /// </summary>
        /// <remarks> FrameGrabber does not currently implement audio support.Setting this property has no effect. </remarks>
        public AudioFormat AudioFormat { get; private set; }

        /// <summary>
        /// Preferred level of camera frame rate.
        /// </summary>
        /// <remarks>Determines how frequently new frame was required. The settings is desired and might not be met logic cannot exceed max frame rate that camera supports.</remarks>
        public FrameRateLevel PreferredFrameRate
        {
            get => m_frameRateManager.PreferredFrameRateLevel; 
            set => m_frameRateManager.PreferredFrameRateLevel = value;
        }

        #endregion

        #region Events

        /// <summary>
        /// FrameGrabber does not currently implement audio support.
        /// </summary>
        /// <remarks>This event is never fired.</remarks>
        public event EventHandler<NewAudioSampleGrabbedEventArgs> NewAudioSampleArrived;

        /// <summary>
        /// Occurs when new frame is available.
        /// </summary>
        /// <remarks><para>In order to prevent own deadlock, next <see cref="IJpegFrameGrabber.Grab"/> may occur in secondary thread.</para>
        /// <para>However subscribing event relevant <see cref="EventHandler"/> must take such obligation, that
        /// <see cref="IJpegFrameGrabber.Grab()"/> and <see cref="NewFrameGrabbed"/> will not occur simultaneously, when <see cref="NewFrameGrabbedEventArgs.Image"/>
        /// form class instance was not disposed.</para></remarks>
        /// <exception cref="NewFrameGrabbedEventArgs.Image" accessor="get">Setting invalid <see cref="NewFrameGrabbedEventArgs.Image"/> may cause an exception or interruption in grabbing of new frames.</exception>
        public event EventHandler<NewFrameGrabbedEventArgs> NewFrameGrabbed;

        /// <summary>
        /// Occurs when signals about frame-grabbing error.
        /// </summary>
        public event EventHandler<FrameGrabbingErrorEventArgs> FrameGrabbingError;

        /// <summary>
        /// Occurs when video source is stopped.
        /// </summary>
        public event EventHandler GrabbingStopped;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes new instance of the <see cref="JpegVideoSource2"/> class.
        /// </summary>
        public JpegVideoSource2(IJpegFrameGrabber jpegFrameGrabber, IFrameRateManager frameRateManager,
            IWebExceptionExaminer webExceptionExaminer)
        {
            m_jpegFrameGrabber = jpegFrameGrabber;
            m_frameRateManager = frameRateManager;
            m_webExceptionExaminer = webExceptionExaminer;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts frame generating process and <see cref="NewFrameGrabbed"/> events occur.
        /// </summary>
        /// <remarks>Internally method creates and starts new secondary thread. Setting <see cref="IsRunning"/> property to false will abort this thread.</remarks>
        public void Start()
        {
            // Set the flag before starting the thread, otherwise the loop could exit at once. Each
            // call to Start creates another thread sharing the same flag.
            IsRunning = true;
            Thread frameGatherer = CreateFrameGatheringThread();
            frameGatherer.Start();
        }

        private Thread CreateFrameGatheringThread()
        {
            // As a background thread it does not keep the process alive, and it runs at the lowest
            // priority.
            return new Thread(GatherFrame)
            {
                Name = "FrameGrabber." + nameof(JpegVideoSource2),
                Priority = ThreadPriority.Lowest,
                IsBackground = true
            };
        }

        /// <summary>
        /// Delegate to aggregate new frames
        /// </summary>
        private void GatherFrame()
        {
            // The flag is read once per Grab. After Stop or Dispose the loop ends when the current
            // Grab returns or throws.
            while (IsRunning)
            {
                try
                {
                    Image frame = m_jpegFrameGrabber.Grab();
                    // A null frame is skipped, and the loop calls Grab again immediately.
                    if (frame != null)
                    {
                        ProcessFrame(frame);
                    }
                }
                catch (WebException webException)
                {
                    // Stop clears IsRunning before aborting, so the WebException caused by the
                    // abort is not reported. Only the first failure while running is reported, and
                    // that also ends the loop.
                    if (IsRunning)
                    {
                        IsRunning = false;
                        OnFrameGrabbingError(webException);
                    }
                }
            }
        }

        private void ProcessFrame(Image image)
        {
            // Rejected frames are disposed here. Accepted frames pass to subscribers, who then own
            // them.
            if (m_frameRateManager.ConfirmNewFrameProcessing())
            {
                OnNewFrameGrabbed(new NewFrameGrabbedEventArgs(image, 0d));
            }
            else
            {
                image.Dispose();
            }
        }

        private void OnFrameGrabbingError(WebException webException)
        {
            // The examiner maps the exception to the failure reason and description passed to
            // subscribers.
            FailureDetails details = m_webExceptionExaminer.GetFailureDetails(webException);
            FrameGrabbingErrorEventArgs e = CreateFrameGrabbingErrorEventArgs(details);
            OnFrameGrabberError(e);
        }

        private static FrameGrabbingErrorEventArgs CreateFrameGrabbingErrorEventArgs(FailureDetails details)
        {
            return new FrameGrabbingErrorEventArgs(details.Reason, details.Description);
        }

        /// <summary>
        /// Signals to stop without waiting for the last frame.
        /// </summary>
        /// <remarks>May cause exception
        /// <see cref="GrabbingStopped"/> will be called.
        /// </remarks>
        public void Stop()
        {
            // Clear the flag before Abort so the grabbing thread treats the resulting exception as
            // a stop, not an error.
            IsRunning = false;
            m_jpegFrameGrabber.Abort();
            OnGrabbingStopped();
        }

        /// <summary>
        ///  Dispose base objects.
        /// </summary>
        public void Dispose()
        {
            // Unlike Stop, this neither aborts the current Grab nor raises GrabbingStopped.
            IsRunning = false;
            m_jpegFrameGrabber.Dispose();
        }

        #endregion

        #region Implementation
        
        private readonly IJpegFrameGrabber m_jpegFrameGrabber;
        private readonly IFrameRateManager m_frameRateManager;
        private readonly IWebExceptionExaminer m_webExceptionExaminer;

        private void OnGrabbingStopped()
        {
            EventHandler handler = GrabbingStopped;
            handler?.Invoke(this, EventArgs.Empty);
        }

        private void OnFrameGrabberError(FrameGrabbingErrorEventArgs e)
        {
            EventHandler<FrameGrabbingErrorEventArgs> handler = FrameGrabbingError;
            handler?.Invoke(this, e);
        }

        private void OnNewFrameGrabbed(NewFrameGrabbedEventArgs eventArgs)
        {
            EventHandler<NewFrameGrabbedEventArgs> h = NewFrameGrabbed;
            h?.Invoke(this, eventArgs);
        }
        #endregion
       
    }
}
