/*
 * Puts either an IP camera or a webcam behind IFrameGrabber and passes on the frame, audio, error
 * and stop events of an inner video source. For IP camera settings, StartCapture first runs an
 * asynchronous retriever that looks for a working image URL. When it reports a URL, the handler
 * may first request an MJPEG channel URL, then tries to set the camera resolution by ONVIF or by
 * an HTTP URL, and finally builds and starts a video source from that URL. Other settings go
 * straight to a webcam video source. Two volatile flags are shared across threads: aborted makes
 * handlers skip network calls and frame events after StopCapture, and retrievalFinished tells
 * StopCapture whether to stop the retriever or the video source.
 */
using System;
using System.Globalization;
using System.Net;
using Cameras.FrameGrabber;
using Cameras.FrameGrabber.Properties;
using Cameras.Settings;
using Onvif;

namespace CameraCaptureBridge
{
    /// <summary>
    /// Holds at most one retriever and one video source at a time; each is stopped or disposed,
    /// with its handlers detached, before a replacement is created.
    /// </summary>
    sealed class CameraFrameGrabber : IFrameGrabber
    {

        /// <summary>
        /// Only stores the settings; nothing runs until StartCapture, where the settings' runtime
        /// type picks the IP-camera or webcam path.
        /// </summary>
        public CameraFrameGrabber(ICameraCaptureSettings settings)
        {
            this.Settings = settings;
        }

#region IFrameGrabber Implementation    

        // settings
        ICameraCaptureSettings settings;
        /// <summary>
        /// On the IP path the handlers cast this to IIPCameraCaptureSettings, so it must stay of
        /// that type while retrieval or capture runs.
        /// </summary>
        public ICameraCaptureSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        // frame rate
        public double FrameRate
        {
            // Reports 0 while no video source exists, for example during IP URL retrieval or after
            // a failed retrieval.
            get { return videoSource == null ? 0 : videoSource.CurrentFrameRate; }
        }

        // frame rate level
        FrameRateLevel frameRateLevel;
        /// <summary>
        /// The stored level is applied to a source created later, just before its Start; an
        /// existing source receives it at once.
        /// </summary>
        public FrameRateLevel PreferredFrameRateLevel
        {
            get { return frameRateLevel; }
            set
            {
                frameRateLevel = value;
                if (videoSource != null)
                {
                    videoSource.PreferredFrameRate = frameRateLevel;
                }
            }
        }

        // audio data format
        public AudioFormat AudioFormat
        {
            // Gives default(AudioFormat) while no video source exists.
            get { return videoSource == null ? default(AudioFormat) : videoSource.AudioFormat; }
        }

        // image url retriever
        IWorkingImageUrlRetrieverAsync imageUrlRetriever;

        // video source
        IVideoSource videoSource;


        // start capturing images
        public void StartCapture()
        {
            // Both flags are reset before a path is chosen, so a grabber that was stopped can be
            // started again; the handlers of the new run read these flags.
            retrievalFinished = false;
            aborted = false;

            // IP camera settings need a working URL found first; any other settings are treated as
            // a webcam.
            if (settings is IIPCameraCaptureSettings) StartCaptureImageUrlRetriever();
            else StartCaptureVideoSources();
        }

        // start image url retriever
        void StartCaptureImageUrlRetriever()
        {
            // A retriever left from an earlier start is detached and stopped first, so its late
            // events cannot reach this instance.
            DisposeImageUrlRetriever();
            InitializeImageUrlRetriever();
            BeginRetrievingImageUrl();
        }

        // dispose of image url retriever
        void DisposeImageUrlRetriever()
        {
            if (imageUrlRetriever == null) return;

            // Handlers are detached before Stop, so the discarded retriever's stop or failure
            // notifications are not passed on as GrabbingStopped or FrameGrabbingError.
            RemoveImageUrlRetrieverEventHandlers(imageUrlRetriever);
            imageUrlRetriever.Stop();

            imageUrlRetriever = null;
        }

        // remove image url retriever event handlers
        void RemoveImageUrlRetrieverEventHandlers(IWorkingImageUrlRetrieverAsync imageUrlRetriever)
        {
            imageUrlRetriever.ImageUrlRetrieved -= ImageUrlRetriever_ImageUrlRetrieved;
            imageUrlRetriever.ImageUrlRetrievalFailed -= ImageUrlRetriever_ImageUrlRetrievalFailed;
            imageUrlRetriever.ImageUrlRetrievalStopped -= ImageUrlRetriever_ImageUrlRetrievalStopped;
        }

        // initialize image url retriever
        void InitializeImageUrlRetriever()
        {
            // Handlers are attached here, before BeginRetrievingImageUrl calls Start, so no result
            // can be raised before they are in place.
            imageUrlRetriever = CreateImageUrlRetriever();
            AddImageUrlRetrieverEventHandlers(imageUrlRetriever);
        }

        // add image url retriever event handlers
        void AddImageUrlRetrieverEventHandlers(IWorkingImageUrlRetrieverAsync imageUrlRetriever)
        {
            imageUrlRetriever.ImageUrlRetrieved += ImageUrlRetriever_ImageUrlRetrieved;
            imageUrlRetriever.ImageUrlRetrievalFailed += ImageUrlRetriever_ImageUrlRetrievalFailed;
            imageUrlRetriever.ImageUrlRetrievalStopped += ImageUrlRetriever_ImageUrlRetrievalStopped;
        }

        // create image url retriever
        static IWorkingImageUrlRetrieverAsync CreateImageUrlRetriever()
        {
            // The synchronous retriever, built from a URL source factory and a URL tester factory,
            // is wrapped so that Start returns at once and results arrive through the three
            // events.
            var imageUrlRetriever = new WorkingImageUrlRetriever(ImageUrlSourceFactory.Instance, new ImageUrlTesterFactory());
            return new WorkingImageUrlRetrieverAsync(imageUrlRetriever);
        }

        // begin retrieving image url
        void BeginRetrievingImageUrl()
        {
            // start retrieving working image url
            imageUrlRetriever.Start((IIPCameraCaptureSettings)settings);
        }

        // stop capturing images
        public void StopCapture()
        {
            // Set first, so handlers running on other threads skip their remaining HTTP requests
            // and stop passing on frames as soon as possible.
            aborted = true;

            // While retrieval is still running there is no video source yet, so the retriever is
            // stopped; once retrieval has finished or failed, stopping goes to the video source
            // branch.
            if (settings is IIPCameraCaptureSettings && !retrievalFinished)
            {
                // This Stop runs while the handlers are still attached, so its stopped
                // notification can reach ImageUrlRetriever_ImageUrlRetrievalStopped and become
                // GrabbingStopped; the dispose then detaches and stops again.
                imageUrlRetriever.Stop();
                DisposeImageUrlRetriever();
            }
            else
            {
                // With no source, as after a failed retrieval, nothing else would report the stop,
                // so GrabbingStopped is raised here directly.
                if (videoSource == null)
                {
                    OnGrabbingStopped(EventArgs.Empty);
                    return;
                }
                // Completion is reported later by the source's own stop event, forwarded through
                // videoSource_GrabbingStopped.
                videoSource.Stop();
            }
        }

#region Release Resources to Handle Garbage Collection

        // disposed flag
        bool disposed = false;

        // dispose of all resources
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Dispose pattern
        void Dispose(bool disposing)
        {
            // Calls after the first managed dispose do nothing.
            if (this.disposed) return;

            // The finalizer path releases nothing and leaves disposed false, because the retriever
            // and source are managed objects that may already have been finalized.
            if (disposing)
            {
                DisposeImageUrlRetriever();
                DisposeVideoSource();

                disposed = true;
            }
        }

        // finalizer
        ~CameraFrameGrabber()
        {
            Dispose(false);
        }

#endregion

#region Events

        /// <summary>
        /// One lock per event, so adding a handler to one event never waits on a handler running
        /// for another.
        /// </summary>
        readonly object frameGrabbingErrorLock = new object();
        readonly object grabbingStoppedLock = new object();
        readonly object newFrameGrabbedLock = new object();
        readonly object newAudioSampleGrabbedLock = new object();

        EventHandler<FrameGrabbingErrorEventArgs> frameGrabbingError;
        EventHandler grabbingStopped;
        EventHandler<NewFrameGrabbedEventArgs> newFrameGrabbed;
        EventHandler<NewAudioSampleGrabbedEventArgs> newAudioSampleGrabbed;

        // new frame grabbed
        public event EventHandler<NewFrameGrabbedEventArgs> NewFrameGrabbed
        {
            // Custom accessors let add, remove and raising of this event be serialized under the
            // same lock.
            add { lock (newFrameGrabbedLock) newFrameGrabbed += value; }
            remove { lock (newFrameGrabbedLock) newFrameGrabbed -= value; }
        }

        // new audio sample grabbed
        public event EventHandler<NewAudioSampleGrabbedEventArgs> NewAudioSampleGrabbed
        {
            add { lock (newAudioSampleGrabbedLock) newAudioSampleGrabbed += value; }
            remove { lock (newAudioSampleGrabbedLock) newAudioSampleGrabbed -= value; }
        }

        // frame grabbing error
        public event EventHandler<FrameGrabbingErrorEventArgs> FrameGrabbingError
        {
            add { lock (frameGrabbingErrorLock) frameGrabbingError += value; }
            remove { lock (frameGrabbingErrorLock) frameGrabbingError -= value; }
        }

        // grabbing stopped
        public event EventHandler GrabbingStopped
        {
            add { lock (grabbingStoppedLock) grabbingStopped += value; }
            remove { lock (grabbingStoppedLock) grabbingStopped -= value; }
        }

        void OnNewFrameGrabbed(NewFrameGrabbedEventArgs e)
        {
            // The handler runs while the lock is held, so a subscriber removing itself from
            // another thread waits until the current call returns, and a blocking handler also
            // blocks add and remove for this event.
            lock (newFrameGrabbedLock)
            {
                if (newFrameGrabbed != null) newFrameGrabbed(this, e);
            }
        }

        void OnNewAudioSampleGrabbed(NewAudioSampleGrabbedEventArgs e)
        {
            lock (newAudioSampleGrabbedLock)
            {
                if (newAudioSampleGrabbed != null) newAudioSampleGrabbed(this, e);
            }
        }

        void OnFrameGrabbingError(FrameGrabbingErrorEventArgs e)
        {
            lock (frameGrabbingErrorLock)
            {
                if (frameGrabbingError != null) frameGrabbingError(this, e);
            }
        }

        void OnGrabbingStopped(EventArgs e)
        {
            lock (grabbingStoppedLock)
            {
                if (grabbingStopped != null) grabbingStopped(this, e);
            }
        }

#endregion

#region Event Handlers
        // SOURCE
        // handlers for server events
        void ImageUrlRetriever_ImageUrlRetrieved(object sender, ImageUrlRetrievedEventArgs e)
        {
            // Runs on the thread the asynchronous retriever raises its events on; the settings
            // must still be IP camera settings here.
            var ipSettings = (IIPCameraCaptureSettings)this.settings;

            // Channel selection, then resolution, then capture start; the first two each return
            // early if StopCapture has already run.
            TryCompleteWithMjpegUrl(ipSettings);
            TrySetResolution(ipSettings);


            // IMPORTANT: only use the ImageCommand if camera is onvif compliant, else use ImageUrl
            string imageUrl = ipSettings.IsOnvifCamera ? e.ImageCommand : e.GetImageUrlString(ipSettings.IPAddress, ipSettings.HttpPort, ipSettings.RtspPort);
            // set before the video source exists, so StopCapture stops the video source from now on
            retrievalFinished = true;
            // If StopCapture ran during the steps above, the source is created but not started.
            BeginDirectShowOrRtspCapture(imageUrl, e.VideoFormat);
        }

        // 
        private void TryCompleteWithMjpegUrl(IIPCameraCaptureSettings ipSettings)
        {
            if (aborted == true) return;
            if (ipSettings.IsOnvifCamera == true) return;
            // Only non-ONVIF models that are video servers with a channel command get this
            // request.
            if (ipSettings.Model.IsVideoServer == true && ipSettings.Model.HasChannelCmd == true)
            { 
                string mjpegUrl = string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}{2}", 
                                                ipSettings.IPAddress, 
                                                ipSettings.HttpPort, 
                                                ipSettings.Model.GetChannelCmd(ipSettings.CameraNumber));
                // The request is made only for its effect on the camera; the response body is
                // never read.
                TryGetMjpegResponseDumpFrameDiscardStream(mjpegUrl);
            }
        }


        private void TryGetMjpegResponseDumpFrameDiscardStream(string mjpegUrl)
        {
            try
            {
                HttpWebRequest mjpegRequest = (HttpWebRequest)WebRequest.Create(mjpegUrl);
                SetCredentialsForRequest(mjpegRequest);
                // A 5-second timeout bounds the wait, and aborted is checked just before the
                // blocking GetResponse call.
                mjpegRequest.Timeout = 5000;
                if (aborted == true) return;
                // A WebException, such as a timeout or an HTTP error, is ignored so capture still
                // proceeds; other exceptions, such as a malformed URL, are not caught.
                mjpegRequest.GetResponse().Close();
            }
            catch (WebException) { }
        }

        private void SetCredentialsForRequest(WebRequest request)
        {
            var ipSettings = (IIPCameraCaptureSettings)this.settings;
            // Credentials are attached only when the settings say authentication is needed.
            if (ipSettings.IsAuthenticationRequired == false) return;
            request.PreAuthenticate = true;
            request.Credentials = new NetworkCredential(ipSettings.UserName, ipSettings.Password);
        }


        // 
        private void TrySetResolution(IIPCameraCaptureSettings ipSettings)
        {
            if (aborted == true) return;

            // ONVIF, else use manufacturers URL
            if (ipSettings.IsOnvifCamera)
            {
                TrySetResolutionUsingOnvif(ipSettings);
                return;
            }

            // for cameras with an explicit set resolution url
            if (ipSettings.Model.HasSetResolutionUrl)
            {
                // With no resolution selected, no request is made.
                if (ipSettings.VideoResolution == null) return;
                string url = GetSecuredSetResolutionUrl();
                TryGetSetResolutionResponse(url);
            }
        }


        // Set this cameras resolution using Onvif, assumes camera is ONVIF Compliant
        private static void TrySetResolutionUsingOnvif(IIPCameraCaptureSettings ipSettings)
        {
            // Will only handle resolution
            Credentials onvifCredentials = new Credentials
            {
                UserName = ipSettings.UserName,
                Password = ipSettings.Password
            };

            // The using block disposes the ONVIF client even on the early returns below.
            using (OnvifCamera onvifCam = new OnvifCamera(ipSettings.IPAddress, ipSettings.HttpPort, onvifCredentials))
            {
                // A failed connection leaves the resolution unchanged, with no error raised.
                if (onvifCam.Connect() == false) return;
                if (ipSettings.VideoResolution == null) return;
                onvifCam.SetVideoResolution(ipSettings.VideoResolution.Value);
            }
        }

        // Determine dimensions value used in the custom dimension request
        string CustomDimension
        {
            get
            {
                var resolution = this.settings.VideoResolution;
                if (resolution is null) return null;
                // A resolution of 1280 by 720 gives "1280x720"; null is returned when none is set.
                return string.Format(CultureInfo.InvariantCulture, "{0}x{1}", resolution.Value.Width, resolution.Value.Height);
            }
        }


        // Determine the full SetResolution URL string to use, see also TrySetResolutionUsingOnvif()
        // credentials are included as part of URL
        private string GetSecuredSetResolutionUrl()
        {
            var ipSettings = (IIPCameraCaptureSettings)this.settings;
            // The caller has checked VideoResolution, so CustomDimension is not null here; the
            // model turns it into a command that is appended after host and port.
            string setResolutionUrl = "http://" + ipSettings.IPAddress + ":" + ipSettings.HttpPort + ipSettings.Model.GetCustomDimensionCmd(CustomDimension);

            return MakeSetResUrlSecure(setResolutionUrl);
        }

        // will only be called if SetResolutionUrlString != null, but is not ONVIF compliant
        string MakeSetResUrlSecure(string SetResolutionUrlString)
        {
            var ipSettings = (IIPCameraCaptureSettings)this.settings;
            // The password tag is replaced only when the user name tag is present too; a URL
            // without the user name tag is returned as is.
            if (SetResolutionUrlString.Contains(Resources.usernameStringTag))
            {
                if (SetResolutionUrlString.Contains(Resources.passwordStringTag))
                { // username and password are needed
                    return SetResolutionUrlString.Replace(Resources.usernameStringTag, ipSettings.UserName).Replace(Resources.passwordStringTag, ipSettings.Password);
                }
                else
                { // just username is needed
                    return SetResolutionUrlString.Replace(Resources.usernameStringTag, ipSettings.UserName);
                }
            }
            else return SetResolutionUrlString;
        }
        // image url retrieval stopped
        void ImageUrlRetriever_ImageUrlRetrievalStopped(object sender, EventArgs e)
        {
            // Passed on even after StopCapture, so stopping during retrieval still produces
            // GrabbingStopped.
            OnGrabbingStopped(EventArgs.Empty);
        }

        // 
        void ImageUrlRetriever_ImageUrlRetrievalFailed(object sender, ImageUrlRetrievalFailedEventArgs e)
        {
            // A failure after StopCapture is not reported to subscribers.
            if (!aborted)
                OnFrameGrabbingError(new FrameGrabbingErrorEventArgs(e.FailureReason, e.FailureDescription));

            // A later StopCapture then takes the video source branch, which raises GrabbingStopped
            // directly because no source exists.
            retrievalFinished = true;
        }

        // SOURCE
        // (using an asynchronous wrapper for the video source)
        // start capturing video
        void BeginDirectShowOrRtspCapture(string source, VideoFormats videoFormat)
        {
            // Any previous source is detached and disposed before the new one replaces it.
            DisposeVideoSource();
            videoSource = CreateVideoSource(source, settings, videoFormat);
            AddVideoSourceEventHandlers();

            // After an abort the new source keeps its handlers but is never started; the next
            // start or Dispose releases it.
            if (aborted) return;

            // The preferred level is applied before Start, so the first frames already use it.
            videoSource.PreferredFrameRate = PreferredFrameRateLevel;
            videoSource.Start();
        }


        // 
        IVideoSource CreateVideoSource(string source, ICameraCaptureSettings settings, VideoFormats videoFormat)
        {
            // The factory picks the inner source from the URL, settings and format, then wraps it
            // so Start and Stop do not block this thread.
            return VideoSourceFactory.Instance.CreateAsyncVideoSource(VideoSourceFactory.Instance.CreateVideoSource(source, settings, videoFormat));
        }

        // create webcam video source
        IVideoSource CreateWebcamVideoSource()
        {
            return VideoSourceFactory.Instance.CreateAsyncVideoSource(VideoSourceFactory.Instance.CreateWebcamVideoSource(settings));
        }

        // dispose of video source
        void DisposeVideoSource()
        {
            if (videoSource == null) return;

            // Handlers are detached before Dispose, so events raised while the source shuts down
            // are not passed on.
            RemoveVideoSourceEventHandlers();
            videoSource.Dispose();

            // Clearing the field makes FrameRate and AudioFormat fall back to their defaults.
            videoSource = null;
        }


        // add event handlers
        void AddVideoSourceEventHandlers()
        {
            videoSource.NewFrameGrabbed += videoSource_NewFrameGrabbed;
            videoSource.NewAudioSampleArrived += videoSource_NewAudioSampleArrived;
            videoSource.FrameGrabbingError += videoSource_FrameGrabbingError;
            videoSource.GrabbingStopped += videoSource_GrabbingStopped;
        }

        // remove event handlers
        void RemoveVideoSourceEventHandlers()
        {
            // May run twice for one source, once from the error handler and again on dispose;
            // removing handlers that are already removed has no effect.
            if (videoSource == null) return;

            videoSource.NewFrameGrabbed -= videoSource_NewFrameGrabbed;
            videoSource.NewAudioSampleArrived -= videoSource_NewAudioSampleArrived;
            videoSource.FrameGrabbingError -= videoSource_FrameGrabbingError;
            videoSource.GrabbingStopped -= videoSource_GrabbingStopped;
        }

        // provide new frames    
        void videoSource_GrabbingStopped(object sender, EventArgs e)
        {
            // Not gated by aborted, so the stop after StopCapture always reaches subscribers.
            OnGrabbingStopped(EventArgs.Empty);
        }

        void videoSource_NewFrameGrabbed(object sender, NewFrameGrabbedEventArgs e)
        {
            // Frames that arrive after StopCapture are dropped.
            if (!aborted) OnNewFrameGrabbed(e);
        }

        void videoSource_NewAudioSampleArrived(object sender, NewAudioSampleGrabbedEventArgs e)
        {
            if (!aborted) OnNewAudioSampleGrabbed(e);
        }

        void videoSource_FrameGrabbingError(object sender, FrameGrabbingErrorEventArgs e)
        {
            // After the first error, all four events of this source are detached, so no further
            // frames, errors or stop events reach subscribers; the source stays assigned until the
            // next start or Dispose.
            RemoveVideoSourceEventHandlers();
            if (!aborted) OnFrameGrabbingError(e);
        }
#endregion

        // SOURCE
        // capture from either webcams or video servers
        // ------------------------------------------
        // set when capturing is stopped
        volatile bool aborted = false;

        // set when image url retrieval has completed or failed
        volatile bool retrievalFinished = false;

        /// <summary>
        /// Webcam path: there is no retrieval step, and because the settings are not IP settings,
        /// StopCapture always goes to the video source branch.
        /// </summary>
        void StartCaptureVideoSources()
        {
            DisposeVideoSource();
            videoSource = CreateWebcamVideoSource();
            AddVideoSourceEventHandlers();
            videoSource.PreferredFrameRate = PreferredFrameRateLevel;
            videoSource.Start();
        }

        // get set resolution response 
        void TryGetSetResolutionResponse(string url) // ONLY called if it is not an ONVIF url
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                SetCredentialsForRequest(request);
                // As with the channel request, a 5-second timeout and a late aborted check apply,
                // and a WebException is ignored so a camera that rejects the URL still starts
                // capture.
                request.Timeout = 5000;

                if (aborted) return;

                request.GetResponse().Close();
            }
            catch (WebException) { }
        }

#endregion
    }   // end of CameraFrameGrabber class

}

namespace Cameras.FrameGrabber
{

    // FrameGrabbingErrorEventArgs
    // ---------------------------
    // for notification of errors that occur when grabbing frames
    public sealed class FrameGrabbingErrorEventArgs : EventArgs
    {
        /// <summary>
        /// The constructor is internal, so only this assembly creates these arguments; subscribers
        /// only read the reason and description.
        /// </summary>
        internal FrameGrabbingErrorEventArgs(CaptureFailureReason failureReason, string failureDescription)
        {
            this.failureReason = failureReason;
            this.failureDescription = failureDescription;
        }

        // 
        readonly CaptureFailureReason failureReason;
        public CaptureFailureReason FailureReason
        {
            get { return failureReason; }
        }

        // 
        readonly string failureDescription;
        public string FailureDescription
        {
            get { return failureDescription; }
        }
    }

}
