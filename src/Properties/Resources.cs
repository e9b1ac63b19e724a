namespace Cameras.FrameGrabber.Properties
{
	/// <summary>
	/// The library's strings: messages, request headers and the keys read from camera answers.
	/// </summary>
	internal static class Resources
	{
		#region Failure messages

		/// <summary>
		/// The message for a camera that refuses the user name or password.
		/// </summary>
		internal static string AccessDeniedMessage()
		{
			// These messages are the human-readable descriptions attached to FailureDetails, next
			// to the failure reason.
			return "The camera refused the user name or password.";
		}

		/// <summary>
		/// The message for a camera that does not answer at its address.
		/// </summary>
		internal static string CameraNotFoundMessage()
		{
			return "No camera was found at the given address and port.";
		}

		/// <summary>
		/// The message for a connection the camera refused.
		/// </summary>
		internal static string ConnectionFailedMessage()
		{
			return "The connection to the camera failed.";
		}

		/// <summary>
		/// The message for an answer that is not video.
		/// </summary>
		internal static string ContentTypeErrorMessage()
		{
			return "The camera's answer is not video.";
		}

		/// <summary>
		/// The message for a network that is not available.
		/// </summary>
		internal static string NetworkFailedMessage()
		{
			return "The network is not available.";
		}

		/// <summary>
		/// The message for a camera whose preview is not available.
		/// </summary>
		internal static string PreviewNotAvailableMessage()
		{
			return "The camera's preview is not available.";
		}

		/// <summary>
		/// The message for a proxy that asks for authentication.
		/// </summary>
		internal static string ProxyAuthenticationNeededMessage()
		{
			return "The proxy needs authentication.";
		}

		/// <summary>
		/// The message for a request the user aborted.
		/// </summary>
		internal static string RequestAbortedByUserMessage()
		{
			return "The request was aborted.";
		}

		/// <summary>
		/// The title of the log entry for a failed JPEG frame grab.
		/// </summary>
		internal static string FrameGrabbingFailureTitle()
		{
			return "IP Camera Frame Grabbing Failure";
		}

		/// <summary>
		/// The text before the exception in that log entry.
		/// </summary>
		internal static string FrameGrabbingFailureMessage()
		{
			// The trailing space separates this text from the exception text that follows it.
			return "Failed to grab a frame: ";
		}

		/// <summary>
		/// The text before the source URL in that log entry.
		/// </summary>
		internal static string FrameGrabbingFailureSource()
		{
			// The surrounding spaces give "Failed to grab a frame: <exception> Source: <url>" when
			// the parts are joined.
			return " Source: ";
		}

		/// <summary>
		/// The name of the video source URL, for the error thrown when it is not set.
		/// </summary>
		internal static string SourceParameterName()
		{
			// This is the parameter name reported when the video source URL is not set.
			return "Source";
		}

		#endregion

		#region USB capture messages

		/// <summary>
		/// These USB messages describe why a DirectShow camera stopped streaming.
		/// </summary>
		internal static string VideoCaptureDeviceStreamingErrorDeviceInUse { get { return "The camera is in use by another program."; } }

		internal static string VideoCaptureDeviceStreamingErrorDeviceUnpluggedOrInUse { get { return "The camera was unplugged or is in use by another program."; } }

		internal static string VideoCaptureDeviceStreamingErrorGeneric { get { return "The camera stopped streaming."; } }

		internal static string VideoCaptureDeviceStreamingErrorPossibleUsbPortProblem { get { return "The camera stopped streaming: the USB port may not give it enough bandwidth or power."; } }

		#endregion

		#region Requests

		/// <summary>
		/// Cookie name, path and value are sent together, with the value "live" stored under the
		/// name "viewer" on path "/".
		/// </summary>
		internal static string Cookie_Name { get { return "viewer"; } }

		internal static string Cookie_Path { get { return "/"; } }

		internal static string Cookie_PathValue { get { return "live"; } }

		/// <summary>
		/// JPEG snapshots and multipart MJPEG streams are both accepted, with anything else as a
		/// fallback.
		/// </summary>
		internal static string Header_Accept { get { return "image/jpeg, multipart/x-mixed-replace, */*"; } }

		internal static string Header_Charset { get { return "utf-8"; } }

		/// <summary>
		/// "identity" asks the camera not to compress the body, so frames arrive as raw bytes.
		/// </summary>
		internal static string Header_Encoding { get { return "identity"; } }

		internal static string Header_Language { get { return "en-US"; } }

		internal static string UserAgent { get { return "Cameras.FrameGrabber"; } }

		internal static string PackageIdHeader { get { return "X-Package"; } }

		/// <summary>
		/// The trailing dot matters: PackageId followed by PackageName reads
		/// "Cameras.FrameGrabber", the same as UserAgent.
		/// </summary>
		internal static string PackageId { get { return "Cameras."; } }

		internal static string PackageName { get { return "FrameGrabber"; } }

		/// <summary>
		/// These are literal placeholder tags, braces included, in the exact case shown.
		/// </summary>
		internal static string usernameStringTag { get { return "{USER}"; } }

		internal static string passwordStringTag { get { return "{PASSWORD}"; } }

		/// <summary>
		/// Name given to the buffered source's serving thread, so it can be identified in a
		/// debugger.
		/// </summary>
		internal static string BufferedVideoSource_ServeThreadName { get { return "BufferedVideoSource serve thread"; } }

		#endregion

		#region Vivotek 100 series answer keys

		internal static string SiteAddress { get { return "/"; } }

		/// <summary>
		/// Codec values that may follow a stream codec key in a camera's answer.
		/// </summary>
		internal static string Vivotek100Series_Jpeg { get { return "jpeg"; } }

		internal static string Vivotek100Series_Mjpeg { get { return "mjpeg"; } }

		internal static string Vivotek100Series_Mpeg4 { get { return "mpeg4"; } }

		/// <summary>
		/// Each key carries its trailing colon. Codec and snapshot keys go up to the 3rd stream,
		/// RTSP keys up to the 5th.
		/// </summary>
		internal static string Vivotek100Series_VideoInformation1stStream { get { return "stream1_codec:"; } }

		internal static string Vivotek100Series_VideoInformation2ndStream { get { return "stream2_codec:"; } }

		internal static string Vivotek100Series_VideoInformation3rdStream { get { return "stream3_codec:"; } }

		internal static string Vivotek100Series_VideoResolutionFormat1stSub { get { return "stream1_snapshot:"; } }

		internal static string Vivotek100Series_VideoResolutionFormat2ndSub { get { return "stream2_snapshot:"; } }

		internal static string Vivotek100Series_VideoResolutionFormat3rdSub { get { return "stream3_snapshot:"; } }

		internal static string Vivotek100Series_RtspFormat1stStream { get { return "stream1_rtsp:"; } }

		internal static string Vivotek100Series_RtspFormat2ndStream { get { return "stream2_rtsp:"; } }

		internal static string Vivotek100Series_RtspFormat3rdStream { get { return "stream3_rtsp:"; } }

		internal static string Vivotek100Series_RtspFormat4thStream { get { return "stream4_rtsp:"; } }

		internal static string Vivotek100Series_RtspFormat5thStream { get { return "stream5_rtsp:"; } }

		#endregion
	}
}
