/*
 * Tests the USB webcam path without a camera. SampleGrabberCallback is fed a hand-built bottom-up
 * BGR buffer and must raise a frame of the set size with its rows turned top-down. A stateful
 * grabber given a USB device moniker must end in GrabbingError and report a non-empty failure
 * description.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using Cameras.FrameGrabber.States;
using Cameras.Settings;
using FrameGrabbing;
using Xunit;

namespace Cameras.FrameGrabber.Tests
{
	public class UsbWebcamTests
	{
		[Fact]
		public void SampleGrabberCallbackTurnsAnRgb24BufferIntoAFrameOfTheSetSize()
		{
			// 4x2 pixels, bottom-up BGR as DirectShow gives them: the first row in memory is the bottom one.
			byte[] buffer = new byte[4 * 3 * 2];
			// Each pixel takes three bytes, B then G then R. Index i+2 makes the first memory row
			// (the bottom one) red, and 12+i makes the second row (the top one) blue.
			for (int i = 0; i < 12; i += 3)
			{
				buffer[i + 2] = 255;
				buffer[12 + i] = 255;
			}
			var callback = new SampleGrabberCallback();
			callback.SetPreferredFrameRateLevel(FrameRateLevel.Live);
			callback.SetFrameSize(new Size(4, 2));
			Bitmap frame = null;
			Color bottom = Color.Empty, top = Color.Empty;
			callback.AddFrameGrabbedHandler((sender, e) =>
			{
				frame = (Bitmap)e.Frame;
				bottom = frame.GetPixel(0, 1);
				top = frame.GetPixel(0, 0);
			});
			// Pinning keeps the address fixed while BufferCB reads it, and finally frees the
			// handle even if a call throws.
			GCHandle pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			try
			{
				for (int i = 0; i < 200 && frame == null; i++)
				{
					callback.BufferCB(i, pinned.AddrOfPinnedObject(), buffer.Length);
				}
			}
			finally
			{
				pinned.Free();
			}
			Assert.NotNull(frame);
			Assert.Equal(new Size(4, 2), frame.Size);
			Assert.Equal(Color.FromArgb(255, 0, 0), bottom);
			Assert.Equal(Color.FromArgb(0, 0, 255), top);
		}

		[Fact]
		public void UsbWebcamWithoutDirectShowEndsInGrabbingError()
		{
			var settings = new UsbCameraCaptureSettings { VideoDeviceMoniker = @"@device:pnp:\\?\usb#vid_046d&pid_0825#0#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global" };
			using (IStatefulFrameGrabber grabber = Factory.Instance.CreateStatefulFrameGrabber(settings))
			{
				var failed = new ManualResetEvent(false);
				FrameGrabbingErrorEventArgs error = null;
				grabber.FrameGrabbingError += (sender, e) =>
				{
					error = e;
					failed.Set();
				};
				grabber.StartCapture();
				Assert.True(failed.WaitOne(10000));
				Assert.False(string.IsNullOrEmpty(error.FailureDescription));
				Assert.Equal(FrameGrabberState.GrabbingError, grabber.State);
			}
		}
	}
}
