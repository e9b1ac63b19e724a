/*
 * Maps an HRESULT raised while streaming into a FailureDetails that pairs a CaptureFailureReason
 * with a resource message, so a raw error code reaches callers as a known cause.
 */
using Cameras.FrameGrabber;
using Cameras.FrameGrabber.Properties;

namespace CaptureFailures
{
    internal static class FailureMapper
    {
        public static FailureDetails CreateForRuntimeError(int hr)
        {
            CaptureFailureReason reason;
            string message;

            switch (hr)
            {
                // These hex literals exceed int.MaxValue, so unchecked casts turn them into the
                // negative ints that failing HRESULTs carry.
                case unchecked ((int) 0x80004003):
                    reason = CaptureFailureReason.CameraUnplugged;
                    message = Resources.VideoCaptureDeviceStreamingErrorDeviceUnpluggedOrInUse;
                    break;
                case unchecked ((int) 0x800705AA):
                    reason = CaptureFailureReason.CameraInUse;
                    message = Resources.VideoCaptureDeviceStreamingErrorDeviceInUse;
                    break;
                // Both codes fall through to one shared reason and message.
                case unchecked ((int) 0x80040217):
                case unchecked ((int) 0x8007001F):
                    reason = CaptureFailureReason.UsbPortError;
                    message = Resources.VideoCaptureDeviceStreamingErrorPossibleUsbPortProblem;
                    break;
                // Any other code, zero included, gives CaptureFailureReason.None with the generic
                // message.
                default:
                    reason = CaptureFailureReason.None;
                    message = Resources.VideoCaptureDeviceStreamingErrorGeneric;
                    break;
            }

            return new FailureDetails(reason, message);
        }
    }
}
