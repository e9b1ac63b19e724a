using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Cameras.FrameGrabber.Tests
{
	/// <summary>
	/// An RTSP camera (model Generic/RtspCamera, H264 URL /live) found by RtspImageUrlTester and played
	/// by RtspVideoSource through the Grabber replacement, against stubs/rtsp-camera.py.
	/// </summary>
	public sealed class RtspTests : IClassFixture<RtspTests.Server>
	{
		private readonly Server server;

		public RtspTests(Server server)
		{
			this.server = server;
		}

		[Fact]
		public void FramesOfTheRtspStreamArrive()
		{
			var grab = Support.Grab(Factory.Instance.CreateFrameGrabber(server.Settings(Support.Password)), 3);
			Assert.Null(grab.Error);
			Assert.Equal(3, grab.Frames.Count);
			Assert.All(grab.Frames, frame => Assert.Equal(new System.Drawing.Size(320, 240), frame.Size));
			Assert.True(grab.Stopped);
		}

		[Fact]
		public void WrongPasswordIsAccessDenied()
		{
			var grab = Support.Grab(Factory.Instance.CreateFrameGrabber(server.Settings("wrong")), 1);
			Assert.Empty(grab.Frames);
			Assert.Equal(CaptureFailureReason.AccessDenied, grab.Error);
		}

		/// <summary>The RTSP stand-in camera (copied to the output folder) on a free port, with the test user.</summary>
		public sealed class Server : IDisposable
		{
			/// <summary>
			/// The class fixture makes one server, on one port, for every test of this class.
			/// </summary>
			private readonly int port = Support.FreePort();
			private readonly Process process;

			public Server()
			{
				string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rtsp-camera.py");
				// The script gets the port, user and password as arguments; standard output is
				// redirected so the ready line can be read.
				process = new Process { StartInfo = new ProcessStartInfo("/usr/bin/python3", $"\"{script}\" {port} {Support.User} {Support.Password}") { UseShellExecute = false, RedirectStandardOutput = true } };
				process.Start();
				// ReadLine runs in a task so the wait can time out; a null line means the process
				// closed its output.
				Task<string> ready = Task.Run(() => process.StandardOutput.ReadLine());
				if (!ready.Wait(10000) || ready.Result == null || !ready.Result.Contains("/live"))
				{
					// The process is killed here because a constructor that throws leaves no
					// fixture to dispose later.
					Dispose();
					throw new InvalidOperationException("The RTSP stand-in camera did not start.");
				}
			}

			/// <summary>Settings of Generic/RtspCamera on this server; nothing listens on the HTTP port, the RTSP path does not use it.</summary>
			internal Cameras.Settings.IPCameraCaptureSettings Settings(string password)
			{
				// The HTTP port is a free port with nothing listening; only RtspPort points at the
				// server.
				var settings = Support.Settings("Generic", "RtspCamera", Support.FreePort(), password);
				settings.RtspPort = port;
				return settings;
			}

			public void Dispose()
			{
				if (!process.HasExited)
				{
					process.Kill();
				}
				// This waits for the process to end whether it was killed or had already exited,
				// before its streams are released.
				process.WaitForExit();
				process.StandardOutput.Dispose();
				process.Dispose();
			}
		}
	}
}
