/*
 * Captures video from a USB camera by building a DirectShow graph in which the camera's capture
 * filter feeds a sample grabber, which passes each RGB24 frame to a SampleGrabberCallback. Frames
 * from that callback are raised again as NewFrameGrabbed. Start keeps a fixed order: build the
 * graph and add both filters, set and read back the resolution before the capture pin is
 * connected, connect the capture pin to the grabber input, attach the forwarding handler, then
 * run. Stop detaches the handler, stops the graph and releases the four graph COM objects, and
 * Dispose only calls Stop. The callback also keeps the preferred and achieved frame rates that the
 * properties expose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Cameras.Settings;
using FrameGrabbing;
using DirectShowLib;
using CaptureFilters;
using System.Runtime.InteropServices;
using Cameras.FrameGrabber;
using Cameras.Exceptions;
using StringResources;

namespace UsbCameraCapture
{
    internal sealed class DirectShowCapture : IDisposable
    {
        /// <summary>
        /// Read when the resolution is configured, and written back with the detected resolution
        /// when it holds none.
        /// </summary>
        private readonly IUsbCameraCaptureSettings settings;
        /// <summary>
        /// Created once in the constructor and kept across Start and Stop, so its state outlives
        /// any one graph.
        /// </summary>
        private readonly SampleGrabberCallback sampleGrabberCallback;
        
        /// <summary>
        /// Null until Start, and reset to null when ReleaseComObjects runs, which lets Stop treat
        /// null as "not running".
        /// </summary>
        private FilterGraph filterGraph;
        private ISampleGrabber sampleGrabber;
        private IBaseFilter captureFilter;
        private ICaptureGraphBuilder2 captureGraphBuilder;

        #region Events

        /// <summary>
        /// Backing delegate for the event, changed only through the compare-and-swap loops below.
        /// </summary>
        private EventHandler<NewFrameGrabbedEventArgs> newFrameGrabbed;

        public event EventHandler<NewFrameGrabbedEventArgs> NewFrameGrabbed
        {
            add
            {
                // Lock-free add: combine against a snapshot and publish only if the field still
                // holds that snapshot. If another thread changed it, CompareExchange returns the
                // newer value and the loop retries with it.
                var oldHandler = this.newFrameGrabbed;
                EventHandler<NewFrameGrabbedEventArgs> handler;
                do
                {
                    handler = oldHandler;
                    var newHandler = (EventHandler<NewFrameGrabbedEventArgs>) Delegate.Combine(handler, value);
                    oldHandler = Interlocked.CompareExchange(ref this.newFrameGrabbed, newHandler, handler);
                }
                while (oldHandler != handler);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove. Removing a handler that isn't
                // subscribed leaves the list as it is.
                var oldHandler = this.newFrameGrabbed;
                EventHandler<NewFrameGrabbedEventArgs> handler;
                do
                {
                    handler = oldHandler;
                    var newHandler = (EventHandler<NewFrameGrabbedEventArgs>)Delegate.Remove(handler, value);
                    oldHandler = Interlocked.CompareExchange(ref this.newFrameGrabbed, newHandler, handler);
                }
                while (oldHandler != handler);
            }
        }

        #endregion Events

        #region Properties

        /// <summary>
        /// Stored in the callback, so it can be set before Start and persists after Stop.
        /// </summary>
        public FrameRateLevel FrameRate
        {
            get { return this.sampleGrabberCallback.GetPreferredFrameRateLevel(); }
            set { this.sampleGrabberCallback.SetPreferredFrameRateLevel(value); }
        }

        public double FrameRateAchieved
        {
            get { return this.sampleGrabberCallback.GetCurrentFrameRate(); }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Only stores the settings and creates the callback. No COM object exists until Start.
        /// </summary>
        public DirectShowCapture(IUsbCameraCaptureSettings settings)
        {
            this.settings = settings;
            this.sampleGrabberCallback = new SampleGrabberCallback();
        }

        #endregion Constructor

        #region Forwarding of Events

        private void OnFrameGrabbed(object sender, NewFrameGrabbedEventArgs e)
        {
            this.RaiseNewFrameGrabbed(e);
        }

        private void RaiseNewFrameGrabbed(NewFrameGrabbedEventArgs e)
        {
            // The field is copied first so the null check and the call see the same delegate even
            // if another thread unsubscribes in between.
            var handler = this.newFrameGrabbed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion Forwarding of Events

        public void Start()
        {
            this.BuildGraph();
            this.ConfigureResolution();
            this.ConnectPins();
            // Attached just before RunGraph so the first frames after Run are forwarded. Stop
            // detaches the same method.
            this.sampleGrabberCallback.AddFrameGrabbedHandler(this.OnFrameGrabbed);
            this.RunGraph();
        }

        private void BuildGraph()
        {
            this.filterGraph = new FilterGraph();
            this.AddCaptureFilter();
            this.AddSampleGrabber();
            this.CreateCaptureGraphBuilder();
        }

        private void AddCaptureFilter()
        {
            this.captureFilter = this.CreateCaptureFilter();
            // The filter is named from the string table, and a failing HRESULT from AddFilter
            // becomes an exception.
            var theResult = ((IGraphBuilder)this.filterGraph).AddFilter(this.captureFilter, StringResolver.GetString(4424));
            DsError.ThrowExceptionForHR(theResult);
        }

        private IBaseFilter CreateCaptureFilter()
        {
            // DeviceMonikerBinder turns the settings into the camera filter. The cast throws
            // InvalidCastException if the result is not an IBaseFilter.
            return (IBaseFilter)DeviceMonikerBinder.GetInstance().ConvertSettings(this.settings);
        }

        private void AddSampleGrabber()
        {
            this.CreateSampleGrabber();
            // The grabber is configured before it joins the graph, so its media type restriction
            // is already in place when pins connect.
            this.ConfigureSampleGrabber();

            var theResult = ((IGraphBuilder)this.filterGraph).AddFilter((IBaseFilter)this.sampleGrabber, StringResolver.GetString(4466));
            DsError.ThrowExceptionForHR(theResult);
        }

        private void CreateSampleGrabber()
        {
            this.sampleGrabber = (ISampleGrabber)new SampleGrabber();
        }

        private void ConfigureSampleGrabber()
        {
            var mediaType = CreateMediaType();

            DsError.ThrowExceptionForHR(this.sampleGrabber.SetMediaType(mediaType));
            DsUtils.FreeAMMediaType(mediaType);

            // With no internal buffering and one-shot off, samples go to the callback and the
            // graph keeps running after the first one.
            DsError.ThrowExceptionForHR(this.sampleGrabber.SetBufferSamples(false));
            DsError.ThrowExceptionForHR(this.sampleGrabber.SetOneShot(false));
            // The value 1 selects BufferCB on ISampleGrabberCB, which receives the sample's bytes
            // rather than the IMediaSample.
            DsError.ThrowExceptionForHR(this.sampleGrabber.SetCallback(this.sampleGrabberCallback, 1));
        }

        private static AMMediaType CreateMediaType()
        {
            // Only major type and subtype are set, so the grabber accepts RGB24 video of any frame
            // size.
            return new AMMediaType
            {
                majorType = MediaType.Video,
                subType = MediaSubType.RGB24
            };
        }

        private void CreateCaptureGraphBuilder()
        {
            this.captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
            // Ties the builder to this graph.
            DsError.ThrowExceptionForHR(this.captureGraphBuilder.SetFiltergraph((IGraphBuilder)this.filterGraph));

            object streamConfig;
            captureGraphBuilder.FindInterface(PinCategory.Capture, MediaType.Video, captureFilter, typeof(IAMStreamConfig).GUID, out streamConfig);
            ReleaseComObject(ref streamConfig);
        }

        private void ConfigureResolution()
        {
            // A configured resolution is applied first. The format is then read back, because
            // ApplyResolution leaves it unchanged when no capability matches.
            if (this.settings.VideoResolution != null)
            {
                this.SetResolution(this.settings.VideoResolution.Value);
            }

            var currentResolution = this.GetCurrentResolution();

            // The callback gets the size actually in effect, not the size requested.
            this.sampleGrabberCallback.SetFrameSize(currentResolution);

            // With no configured resolution, the camera's current size is written back into the
            // settings, so a later Start requests it explicitly.
            if (this.settings.VideoResolution == null)
            {
                this.settings.VideoResolution = currentResolution;
            }
        }

        private void SetResolution(Size resolution)
        {
            // If no capture pin is found, resolution setting is skipped. A pin without
            // IAMStreamConfig makes the cast throw.
            var streamConfig = (IAMStreamConfig)DsFindPin.ByCategory(this.captureFilter, PinCategory.Capture, 0);
            if (streamConfig == null)
            {
                return;
            }

            try
            {
                ApplyResolution(resolution, streamConfig);
            }
            finally
            {
                ReleaseComObject(ref streamConfig);
            }
        }

        /// <summary>
        /// Fully releases the runtime wrapper and nulls the caller's variable, so a later call does
        /// nothing. Null and non-COM values are left untouched.
        /// </summary>
        private static void ReleaseComObject<T>(ref T comObject) where T : class
        {
            if (comObject == null || !Marshal.IsComObject(comObject))
            {
                return;
            }

            Marshal.FinalReleaseComObject(comObject);
            comObject = default(T);
        }

        /// <summary>
        /// Walks every capability of the pin and calls SetFormat for each one whose bitmap width
        /// and height equal the request, so with several matches the last one stays set. For
        /// example, a 640x480 request matches only entries whose BmiHeader is 640 by 480, whatever
        /// their subtype.
        /// </summary>
        private static void ApplyResolution(Size resolution, IAMStreamConfig streamConfig)
        {
            int capabilityCount, capabilitySize;
            streamConfig.GetNumberOfCapabilities(out capabilityCount, out capabilitySize);

            // One buffer of the reported capability size is reused for every GetStreamCaps call
            // and freed in the outer finally.
            var capabilityBuffer = Marshal.AllocCoTaskMem(capabilitySize);

            try
            {
                for (var i = 0; i < capabilityCount; i++)
                {
                    AMMediaType mediaType;
                    var result = streamConfig.GetStreamCaps(i, out mediaType, capabilityBuffer);
                    DsError.ThrowExceptionForHR(result);

                    try
                    {
                        var videoInfo = new VideoInfoHeader();
                        Marshal.PtrToStructure(mediaType.formatPtr, videoInfo);

                        if (videoInfo.BmiHeader.Width == resolution.Width && videoInfo.BmiHeader.Height == resolution.Height)
                        {
                            DsError.ThrowExceptionForHR(streamConfig.SetFormat(mediaType));
                        }
                    }
                    finally
                    {
                        // Each media type returned by GetStreamCaps is freed whether it matched or
                        // not.
                        DsUtils.FreeAMMediaType(mediaType);
                    }
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(capabilityBuffer);
            }
        }

        /// <summary>
        /// Reads the capture pin's current format and returns the bitmap width and height from its
        /// VideoInfoHeader.
        /// </summary>
        private Size GetCurrentResolution()
        {
            var streamConfig = (IAMStreamConfig)DsFindPin.ByCategory(this.captureFilter, PinCategory.Capture, 0);
            var mediaType = new AMMediaType();

            try
            {
                DsError.ThrowExceptionForHR(streamConfig.GetFormat(out mediaType));
                // A format with no format block can't give a size, so it is raised as a
                // CameraException.
                if (mediaType.formatPtr == IntPtr.Zero)
                {
                    throw new CameraException(StringResolver.GetString(4498));
                }

                var videoInfo = new VideoInfoHeader();
                Marshal.PtrToStructure(mediaType.formatPtr, videoInfo);

                return new Size(videoInfo.BmiHeader.Width, videoInfo.BmiHeader.Height);
            }
            finally
            {
                // Runs on both success and exception, releasing the media type and the pin
                // reference.
                DsUtils.FreeAMMediaType(mediaType);
                ReleaseComObject(ref streamConfig);
            }
        }

        private void ConnectPins()
        {
            // Both start null so the finally block releases only the pins that were found.
            IPin capturePin = null, grabberInputPin = null;

            try
            {
                capturePin = DsFindPin.ByCategory(this.captureFilter, PinCategory.Capture, 0);
                grabberInputPin = DsFindPin.ByDirection((IBaseFilter)this.sampleGrabber, PinDirection.Input, 0);

                // IGraphBuilder.Connect may insert intermediate filters when the camera cannot
                // deliver RGB24 directly.
                var result = ((IGraphBuilder)this.filterGraph).Connect(capturePin, grabberInputPin);
                DsError.ThrowExceptionForHR(result);
            }
            finally
            {
                ReleaseComObject(ref capturePin);
                ReleaseComObject(ref grabberInputPin);
            }
        }

        private void RunGraph()
        {
            DsError.ThrowExceptionForHR(((IMediaControl)this.filterGraph).Run());
        }

        public void Stop()
        {
            // Stop before Start, or a second Stop after the objects are released, does nothing.
            if (this.filterGraph == null)
            {
                return;
            }

            // Detached first, so frames that arrive while the graph is stopping aren't forwarded.
            this.sampleGrabberCallback.RemoveFrameGrabbedHandler(this.OnFrameGrabbed);

            try
            {
                DsError.ThrowExceptionForHR(((IMediaControl)this.filterGraph).Stop());
            }
            finally
            {
                // The COM objects are released even when Stop fails, and the exception still
                // propagates.
                this.ReleaseComObjects();
            }
        }

        /// <summary>
        /// Filters are released before the builder and the graph, and each reference ends up null.
        /// </summary>
        private void ReleaseComObjects()
        {
            ReleaseComObject(ref captureFilter);
            ReleaseComObject(ref sampleGrabber);
            ReleaseComObject(ref captureGraphBuilder);
            ReleaseComObject(ref filterGraph);
        }

        public void Dispose()
        {
            // Repeated calls return early through the null check in Stop.
            this.Stop();
        }
    }
}
