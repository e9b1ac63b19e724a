using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Drawing;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using DSUtilities.Drawing;
using DSErrorReporter;
using Cameras.Settings;
using Cameras.FrameGrabber;
using WebRequestFactory;

namespace IpCameraCapture
{
	/// <summary>
	/// This class captures frames which are taken by HTTP jpeg requests.
	/// </summary>
	/// <remarks>Applied design pattern - Adapter
	/// This class receives frame as a stream of jpeg files which collects from a below-level component
	/// and convert frames to a Bitmap objects, therefore it is an Adapter for an external library.
	/// </remarks>
	///
	internal sealed class IpCameraFrameGrabber: IVideoSource, IDisposable
	{
		/// <summary>
		/// Decides which downloaded frames get decoded. It is reset whenever an error is raised or
		/// grabbing stops.
		/// </summary>
		private readonly IFrameRateManager frameRateManager =
			FrameRateManagerFactory.CreateFrameRateManager();
		private readonly ImageConverter imgConverter = new ImageConverter();

		#region Private data members

		private bool disposed;
		private Thread workerThread;
		private readonly object workerThreadSynch = new object();
		private bool preventCaching;
		private HttpWebRequest httpWebRequest;
		private int requestTimeout = 30000;
		private WebResponse httpWebResponse;
		private bool stopSignal;
		private Stream responseStream;
		private readonly Stopwatch stopwatch = new Stopwatch();
		private readonly object _frameGrabbingErrorEventSynch = new object();
		private readonly object _grabbingStoppedEventSynch = new object();
		private readonly object _newFrameGrabbedEventSynch = new object();
		private bool useConnectionGroup;
		private int minFrameInterval;
		private string sourceUrl;
		private string userName;
		private string password;
		private string brandName;
		private string modelName;
		private string referrer;

		#endregion

		#region Private events

		/// <summary>
		/// Occurs when the video from a camera is not available.
		/// </summary>
		private event EventHandler<FrameGrabbingErrorEventArgs> _frameGrabbingError;
		/// <summary>
		/// Occurs when the server has stopped to send frames to the client.
		/// </summary>
		private event EventHandler _grabbingStopped;
		/// <summary>
		/// Occurs when the video buffer is new Bitmap object captured from the camera.
		/// </summary>
		private event EventHandler<NewFrameGrabbedEventArgs> _newFrameGrabbed;

		#endregion

		/// <summary>
		/// The settings are copied once, so later changes to the settings object are not picked up.
		/// The URL is passed separately.
		/// </summary>
		internal IpCameraFrameGrabber(string sourceUrl, IIPCameraCaptureSettings settings)
		{
			SetUserName(settings.UserName);
			SetPassword(settings.Password);
			SetBrandName(settings.Model.BrandName);
			SetModelName(settings.Model.ModelName);
			SetSourceUrl(sourceUrl);
			SetPreventCaching(settings.Model.PreventCaching);
		}

		internal bool GetUseConnectionGroup()
		{
			return useConnectionGroup;
		}

		internal void SetUseConnectionGroup(bool value)
		{
			useConnectionGroup = value;
		}

		internal bool GetPreventCaching()
		{
			return preventCaching;
		}

		internal void SetPreventCaching(bool value)
		{
			preventCaching = value;
		}

		internal int GetMinFrameInterval()
		{
			return minFrameInterval;
		}

		internal void SetMinFrameInterval(int value)
		{
			minFrameInterval = value;
		}

		internal string GetSourceUrl()
		{
			return sourceUrl;
		}

		internal void SetSourceUrl(string value)
		{
			sourceUrl = value;
		}

		internal string GetUserName()
		{
			return userName;
		}

		internal void SetUserName(string value)
		{
			userName = value;
		}

		internal string GetPassword()
		{
			return password;
		}

		internal void SetPassword(string value)
		{
			password = value;
		}

		internal string GetBrandName()
		{
			return brandName;
		}

		internal void SetBrandName(string value)
		{
			brandName = value;
		}

		internal string GetModelName()
		{
			return modelName;
		}

		internal void SetModelName(string value)
		{
			modelName = value;
		}

		public string GetReferrer()
		{
			return referrer;
		}

		public void SetReferrer(string value)
		{
			referrer = value;
		}

		public int GetTimeout()
		{
			return requestTimeout;
		}

		public void SetTimeout(int value)
		{
			requestTimeout = value;
		}

		#region Public properties
		public double CurrentFrameRate
		{
			get { return frameRateManager.CurrentFrameRate; }
		}
		public FrameRateLevel PreferredFrameRate
		{
			get { return frameRateManager.PreferredFrameRateLevel; }
			set { frameRateManager.PreferredFrameRateLevel = value; }
		}
		/// <summary>
		/// This property is used for managing grabbing thread.
		/// </summary>
		/// <remarks>We need thread-safety when access this property because multiple
		/// threads can access it.
		/// </remarks>
		public bool IsRunning
		{
			get
			{
				lock (workerThreadSynch)
				{
					// Join(0) does not wait; it returns true only once the thread has ended. A
					// thread that ends between the two checks therefore counts as not running.
					return (null != workerThread) && // has thread instance
							workerThread.IsAlive && // and it is alive
							!workerThread.Join(0); // but has been stopped
				}
			}
		}
		public AudioFormat AudioFormat
		{
			get;
			private set;
		}

		#endregion

		#region IDispose
		public void Dispose()
		{
			Dispose(true);

			// Remove this object of the finalization queue.
			GC.SuppressFinalize(this);
		}
		#endregion

		/// <summary>
		/// This method starts frame grabbing process.
		/// </summary>
		public void Start()
		{
			if (IsRunning)
			{
				// Start while running, with no stop requested, does nothing, so repeated calls are
				// harmless.
				if (!stopSignal)
				{
					return;
				}

				// A stopped worker thread is still finishing: wait for it before starting a new one.
				workerThread?.Join();
			}

			// Indicates if the video source must be stopped.
			stopSignal = false;
			// Check if the video source assigned properly.
			if (string.IsNullOrEmpty(GetSourceUrl()))
			{
				// stopSignal has already been cleared when this throws, but no thread is created.
				throw new ArgumentNullException(Cameras.FrameGrabber.Properties.Resources.SourceParameterName());
			}
			RunWorkerThread();
		}
		/// <summary>
		/// This method stops frame grabbing process.
		/// </summary>
		public void Stop()
		{
			// Returns at once when no worker is alive. GrabbingStopped is raised on the caller's
			// thread, before the worker has finished its current cycle.
			if (!IsRunning) { return; }
			stopSignal = true;
			OnGrabbingStopped(EventArgs.Empty);
			// Abort the pending request (the worker thread may release it meanwhile).
			httpWebRequest?.Abort();
		}

		/// <summary>
		/// Dispose(false) returns immediately, so finalization does no cleanup.
		/// </summary>
		~IpCameraFrameGrabber()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of readability and maintainability.
			Dispose(false);
		}

		private void Dispose(bool disposing)
		{
			// We can not throw any exceptions here because this code can be called from finalizer.

			// no more than once!
			if (disposed) { return; }
			// Only an explicit Dispose gets past here. It just raises stopSignal, and the worker
			// releases its own connections in its finally block.
			if (!disposing) { return; }

			disposed = true;

			// Signal the worker thread to stop if object was not disposed before.
			if (workerThread != null)
			{
				// Stop frame grabbing process.
				stopSignal = true;
			}
		}
		private void BuildHttpWebRequest()
		{
			// When preventCaching is set, a random query value makes each request unique, so no
			// cached image is returned.
			string requestUri = preventCaching ? GetFormattedRequestUrl() : GetSourceUrl();
			httpWebRequest = WebRequestBuilder.CreateConfiguredRequest(requestUri, GetBrandName(), GetModelName(),
				GetUserName(), GetPassword(), GetReferrer());
		}

		private string GetFormattedRequestUrl()
		{
			var dateTime = DateTime.Now;
		    var rnd = new Random((int)dateTime.Ticks);
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}_={2}", GetSourceUrl().Trim(), GetTrailingSymbol(), rnd.Next());
		}

		private char GetTrailingSymbol()
		{
			return GetSourceUrl().IndexOf('?') == -1 ? '?' : '&';
		}

		private void SetAuthenticationHeader()
		{
			// Credentials are set only when a user name is given. An empty password is still sent
			// with it.
			if (!string.IsNullOrEmpty(GetUserName()))
			{
				httpWebRequest.Credentials = new NetworkCredential(GetUserName(), GetPassword());
			}
		}

		private void PrepareHttpWebRequest()
		{
			BuildHttpWebRequest();
			httpWebRequest.Timeout = requestTimeout;
			SetAuthenticationHeader();
			if (GetUseConnectionGroup())
			{
				// The name is the same for every request from this instance. Its connections stay
				// separate from other grabbers but are shared across its own cycles.
				httpWebRequest.ConnectionGroupName = GetHashCode().ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Aborting before dropping the reference ends any GetResponse or Read still blocked on it.
		/// </summary>
		private void DisposeHttpWebRequest()
		{
			if (httpWebRequest == null)
			{
				return;
			}

			httpWebRequest.Abort();
			httpWebRequest = null;
		}

		private void DisposeResponseStream()
		{
			if (responseStream == null)
			{
				return;
			}
			responseStream.Close();
			responseStream.Dispose();
			responseStream = null;
		}

		private void DisposeHttpWebResponse()
		{
			if (httpWebResponse == null)
			{
				return;
			}
			httpWebResponse.Close();
			httpWebResponse = null;
		}

		private void DisposeStreams()
		{
			// The request is aborted first so a blocked read fails quickly. Every step checks for
			// null, so this also runs safely after everything was already released.
			DisposeHttpWebRequest();
			DisposeResponseStream();
			DisposeHttpWebResponse();
		}

		/// <summary>
		/// Reads in chunks of up to 1024 bytes until the server closes the stream or a stop is
		/// requested. The whole response body is treated as one frame.
		/// </summary>
		private void DownloadingLoop(byte[] buffer, ref int myOffset)
		{
			while (!stopSignal)
			{
				// Reset offset counter
				if (myOffset > 523264)
				{
					// 523264 is 524288 - 1024, so each read still fits in the buffer. A larger
					// body wraps around and overwrites its own start.
					myOffset = 0;
				}
				// Start elapsed time calculation
				stopwatch.Reset();
				// Only the most recent read is timed. HandleWebException compares that time with
				// requestTimeout.
				stopwatch.Start();
				// Read data from response stream
				int read = responseStream.Read(buffer, myOffset, 1024);
				// Stop elapsed time calculation
				stopwatch.Stop();

				// A read of 0 means the server closed the stream. The unread zero tail of the
				// buffer still goes to decoding.
				if (read == 0)
				{
					break;
				}
				// increment current offset
				myOffset += read;
			}
		}

		private void ProcessBlock(System.Collections.IEnumerable byteBlock)
		{
			// By this point the frame has already been fully downloaded. A declined frame is
			// simply not decoded.
			if (stopSignal || !frameRateManager.ConfirmNewFrameProcessing())
			{
				return;
			}
			Bitmap bitmap;
			// The decoded bitmap is deep-copied and the original disposed at once, so the frame
			// handed out is independent of the converter.
			using (Bitmap oldBitmap = (Bitmap)imgConverter.ConvertFrom(byteBlock))
			{
				bitmap = (Bitmap)ImageUtilities.CreateDeepCopy(oldBitmap);
			}

			if (null == bitmap)
			{
				return;
			}
			// Resolution is fixed at 96 DPI whatever the JPEG header says.
			bitmap.SetResolution(96, 96);

			// Notify client about new frame if there is method subscribed to the event
			if (!stopSignal && _newFrameGrabbed != null)
			{
				// Subscribers take ownership of the bitmap. When nobody listens or a stop was
				// requested, it is disposed here instead.
				OnNewFrameGrabbed(new NewFrameGrabbedEventArgs(bitmap, 0.0));
			}
			else
			{
				bitmap.Dispose();
				bitmap = null;
			}
		}

		private void ProcessBlockMarkers(IEnumerable<byte> byteBlock)
		{
			if (stopSignal)
			{
				return;
			}

			ProcessBlock(byteBlock);
		}

		/// <summary>
		/// Waits until MinFrameInterval ms have passed since capture began, sleeping at most 100 ms
		/// at a time so a stop is noticed quickly. For example, an interval of 350 with 120 elapsed
		/// sleeps 100, 100, then 30. Zero or less means no wait.
		/// </summary>
		private void FrameDelay(DateTime capturingStarted)
		{
			if (GetMinFrameInterval() == 0)
			{
				return;
			}
			int delay =
				GetMinFrameInterval() - (int)DateTime.Now.Subtract(capturingStarted).TotalMilliseconds;
			while (delay > 0)
			{
				if (stopSignal)
				{
					break;
				}
				Thread.Sleep(delay < 100 ? delay : 100);
				delay -= 100;
			}
		}

		private void GetResponseStream()
		{
			// Taken before the request, so the interval covers connecting, downloading and
			// decoding.
			DateTime capturingStartTime = DateTime.Now;
			int myOffset = 0;
			// 512 KB is the largest frame one request can hold.
			byte[] buffer = new byte[524288];

			DisposeHttpWebRequest();

			PrepareHttpWebRequest();

			DisposeHttpWebResponse();

			// Get response stream
			stopwatch.Reset();
			stopwatch.Start();
			// This timing covers only the wait for the response headers.
			httpWebResponse = httpWebRequest.GetResponse();
			stopwatch.Stop();
			responseStream = httpWebResponse.GetResponseStream();

			DownloadingLoop(buffer, ref myOffset);

			// The whole buffer is passed on as one frame.
			ProcessBlockMarkers(buffer);

			FrameDelay(capturingStartTime);

			// Buffer is not required anymore.

			buffer = null;
			// Disposing http-connections
			DisposeHttpWebResponse();
			DisposeHttpWebRequest();
			DisposeResponseStream();
		}

		/// <summary>
		/// Thread procedure that download JPEG files from web-server and convert them to BMP format.
		/// </summary>
		private void GetFramesThread()
		{
			try
			{
				GetResponseStream();
			}
			catch (WebException exc)
			{
				HandleWebException(exc);
			}
			catch (IOException exc)
			{
				HandleIoException(exc);
			}
			catch (Exception exc)
			{
				HandleException(exc);
			}
			finally
			{
				// Runs after every outcome, including a throw partway through opening the
				// connection.
				DisposeStreams();
			}
		}

		private void HandleException(Exception exc)
		{
			// Unexpected failures are only logged. stopSignal stays as it was, so the worker loop
			// tries again after the pause.
			WriteErrorReport(exc);
			// Release CPU before the next attempt.
			Thread.Sleep(250);
		}

		private void WriteErrorReport(Exception exc)
		{
			ApplicationErrorReporter.GetInstance().WriteInLog(Cameras.FrameGrabber.Properties.Resources.FrameGrabbingFailureTitle(),
				Cameras.FrameGrabber.Properties.Resources.FrameGrabbingFailureMessage() + exc +
				Cameras.FrameGrabber.Properties.Resources.FrameGrabbingFailureSource() + GetSourceUrl());
		}

		private void HandleIoException(IOException exc)
		{
			// An I/O error with no network available is fatal and stops grabbing. Otherwise it
			// counts as transient.
			if (!NetworkInterface.GetIsNetworkAvailable())
			{
				NetworkFailed();
			}
			else
			{
				HandleException(exc);
			}
		}

		private void NetworkFailed()
		{
			OnFrameGrabbingError(new FrameGrabbingErrorEventArgs(
				CaptureFailureReason.NetworkFailed, Cameras.FrameGrabber.Properties.Resources.NetworkFailedMessage()));
			// Stop frame grabbing process.
			stopSignal = true;
			// Free resources:
			DisposeHttpWebRequest();
			// Release memory
			DisposeHttpWebResponse();
		}

		/// <summary>
		/// Check if camera returned "service unavailable".
		/// </summary>
		private static bool ReturnedServiceUnavailable(WebException exception)
		{
			// Callers check that Response is not null. The cast expects an HTTP response.
			return ((HttpWebResponse)exception.Response).StatusCode ==
				   HttpStatusCode.ServiceUnavailable;
		}

		private void HandleWebException(WebException exc)
		{
			// A 503 reply raises no error. The worker loop retries after a 250 ms pause.
			if (exc.Response != null && ReturnedServiceUnavailable(exc))
			{
				Thread.Sleep(250);
				return;
			}
			// A timeout reported before requestTimeout has elapsed on the last timed step is
			// retried at once, without any error.
			if (exc.Status == WebExceptionStatus.Timeout &&
				stopwatch.ElapsedMilliseconds < requestTimeout)
			{
				stopwatch.Stop();
				GetFramesThread();
				return;
			}
			stopwatch.Stop();

			// Notify client about error
			FailureDetails details = new WebExceptionExaminer().GetFailureDetails(exc);
			// A request aborted by Stop also ends up here, so no error is reported once a stop was
			// requested. Either way, grabbing stops after this path.
			if (!stopSignal)
			{
				OnFrameGrabbingError(new FrameGrabbingErrorEventArgs(details.Reason,
					details.Description));
			}
			// Stop frame grabbing process.
			stopSignal = true;
			// Release CPU.
			Thread.Sleep(250);
		}

		private void WorkerThread()
		{
			while (!stopSignal)
			{
				// Each pass is one request and one frame. The loop ends only when stopSignal is
				// set.
				GetFramesThread();
			}

			// Release thread instance so a new one can be created
			lock (workerThreadSynch)
			{
				// Cleared under the lock so IsRunning reports false and Start can create a new
				// thread.
				workerThread = null;
			}
		}

		private void RunWorkerThread()
		{
			// Create and start new thread
			lock (workerThreadSynch)
			{
				// Runs as a background thread so it never keeps the process alive. The thread is
				// named after the source URL.
				workerThread = new Thread(WorkerThread)
				{
					Priority = ThreadPriority.Lowest, Name = GetSourceUrl(), IsBackground = true
				};
				workerThread.Start();
			}
		}

		#region New Frame Grabbed

		public event EventHandler<NewFrameGrabbedEventArgs> NewFrameGrabbed
		{
			add { lock (_newFrameGrabbedEventSynch) { _newFrameGrabbed += value; } }
			remove { lock (_newFrameGrabbedEventSynch) { _newFrameGrabbed -= value; } }
		}
		/// <summary>
		/// Raise NewFrame event.
		/// </summary>
		/// <param name="e">Nothing to send.</param>
		/// <remarks> We should lock event while invoking to protect object from unsubscribe while we
		/// check it on 'null'.
		/// </remarks>
		private void OnNewFrameGrabbed(NewFrameGrabbedEventArgs e)
		{
            // Handlers run on the worker thread while the lock is held. Subscribing or
            // unsubscribing from another thread waits until they return.
            lock (_newFrameGrabbedEventSynch)
			{
				// Notify all objects about new frame
				if (_newFrameGrabbed != null) { _newFrameGrabbed(this, e); }
			}
		}

		#endregion

		#region Audio event

		public event EventHandler<NewAudioSampleGrabbedEventArgs> NewAudioSampleArrived;

		#endregion

		#region GrabbingError

		public event EventHandler<FrameGrabbingErrorEventArgs> FrameGrabbingError
		{
			add { lock (_frameGrabbingErrorEventSynch) { _frameGrabbingError += value; } }
			remove { lock (_frameGrabbingErrorEventSynch) { _frameGrabbingError -= value; } }
		}
		/// <summary>
		/// Raise FrameGrabbingError event.
		/// </summary>
		/// <param name="e">Nothing to send.</param>
		/// <remarks> We should lock event while invoking to protect object from unsubscribe while we
		/// check it on 'null'.
		/// </remarks>
		private void OnFrameGrabbingError(FrameGrabbingErrorEventArgs e)
		{
			// Rate tracking restarts before listeners hear of the error.
			frameRateManager.Reset();
			lock (_frameGrabbingErrorEventSynch)
			{
				// Notify all objects about the error
				if (_frameGrabbingError != null) { _frameGrabbingError(this, e); }
			}
		}

		#endregion

		#region GrabbingStopped

		public event EventHandler GrabbingStopped
		{
			add { lock (_grabbingStoppedEventSynch) { _grabbingStopped += value; } }
			remove { lock (_grabbingStoppedEventSynch) { _grabbingStopped -= value; } }
		}
		/// <summary>
		/// Raise GrabbingStopped event.
		/// </summary>
		/// <param name="e">Nothing to send.</param>
		/// <remarks> We should lock event while invoking to protect object from unsubscribe while we
		/// check it on 'null'.
		/// </remarks>
		private void OnGrabbingStopped(EventArgs e)
		{
			// Rate tracking restarts whenever grabbing stops.
			frameRateManager.Reset();
			lock (_grabbingStoppedEventSynch)
			{
				// Notify all objects that grabbing has stopped
				if (_grabbingStopped != null) { _grabbingStopped(this, e); }
			}
		}

		#endregion
	}
}
