/*
 * Lists the reasons a capture attempt can fail; None comes first, so it is zero and the enum's
 * default value.
 */
namespace Cameras.FrameGrabber
{
	public enum CaptureFailureReason
	{
		None,
		ConnectionFailed,
		NetworkFailed,
		PreviewNotAvailable,
		CameraNotFound,
		AccessDenied,
		ProxyAuthenticationNeeded,
		RequestAbortedByUser,
		ContentTypeError,
		CameraUnplugged,
		UsbPortError,
		CameraInUse
	}
}
