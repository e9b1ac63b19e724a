using System;
using System.Drawing;
using System.Net.NetworkInformation;
using Grabber;
using Cameras.FrameGrabber;
using Cameras.Settings;
using Cameras.FrameGrabber.Properties;

namespace IpCameraCapture {
	/// <summary>
	/// Video source based on <see cref="RtspGrabber"/>
	/// </summary>
	internal class RtspVideoSource : IVideoSource, IDisposable {
		private readonly string imageUrl;
		private readonly IIPCameraCaptureSettings captureSettings;
		/// <summary>
		/// Set by the first audio packet and never reset, even when the grabber is recreated.
		/// </summary>
		private bool audioStarted = false;
		/// <summary>
		/// Underlying IP camera capture device
		/// </summary>
		private RtspGrabber grabber;
		/// <summary>
		/// Options used to initialize IP camera capture device
		/// </summary>
		private readonly VideoSourceOptions options;
		/// <summary>
		/// Input stream player's frame rate manager
		/// </summary>
		private readonly IFrameRateManager frameRateManager;
		/// <summary>
		/// Last retrieved bitmap
		/// </summary>
		private Bitmap lastBitmap = null;
		private bool isRunning = false;

		/// <summary>
		/// Gets value indicating if media source is running
		/// </summary>
		public bool IsRunning {
			get {
				return isRunning;
			}
			private set {
				isRunning = value;
			}
		}
		/// <summary>
		/// Occurs when a new frame is grabbed by <see cref="RtspGrabber"/>
		/// from camera
		/// </summary>
		public event EventHandler<NewFrameGrabbedEventArgs> NewFrameGrabbed;
		/// <summary>
		/// Raise <see cref="NewFrameGrabbed"/> event
		/// </summary>
		/// <param name="eventArgs">New frame grabbed event arguments</param>
		private void OnNewFrameGrabbed(NewFrameGrabbedEventArgs eventArgs) {
			EventHandler<NewFrameGrabbedEventArgs> handler = NewFrameGrabbed;
			if(handler!=null) {
				handler(this, eventArgs);
			}
		}
		/// <summary>
		/// Occurs when a new audio sample is grabbed by <see cref="RtspGrabber"/>
		/// </summary>
		public event EventHandler<NewAudioSampleGrabbedEventArgs> NewAudioSampleArrived;
		/// <summary>
		/// Raise <see cref="NewAudioSampleArrived"/> event
		/// </summary>
		/// <param name="eventArgs">New audio sample grabbed event arguments</param>
		private void OnNewAudioSampleArrived(NewAudioSampleGrabbedEventArgs eventArgs) {
			EventHandler<NewAudioSampleGrabbedEventArgs> handler = NewAudioSampleArrived;
			if(handler!=null) {
				handler(this, eventArgs);
			}
		}
		/// <summary>
		/// Occurs when a frame grabbing error occurred (for instance,
		/// IP camera is busy)
		/// </summary>
		public event EventHandler<FrameGrabbingErrorEventArgs> FrameGrabbingError;
		/// <summary>
		/// Raise <see cref="FrameGrabbingError"/> event
		/// </summary>
		/// <param name="errorEventArgs">Frame grabbing error event
		/// arguments</param>
		private void OnFrameGrabbingError(FrameGrabbingErrorEventArgs errorEventArgs) {
			EventHandler<FrameGrabbingErrorEventArgs> handler = FrameGrabbingError;
			if(handler!=null) {
				handler(this, errorEventArgs);
			}
		}
		/// <summary>
		/// Gets current frame rate
		/// </summary>
		public double CurrentFrameRate {
			get {
				return frameRateManager.CurrentFrameRate;
			}
		}
		/// <summary>
		/// Gets or sets preferred frame rate
		/// </summary>
		public FrameRateLevel PreferredFrameRate {
			get {
				return frameRateManager.PreferredFrameRateLevel;
			}
			set {
				frameRateManager.PreferredFrameRateLevel = value;
			}
		}
		/// <summary>
		/// Occurs when video source stopped grabbing data
		/// </summary>
		public event EventHandler GrabbingStopped;
		/// <summary>
		/// Raise <see cref="GrabbingStopped"/> event
		/// </summary>
		private void OnGrabbingStopped() {
			EventHandler handler = GrabbingStopped;
			if(handler!=null) {
				handler(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Gets value specifying a current audio format
		/// </summary>
		public AudioFormat AudioFormat {
			get {
				// Channels and sample rate are read from the current grabber, so after a restart
				// they reflect the new instance.
				return new AudioFormat {
					Channels = grabber.AudioChannels,
					SampleRate = grabber.AudioSampleRate,
					BitsPerSample = 16
				};
			}
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="RtspVideoSource"/> class
		/// </summary>
		/// <param name="imageUrl">Image URL</param>
		/// <param name="captureSettings">IP camera capture settings</param>
		public RtspVideoSource(string imageUrl,
			IIPCameraCaptureSettings captureSettings) {
			// The frame rate manager must exist before handlers are attached, because
			// HandleVideoData uses it.
			frameRateManager = FrameRateManagerFactory.CreateFrameRateManager();
			this.imageUrl = imageUrl;
			this.captureSettings = captureSettings;
			options = CreateOptions();
			grabber = CreateGrabber();
			SubscribeEvents();
		}
		/// <summary>
		/// Get, configure and return capture options
		/// </summary>
		/// <returns>Configured capture options</returns>
		private VideoSourceOptions CreateOptions() {
			VideoSourceOptions options = new VideoSourceOptions();
			options.Url = imageUrl;
			options.Username = captureSettings.UserName;
			options.Password = captureSettings.Password;
			options.UseTcpStream = true;
			return options;
		}
		/// <summary>
		/// Create and return a new IP camera capture device instance
		/// </summary>
		/// <returns>New IP camera capture device instance</returns>
		private static RtspGrabber CreateGrabber() {
			return new RtspGrabber();
		}
		/// <summary>
		/// Subscribe event handlers
		/// </summary>
		private void SubscribeEvents() {
			grabber.VideoData += HandleVideoData;
			grabber.AudioData += HandleAudioData;
			grabber.ConnectionState += HandleConnectionState;
			// NetworkChange is a static event and holds a reference to this instance until
			// UnsubscribeEvents runs.
			NetworkChange.NetworkAvailabilityChanged += HandleNetworkAvailabilityChanged;
		}
		/// <summary>
		/// Handle availability change of the network
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="args">Event arguments</param>
		private void HandleNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs args) {
			// Only loss of the network is handled. Regaining it does not restart grabbing.
			if(args.IsAvailable) {
				return;
			}
			IsRunning = false;
			OnFrameGrabbingError(new FrameGrabbingErrorEventArgs(
				CaptureFailureReason.NetworkFailed, Resources.NetworkFailedMessage()));
		}
		/// <summary>
		/// Process new audio sample arrived
		/// </summary>
		/// <param name="packet">Packet containing audio sample</param>
		private void HandleAudioData(Packet packet) {
			audioStarted = true;
			NewAudioSampleGrabbedEventArgs eventArgs =
				new NewAudioSampleGrabbedEventArgs(packet.audioSamples);
			OnNewAudioSampleArrived(eventArgs);
		}
		/// <summary>
		/// Process new frame (packet containing image) arrived
		/// </summary>
		/// <param name="packet">Packet containing new image</param>
		private void HandleVideoData(Packet packet) {
			// Frames rejected by the frame rate manager are dropped, and lastBitmap keeps the
			// previous accepted frame.
			if(frameRateManager.ConfirmNewFrameProcessing()) {
				lastBitmap = packet.bitmap;
				NewFrameGrabbedEventArgs eventArgs =
					new NewFrameGrabbedEventArgs(lastBitmap, 0);
				OnNewFrameGrabbed(eventArgs);
			}
		}
		/// <summary>
		/// Handle IP camera video source state (see other constants
		/// defined in <see cref="RtspGrabber"/> class)
		/// </summary>
		/// <param name="objectName">Name of object generating the connection state change</param>
		/// <param name="description">Optional connection error description if there's one</param>
		private void HandleConnectionState(string objectName, string description) {
			if(IsErrorState(objectName)) {
				if(lastBitmap!=null) {
					// Re-send the last accepted frame as an independent deep copy before
					// reporting, so subscribers get an image separate from the packet bitmap
					// already handed out with an earlier event.
					lastBitmap = (Bitmap)DSUtilities.Drawing.ImageUtilities.CreateDeepCopy(lastBitmap);
					NewFrameGrabbedEventArgs eventArgs =
						new NewFrameGrabbedEventArgs(lastBitmap, 0);
					OnNewFrameGrabbed(eventArgs);
				}
				// An "Abort" before any audio sample arrived triggers a restart with audio
				// disabled instead of an error. Once audio has started, the same "Abort" is
				// reported as an error.
				if(IsConnectionLostBeforeAudio(description)) {
					RestartWithoutAudio();
					return;
				}
				ReportGrabbingError(objectName, description);
			}
		}
		/// <summary>
		/// Check if video source entered in error state
		/// </summary>
		/// <param name="objectName">Name of object generating the connection state change</param>
		/// <returns><c>true</c> if video source entered in
		/// error state; <c>false</c> otherwise</returns>
		private static bool IsErrorState(string objectName) {
			// Only state changes from the "RTSP" object count as errors; all other object names
			// are ignored. A null objectName throws here.
			return objectName.Equals("RTSP");
		}
		/// <summary>
		/// Check if connection to camera was lost during video
		/// playback and audio grabbing didn't even start
		/// </summary>
		/// <param name="description">Optional connection error description if there's one</param>
		/// <returns><c>true</c> if connection to camera was lost during video
		/// playback and audio grabbing didn't even start; <c>false</c> otherwise</returns>
		private bool IsConnectionLostBeforeAudio(string description) {
			// The static string.Equals accepts a null description and returns false for it.
			return string.Equals(description, "Abort") && !audioStarted;
		}
		/// <summary>
		/// Handle IP camera connection error
		/// </summary>
		private void RestartWithoutAudio() {
			// Order matters here. Handlers are detached before the old grabber is disposed, so it
			// cannot call back into this instance. The new grabber gets its handlers before Start,
			// so no early frame is lost. SubscribeEvents also re-adds the NetworkChange handler
			// removed just above, leaving exactly one subscription.
			IsRunning = false;
			UnsubscribeEvents();
			grabber.Dispose();
			grabber = CreateGrabber();
			SubscribeEvents();
			// These options are local only. A later call to Start uses the options built in the
			// constructor, which still have audio enabled.
			VideoSourceOptions options = CreateOptions();
			options.DisableAudio = true;
			IsRunning = true;
			grabber.Start(options);
		}
		/// <summary>
		/// Emit frame grabbing error event
		/// </summary>
		/// <param name="objectName">Name of object generating the connection state change</param>
		/// <param name="description">Optional connection error description if there's one</param>
		private void ReportGrabbingError(string objectName, string description) {
			IsRunning = false;
			OnFrameGrabbingError(new FrameGrabbingErrorEventArgs(
				GetFailureReason(), GetErrorMessage(objectName, description)));
		}
		/// <summary>
		/// Get failure reason depending on network availability
		/// </summary>
		/// <returns>Failure reason</returns>
		private static CaptureFailureReason GetFailureReason() {
			// Network availability is checked at reporting time: NetworkFailed if no interface is
			// up, otherwise ConnectionFailed.
			if(!IsNetworkAvailable()) {
				return CaptureFailureReason.NetworkFailed;
			}
			return CaptureFailureReason.ConnectionFailed;
		}
		/// <summary>
		/// Checks if network is available
		/// </summary>
		/// <returns><c>true</c> if network is available; otherwise, <c>false</c></returns>
		private static Boolean IsNetworkAvailable() {
			return NetworkInterface.GetIsNetworkAvailable();
		}
		/// <summary>
		/// Get log message describing an error
		/// </summary>
		/// <param name="objectName">Name of object generating the connection state change</param>
		/// <param name="description">Optional connection error description if there's one</param>
		/// <returns>Log message describing an error</returns>
		private static string GetErrorMessage(string objectName, string description) {
			// For example, objectName "RTSP" and description "Abort" give "Source: RTSP;
			// description: Abort".
			return string.Format("Source: {0}; description: {1}", objectName,
				description);
		}
		/// <summary>
		/// Start image source player
		/// </summary>
		public void Start() {
			IsRunning = true;
			grabber.Start(options);
		}
		/// <summary>
		/// Stop image source player
		/// </summary>
		public void Stop() {
			IsRunning = false;
			grabber.Stop();
			OnGrabbingStopped();
		}
		/// <summary>
		/// Release resources
		/// </summary>
		public void Dispose() {
			// Stop runs first so GrabbingStopped is raised while subscribers are still attached.
			// Detaching afterwards also releases the static NetworkChange reference.
			Stop();
			UnsubscribeEvents();
			grabber.Dispose();
		}
		/// <summary>
		/// Unsubscribe event handlers
		/// </summary>
		private void UnsubscribeEvents() {
			grabber.VideoData -= HandleVideoData;
			grabber.AudioData -= HandleAudioData;
			grabber.ConnectionState -= HandleConnectionState;
			NetworkChange.NetworkAvailabilityChanged -= HandleNetworkAvailabilityChanged;
		}
	}
}
