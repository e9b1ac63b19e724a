using System;
using System.Collections;
using System.Threading;
using Cameras.FrameGrabber;
using Cameras.FrameGrabber.Properties;

namespace BufferedFrameGrabbing
{
	/// <summary>
	/// BufferedVideoSource is a decorator class around IVideoSource enables a consumer
    /// to subscribe to the IVideoSource.NewFrameGrabbed IVideoSource.NewAudioSampleArrived events,
    /// and consume the images asynchronously
	/// </summary>
    sealed class BufferedVideoSource : IVideoSource
    {
        /// <summary>
        /// A signal that is set when new data arrives or the video source stops running.
        /// </summary>
        private AutoResetEvent waitHandle;
        /// <summary>
        /// An internal buffer to cache the images and pass them to the consumers in a non-blocking way.
        /// </summary>
        private Queue imageBuffer;
        /// <summary>
        /// An internal buffer to cache the audio samples and pass them to the consumers in a non-blocking way.
        /// </summary>
        private Queue audioBuffer;
        /// <summary>
        /// Indicates whether the video source is running.
        /// </summary>
        private bool isVideoSourceRunning;
        /// <summary>
        /// The thread that will passes the images and audio samples to the consumers.
        /// </summary>
        private Thread serveThread;

        /// <summary>
        /// The wrapped source. Its frames and audio pass through the two queues, and it is disposed
        /// with this object.
        /// </summary>
        private IVideoSource videoSource;
        
        /// <summary>
        /// Raised when a new frame was grabbed.
        /// </summary>
        public event EventHandler<NewFrameGrabbedEventArgs> NewFrameGrabbed;

        /// <summary>
        /// Raised when a new <see cref="NewAudioSampleGrabbedEventArgs"/> sample has arrived.
        /// </summary>
        public event EventHandler<NewAudioSampleGrabbedEventArgs> NewAudioSampleArrived;

        /// <summary>
        /// Raised when an error occurs in the IVideoSource while communicating with the IP camera.
        /// </summary>
        public event EventHandler<FrameGrabbingErrorEventArgs> FrameGrabbingError;

        /// <summary>
        /// Raised when the video source has stopped.
        /// </summary>
        public event EventHandler GrabbingStopped;

        /// <summary>
        /// Indicates whether the video source is grabbing images.
        /// </summary>
        public bool IsRunning
        {
            get { return this.videoSource.IsRunning; }
        }

        /// <summary>
        /// The frame-rate of the video source.
        /// </summary>
        public double CurrentFrameRate
        {
            get { return this.videoSource.CurrentFrameRate; }
        }

        public AudioFormat AudioFormat
        {
            get { return this.videoSource.AudioFormat; }
        }

        public FrameRateLevel PreferredFrameRate
        {
            get
            {
                return this.videoSource.PreferredFrameRate;
            }
            set
            {
                this.videoSource.PreferredFrameRate = value;
            }
        }

        /// <summary>
        /// Constructs a BufferedVideoSource object
        /// </summary>
        /// <param name="videoSource">The actual video source which grabs the images from the IP camera.</param>
        internal BufferedVideoSource(IVideoSource videoSource)
        {
            this.isVideoSourceRunning = true;
            this.videoSource = videoSource;
            this.waitHandle = new AutoResetEvent(false);
        }

        /// <summary>
        /// Starts the video source and the serveThread.
        /// </summary>
        public void Start()
        {
            // Start does nothing while the wrapped source runs, so the handlers are not subscribed
            // twice.
            if (this.IsRunning)
                return;

            if (this.imageBuffer == null)
            {
                // Synchronized because the wrapped source enqueues on its own thread while the
                // serve thread dequeues. The queues are kept across restarts.
                this.imageBuffer = Queue.Synchronized(new Queue());
            }
            if (this.audioBuffer == null)
            {
                this.audioBuffer = Queue.Synchronized(new Queue());
            }

            this.SubscribeToVideoSource();

            this.isVideoSourceRunning = true;
            this.StartBackgroundThreads();
        }

        private void SubscribeToVideoSource()
        {
            this.videoSource.NewFrameGrabbed += this.OnNewFrameGrabbed;
            this.videoSource.NewAudioSampleArrived += this.OnNewAudioSampleArrived;
            this.videoSource.FrameGrabbingError += this.OnFrameGrabbingError;
        }

        private void OnNewFrameGrabbed(object sender, NewFrameGrabbedEventArgs e)
        {
            if (!this.isVideoSourceRunning)
                return;

            // At most five frames wait. When the queue is full, the oldest is dropped and
            // disposed, so a slow consumer gets the newest frames. Audio has no such limit.
            const int MaxBufferSize = 5;
            if (this.imageBuffer.Count >= MaxBufferSize)
            {
                using (this.imageBuffer.Dequeue() as System.Drawing.Image) { }
            }
            
            this.imageBuffer.Enqueue(e.Frame);

            // Several Sets before one wait release it only once. Nothing is lost, because the
            // serve loop checks both queues before it waits again.
            this.waitHandle.Set();
        }

        private void OnNewAudioSampleArrived(object sender, NewAudioSampleGrabbedEventArgs e)
        {
            if (!this.isVideoSourceRunning)
                return;

            this.audioBuffer.Enqueue(e);

            this.waitHandle.Set();
        }

        private void OnFrameGrabbingError(object sender, FrameGrabbingErrorEventArgs e)
        {
            this.RaiseFrameGrabbingErrorEvent(e);
        }

        private void RaiseFrameGrabbingErrorEvent(FrameGrabbingErrorEventArgs eventArgs)
        {
            EventHandler<FrameGrabbingErrorEventArgs> frameGrabbingErrorEvent = this.FrameGrabbingError;
            if (frameGrabbingErrorEvent != null)
                frameGrabbingErrorEvent.Invoke(this, eventArgs);
        }


        private void StartBackgroundThreads()
        {
            this.serveThread = this.CreateServeThread();
            this.serveThread.Start();
            // The serve thread is started first, so it is already running when the first frame
            // arrives.
            this.videoSource.Start();
        }
        
        private Thread CreateServeThread()
        {
            // As a background thread it does not keep the process alive if Dispose is never
            // called.
            return new Thread(this.ServeData)
            {
                // the serveThread has the lowest priority, so the decoding thread is not disturbed.
                Priority = ThreadPriority.Lowest,
                Name = Resources.BufferedVideoSource_ServeThreadName,
                IsBackground = true,
            }; 
        }

        private void ServeData()
        {
            // Each pass serves at most one frame and one audio sample, so neither stream holds
            // back the other.
            while (this.isVideoSourceRunning)
            {
                if (this.imageBuffer.Count != 0)
                {
                    var newFrameGrabbedArgs = new NewFrameGrabbedEventArgs(this.imageBuffer.Dequeue() as System.Drawing.Image, 0);
                    this.RaiseNewFrameGrabbedEvent(newFrameGrabbedArgs);
                }

                if (this.audioBuffer.Count != 0)
                {
                    this.RaiseNewAudioSampleArrivedEvent(this.audioBuffer.Dequeue() as NewAudioSampleGrabbedEventArgs);
                }

                // Waits only when both queues are empty and the source still runs. Stop sets the
                // handle, so a wait in progress returns and the loop ends.
                if (this.imageBuffer.Count == 0 &&
                    this.audioBuffer.Count == 0 &&
                    this.isVideoSourceRunning &&
                    this.waitHandle != null)
                {
                    this.waitHandle.WaitOne();
                }
            }

            // Frames left after stopping reach no consumer, so they are disposed here; audio
            // samples are just dropped.
            if (this.imageBuffer != null)
            {
                while (this.imageBuffer.Count > 0)
                {
                    using (this.imageBuffer.Dequeue() as System.Drawing.Image) { }
                }
            }

            if (this.audioBuffer != null)
            {
                this.audioBuffer.Clear();
            }

            // GrabbingStopped is raised from the serve thread, after both queues are empty.
            this.RaiseGrabbingStoppedEvent();
        }

        private void RaiseNewFrameGrabbedEvent(NewFrameGrabbedEventArgs eventArgs)
        {
            EventHandler<NewFrameGrabbedEventArgs> newFrameGrabbedEvent = this.NewFrameGrabbed;
            if (newFrameGrabbedEvent != null)
                newFrameGrabbedEvent.Invoke(this, eventArgs);
        }

        private void RaiseNewAudioSampleArrivedEvent(NewAudioSampleGrabbedEventArgs eventArgs)
        {
            EventHandler<NewAudioSampleGrabbedEventArgs> newAudioSampleArrivedEvent = this.NewAudioSampleArrived;
            if (newAudioSampleArrivedEvent != null)
                newAudioSampleArrivedEvent.Invoke(this, eventArgs);
        }

        private void RaiseGrabbingStoppedEvent()
        {
            EventHandler grabbingStoppedEvent = this.GrabbingStopped;
            if (grabbingStoppedEvent != null)
                grabbingStoppedEvent.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops the video source and the serveThread.
        /// </summary>
        public void Stop()
        {
            this.isVideoSourceRunning = false;        // lets stop messages to pass through BufferedVideoSource
            // Wakes the serve thread so it sees the cleared flag and leaves its loop.
            this.waitHandle.Set();

            // From here on, frames raised while the wrapped source stops no longer reach the
            // queues.
            this.UnsubscribeFromVideoSource();

            this.videoSource.Stop();
        }

        private void UnsubscribeFromVideoSource()
        {
            if (this.videoSource == null)
                return;

            this.videoSource.NewFrameGrabbed -= this.OnNewFrameGrabbed;
            this.videoSource.NewAudioSampleArrived -= this.OnNewAudioSampleArrived;
            this.videoSource.FrameGrabbingError -= this.OnFrameGrabbingError;
        }

        /// <summary>
        /// Disposes the BufferedVideoSource.
        /// </summary>
        public void Dispose()
        {
            if (this.isVideoSourceRunning)
                Stop();

            // the serveThread waits on the waitHandle until it leaves its loop
            if (this.serveThread != null && this.serveThread != Thread.CurrentThread)
                this.serveThread.Join();

            if (this.waitHandle != null)
            {
                // Disposed only after the join, so a joined serve thread is no longer waiting on
                // it.
                this.waitHandle.Dispose();
                this.waitHandle = null;
            }

            if (this.videoSource != null)
            {
                this.videoSource.Dispose();
                this.videoSource = null;
            }
        }
    }
}
