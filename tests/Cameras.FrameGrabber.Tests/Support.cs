using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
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

		/// <summary>A TCP port of 127.0.0.1 that nothing listens on.</summary>
		internal static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>Starts the stand-in camera with <see cref="User"/> and <see cref="Password"/> on a free port.</summary>
		internal static Cam StartCamera(out int port)
		{
			port = FreePort();
			var camera = new Cam(port, User, Password);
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

		/// <summary>
		/// Starts the grabber at the Live level and waits, within the timeout, for the given number of frames
		/// or an error; then stops it and waits for GrabbingStopped.
		/// </summary>
		internal static Grab Grab(IFrameGrabber grabber, int frames, int timeoutMilliseconds = 30000)
		{
			var result = new Grab();
			var done = new ManualResetEvent(false);
			var stopped = new ManualResetEvent(false);
			grabber.PreferredFrameRateLevel = FrameRateLevel.Live;
			grabber.NewFrameGrabbed += (sender, e) =>
			{
				lock (result)
				{
					if (result.Frames.Count < frames)
					{
						result.Frames.Add(new Bitmap(e.Frame));
					}
					if (result.Frames.Count >= frames)
					{
						done.Set();
					}
				}
			};
			grabber.FrameGrabbingError += (sender, e) =>
			{
				result.Error = e.FailureReason;
				done.Set();
			};
			grabber.GrabbingStopped += (sender, e) => stopped.Set();
			grabber.StartCapture();
			done.WaitOne(timeoutMilliseconds);
			grabber.StopCapture();
			result.Stopped = stopped.WaitOne(timeoutMilliseconds);
			grabber.Dispose();
			return result;
		}

		/// <summary>The colour at the centre of a frame.</summary>
		internal static Color Centre(Bitmap frame)
		{
			return frame.GetPixel(frame.Width / 2, frame.Height / 2);
		}

		/// <summary>Whether two colours differ by at most 40 in each channel (JPEG changes them a little).</summary>
		internal static bool Near(Color expected, Color actual)
		{
			return Math.Abs(expected.R - actual.R) <= 40 && Math.Abs(expected.G - actual.G) <= 40 && Math.Abs(expected.B - actual.B) <= 40;
		}
	}

	/// <summary>What a bounded grab saw.</summary>
	internal sealed class Grab
	{
		internal readonly List<Bitmap> Frames = new List<Bitmap>();
		internal CaptureFailureReason? Error;
		internal bool Stopped;
	}
}
