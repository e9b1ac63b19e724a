using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Cameras.Settings;
using Cam = StandInCamera.StandInCamera;

namespace Cameras.FrameGrabber.Tests
{
	/// <summary>
	/// What the tests share: free ports, the stand-in camera, settings and a bounded grab.
	/// </summary>
	internal static class Support
	{
		internal const string User = "admin";
		internal const string Password = "secret";

		/// <summary>
		/// Mono closes its netlink socket when the last NetworkAvailabilityChanged handler goes (RtspVideoSource removes its own),
		/// racing its pending receive into a NullReferenceException that ends the process; one handler kept for the run avoids that.
		/// </summary>
		static Support()
		{
			NetworkChange.NetworkAvailabilityChanged += (sender, e) => { };
		}

		/// <summary>A TCP port of 127.0.0.1 that nothing listens on.</summary>
		internal static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// Port 0 lets the system pick a free port. The listener is stopped so the camera can
			// bind that port.
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>Starts the stand-in camera with <see cref="User"/> and <see cref="Password"/> on a free port.</summary>
		internal static Cam StartCamera(out int port)
		{
			port = FreePort();
			var camera = new Cam(port, User, Password);
			// The port is free only until here, so the camera is started before the port is
			// returned.
			camera.Start();
			return camera;
		}

		/// <summary>Settings of a camera model of the shipped model file on 127.0.0.1.</summary>
		internal static IPCameraCaptureSettings Settings(string brand, string model, int httpPort, string password = Password)
		{
			return new IPCameraCaptureSettings
			{
				BrandName = brand,
				ModelName = model,
				IPAddress = "127.0.0.1",
				HttpPort = httpPort,
				UserName = User,
				Password = password,
			};
		}

		/// <summary>Starts the grabber at the Live level and runs a <see cref="Tests.Grab"/> on it; then disposes it.</summary>
		internal static Grab Grab(IFrameGrabber grabber, int frames, int timeoutMilliseconds = 30000)
		{
			var grab = new Grab(frames);
			// The rate level and all handlers are set before StartCapture, so an early frame or
			// error is not missed.
			grabber.PreferredFrameRateLevel = FrameRateLevel.Live;
			grabber.NewFrameGrabbed += grab.OnFrame;
			grabber.FrameGrabbingError += grab.OnError;
			grabber.GrabbingStopped += grab.OnStopped;
			grab.Run(grabber.StartCapture, grabber.StopCapture, timeoutMilliseconds);
			// Disposed whether or not the grab succeeded. Callers inspect the returned Grab
			// afterwards.
			grabber.Dispose();
			return grab;
		}

		/// <summary>The colour at the centre of a frame.</summary>
		internal static Color Centre(Bitmap frame)
		{
			// Integer division, so a 320x240 frame is sampled at (160, 120).
			return frame.GetPixel(frame.Width / 2, frame.Height / 2);
		}

		/// <summary>Whether two colours differ by at most 40 in each channel (JPEG changes them a little).</summary>
		internal static bool Near(Color expected, Color actual)
		{
			// Example: (255, 0, 0) and (220, 30, 10) are near, but (255, 0, 0) and (200, 0, 0) are
			// not.
			return Math.Abs(expected.R - actual.R) <= 40 && Math.Abs(expected.G - actual.G) <= 40 && Math.Abs(expected.B - actual.B) <= 40;
		}
	}

	/// <summary>
	/// A bounded grab: started, it waits within the timeout for the wanted number of frames or an error
	/// (what comes before that), then stops and waits for GrabbingStopped.
	/// </summary>
	internal sealed class Grab
	{
		internal readonly List<Bitmap> Frames = new List<Bitmap>();
		internal CaptureFailureReason? Error;
		internal bool Stopped;
		private readonly int wanted;
		private readonly ManualResetEvent done = new ManualResetEvent(false);
		private readonly ManualResetEvent stopped = new ManualResetEvent(false);

		internal Grab(int wanted)
		{
			this.wanted = wanted;
		}

		internal void OnFrame(object sender, NewFrameGrabbedEventArgs e)
		{
			lock (Frames)
			{
				// Frames beyond the wanted count are not copied, so Frames.Count never exceeds
				// wanted.
				if (Frames.Count < wanted)
				{
					// A copy, so the kept frame does not depend on e.Frame after the handler
					// returns.
					Frames.Add(new Bitmap(e.Frame));
				}
				// A separate check, so done is also set once the count has been reached.
				if (Frames.Count >= wanted)
				{
					done.Set();
				}
			}
		}

		internal void OnError(object sender, FrameGrabbingErrorEventArgs e)
		{
			// An error after done is ignored. Error keeps the first error and stays null once
			// enough frames came.
			if (!done.WaitOne(0))
			{
				Error = e.FailureReason;
				done.Set();
			}
		}

		internal void OnStopped(object sender, EventArgs e)
		{
			stopped.Set();
		}

		internal void Run(Action start, Action stop, int timeoutMilliseconds)
		{
			start();
			// The wait's result is not checked here; callers judge by Frames and Error. Stop runs
			// either way.
			done.WaitOne(timeoutMilliseconds);
			stop();
			// The same timeout applies again, so Run can take up to twice timeoutMilliseconds.
			Stopped = stopped.WaitOne(timeoutMilliseconds);
		}
	}
}
