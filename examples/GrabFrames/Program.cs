// The library's example: grabs a number of frames from an IP camera and saves them as JPEG files.
// Usage: GrabFrames.exe <brand> <model> <ip> <httpPort> <rtspPort> <user> <password> <frames> <outputFolder> [cameraNumber] [WxH] [onvif]
namespace GrabFrames
{
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Globalization;
	using System.IO;
	using System.Threading;
	using Cameras.FrameGrabber;
	using Cameras.FrameGrabber.States;
	using Cameras.Settings;

	/// <summary>Runs the example from the command line.</summary>
	public static class Program
	{
		/// <summary>Grabs the frames; returns 0 when it got frames, 1 when it got none, 2 on bad arguments.</summary>
		/// <param name="args">See the usage above; the optional arguments may come in any order.</param>
		public static int Main(string[] args)
		{
			int frames, httpPort, rtspPort;
			// Frames must parse and be at least 1. The ports use NumberStyles.None, so a sign,
			// spaces or separators fail, e.g. "-80" or " 80" prints the usage and exits with 2.
			if (args.Length < 9 || !int.TryParse(args[7], out frames) || frames < 1
				|| !int.TryParse(args[3], NumberStyles.None, CultureInfo.InvariantCulture, out httpPort)
				|| !int.TryParse(args[4], NumberStyles.None, CultureInfo.InvariantCulture, out rtspPort))
			{
				Console.Error.WriteLine("usage: GrabFrames.exe <brand> <model> <ip> <httpPort> <rtspPort> <user> <password> <frames> <outputFolder> [cameraNumber] [WxH] [onvif]");
				return 2;
			}

			var settings = new IPCameraCaptureSettings
			{
				BrandName = args[0],
				ModelName = args[1],
				IPAddress = args[2],
				HttpPort = httpPort,
				RtspPort = rtspPort,
				UserName = args[5],
				Password = args[6],
			};
			// Optional arguments are told apart by content: "onvif" in any case, text with exactly
			// one 'x' as WxH, anything else as the camera number. A later one of a kind overwrites
			// an earlier one.
			for (int i = 9; i < args.Length; i++)
			{
				string[] size = args[i].ToLowerInvariant().Split('x');
				if (args[i].Equals("onvif", StringComparison.OrdinalIgnoreCase))
				{
					settings.IsOnvifCamera = true;
				}
				else if (size.Length == 2)
				{
					// Both sides must be integers, as in "640x480"; int.Parse throws otherwise.
					settings.VideoResolution = new Size(int.Parse(size[0], CultureInfo.InvariantCulture), int.Parse(size[1], CultureInfo.InvariantCulture));
				}
				else
				{
					settings.CameraNumber = args[i];
				}
			}

			if (settings.Model == null)
			{
				Console.Error.WriteLine("{0} {1} is not in IPCameraModels/CameraModels.xml", settings.BrandName, settings.ModelName);
				return 2;
			}

			string folder = args[8];
			Directory.CreateDirectory(folder);
			int saved = 0;
			var done = new ManualResetEvent(false);
			var stopped = new ManualResetEvent(false);
			using (IStatefulFrameGrabber grabber = Factory.Instance.CreateStatefulFrameGrabber(settings))
			{
				grabber.PreferredFrameRateLevel = FrameRateLevel.Live;
				grabber.StateChanged += (sender, e) =>
				{
					Console.WriteLine("state: {0}", e.NewState);
					if (e.NewState == FrameGrabberState.Stopped)
					{
						stopped.Set();
					}
				};
				grabber.NewFrameGrabbed += (sender, e) =>
				{
					// Frames that arrive after the count is reached are not saved, so the files
					// run from frame-1.jpg to frame-N.jpg.
					if (saved < frames)
					{
						saved++;
						string file = Path.Combine(folder, "frame-" + saved + ".jpg");
						e.Frame.Save(file, ImageFormat.Jpeg);
						Console.WriteLine("frame {0}: {1}x{2} saved as {3}", saved, e.Frame.Width, e.Frame.Height, file);
					}

					if (saved >= frames)
					{
						done.Set();
					}
				};
				grabber.FrameGrabbingError += (sender, e) =>
				{
					Console.WriteLine("error: {0}: {1}", e.FailureReason, e.FailureDescription);
					// An error releases the wait at once instead of after the full 60 s.
					done.Set();
				};

				grabber.StartCapture();
				if (!done.WaitOne(TimeSpan.FromSeconds(60)))
				{
					Console.WriteLine("no more frames after 60 s");
				}

				// A grabber in the GrabbingError state has already stopped and cannot be stopped again.
				if (grabber.State != FrameGrabberState.GrabbingError)
				{
					grabber.StopCapture();
					if (!stopped.WaitOne(TimeSpan.FromSeconds(10)))
					{
						Console.WriteLine("the grabber did not stop within 10 s");
					}
				}
			}

			Console.WriteLine("{0} frame(s) saved in {1}", saved, folder);
			return saved > 0 ? 0 : 1;
		}
	}
}
