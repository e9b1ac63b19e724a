using System;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Threading;
using Cameras.FrameGrabber;
using Cameras.FrameGrabber.Properties;
using Cameras.Settings;
using Grabber;
using System.Globalization;

namespace Cameras.Rtsp {
	/// <summary>
	/// Tests image URL pointing to camera's stream (using RtspGrabber)
	/// </summary>
	internal class RtspImageUrlTester : IImageUrlTester {
		/// <summary>
		/// Occurs when image URL failed
		/// </summary>
		public event EventHandler<ImageUrlFailedEventArgs> ImageUrlFailed;
		/// <summary>
		/// The event is created on the first test, reused and reset for later ones, and disposed
		/// only by the finalizer. Stop reads it from another thread.
		/// </summary>
		private volatile AutoResetEvent requestCompleted = null;
		private RtspGrabber grabber = null;
		/// <summary>
		/// Set on the grabber's callback thread and read after the wait ends. It stays false on
		/// failure, timeout or Stop.
		/// </summary>
		private bool isUrlWorking = false;

		/// <summary>
		/// Raise <see cref="ImageUrlFailed"/> event
		/// </summary>
		/// <param name="eventArgs">Event arguments</param>
		private void OnImageUrlFailed(ImageUrlFailedEventArgs eventArgs) {
			EventHandler<ImageUrlFailedEventArgs> handler = ImageUrlFailed;
			if(handler!=null) {
				handler(this, eventArgs);
			}
		}
		/// <summary>
		/// Overall time (regardless of a time needed to start playing)
		/// to reply a single request
		/// </summary>
		public TimeSpan RequestTimeout { get; set; }
		/// <summary>
		/// Test image URL
		/// </summary>
		/// <param name="imageUrl">Image URL</param>
		/// <param name="ipAddress">IP address before URL address replacement</param>
		/// <param name="port">IP port before URL address replacement</param>
		/// <param name="userName">User name to access URL</param>
		/// <param name="password">Password related to user name</param>
		/// <returns><c>true</c> if image URL is working; <c>false</c> otherwise</returns>
		public bool IsImageUrlWorking(string imageUrl, string ipAddress, int port, string userName, string password) {
			string rtspUrl = GetRtspUrl(imageUrl, ipAddress, port);
			return TestRtspUrl(rtspUrl, userName, password);
		}
		/// <summary>
		/// Get RTSP URL by replacing IP address in <paramref name="imageUrl"/> to <paramref name="newIpAddress"/>
		/// </summary>
		/// <param name="imageUrl">URL to modify</param>
		/// <param name="newIpAddress">New IP address</param>
		/// <param name="port">IP port before URL address replacement</param>
		/// <returns>Modified RTSP URL</returns>
		private static string GetRtspUrl(string imageUrl, string newIpAddress, int port) {
			return string.Format(CultureInfo.InvariantCulture,
				"rtsp://{0}:{1:D}/{2}", newIpAddress, port, imageUrl);
		}
		/// <summary>
		/// Test RTSP URL
		/// </summary>
		/// <param name="rtspUrl">RTSP URL to test</param>
		/// <param name="userName">User name to access URL</param>
		/// <param name="password">Password related to user name</param>
		/// <returns><c>true</c> if image URL is working; <c>false</c> otherwise</returns>
		private bool TestRtspUrl(string rtspUrl, string userName, string password) {
			// Steps run in a fixed order. Reset first, start, wait until a state change, a timeout
			// or Stop, then always stop the grabber before reading the flag.
			Initialize();
			StartPlayback(rtspUrl, userName, password);
			WaitForRequest();
			StopPlayback();
			return isUrlWorking;
		}
		/// <summary>
		/// Create grabber and signal
		/// </summary>
		private void Initialize() {
			isUrlWorking = false;
			// The event is reset so a Set left over from an earlier test or an earlier Stop cannot
			// end this wait at once.
			if(requestCompleted==null) {
				requestCompleted = new AutoResetEvent(false);
			}
			requestCompleted.Reset();
			// A new grabber is created for each test and subscribed before Start, so no early
			// state change is missed.
			grabber = new RtspGrabber();
			grabber.ConnectionState += HandleConnectionState;
		}
		/// <summary>
		/// Handle RTSP URL test result
		/// </summary>
		/// <param name="objectName">Name of object generating the connection state change</param>
		/// <param name="description">Optional connection error description if there's one</param>
		private void HandleConnectionState(string objectName, string description) {
			// "RTSP" reports a connection failure and "video" reports that video arrived. Other
			// names are ignored and the wait goes on.
			if(objectName.Equals("RTSP")) {
				// The waiter is released before the failure event is raised, with isUrlWorking
				// still false.
				requestCompleted.Set();
				ImageUrlFailedEventArgs eventArgs =
					new ImageUrlFailedEventArgs(GetFailureDetails(description));
				OnImageUrlFailed(eventArgs);
				return;
			}
			if(objectName.Equals("video")) {
				isUrlWorking = true;
				requestCompleted.Set();
			}
		}
		/// <summary>
		/// Get failure information by failure description returned
		/// from RTSP URL test
		/// </summary>
		/// <param name="description">Optional connection error description if there's one</param>
		/// <returns>Failure information with failure
		/// reason and human-readable description/instructions</returns>
		private static FailureDetails GetFailureDetails(string description) {
			// A "401" anywhere in the description means the credentials were refused. A null
			// description skips this check.
			if(description!=null && description.Contains("401")) {
				return new FailureDetails(CaptureFailureReason.AccessDenied, Resources.AccessDeniedMessage());
			}
			if(!NetworkInterface.GetIsNetworkAvailable()) {
				return new FailureDetails(CaptureFailureReason.NetworkFailed, Resources.NetworkFailedMessage());
			}
			// With the network up and no 401, the reason is None and the description is null.
			return new FailureDetails(CaptureFailureReason.None, null);
		}
		/// <summary>
		/// Start decoding RTSP stream using <see cref="RtspGrabber"/>
		/// </summary>
		/// <param name="rtspUrl">RTSP URL to test</param>
		/// <param name="userName">User name to access URL</param>
		/// <param name="password">Password related to user name</param>
		private void StartPlayback(string rtspUrl, string userName, string password) {
			grabber.Start(CreateOptions(rtspUrl, userName, password));
		}
		/// <summary>
		/// Create options for playback initialization using specified arguments
		/// </summary>
		/// <param name="rtspUrl">RTSP URL to test</param>
		/// <param name="userName">User name to access URL</param>
		/// <param name="password">Password related to user name</param>
		/// <returns>Options for playback initialization</returns>
		private static VideoSourceOptions CreateOptions(string rtspUrl, string userName, string password) {
			VideoSourceOptions options = new VideoSourceOptions();
			options.Url = rtspUrl;
			options.Username = userName;
			options.Password = password;
			// RTSP media is carried over the TCP connection instead of UDP.
			options.UseTcpStream = true;
			return options;
		}
		/// <summary>
		/// Wait for request processing
		/// </summary>
		private void WaitForRequest() {
			// The default RequestTimeout is zero, so the wait returns at once unless a timeout is
			// set. The result is ignored, and only isUrlWorking decides.
			requestCompleted.WaitOne(RequestTimeout);
		}
		/// <summary>
		/// Detach from <see cref="RtspGrabber"/> events and stop it
		/// </summary>
		private void StopPlayback() {
			// The handler is detached before stopping, so state changes raised during shutdown are
			// not handled.
			grabber.ConnectionState -= HandleConnectionState;
			grabber.Stop();
			grabber = null;
		}
		/// <summary>
		/// Stop retrieving camera images
		/// </summary>
		public void Stop() {
			// This only wakes the wait, and the test then stops its grabber and returns false
			// unless video arrived. The event is null before the first test.
			requestCompleted?.Set();
		}
		/// <summary>
		/// Finalizes an instance of the <see cref="RtspImageUrlTester"/> class.
		/// </summary>
		~RtspImageUrlTester() {
			if(requestCompleted!=null) {
				requestCompleted.Dispose();
			}
			requestCompleted = null;
		}
	}
}
