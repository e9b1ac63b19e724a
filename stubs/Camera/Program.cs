// Stand-in for a device: the console host of the stand-in IP camera (StandInCamera.cs).
// Usage: Camera.exe <httpPort> [<user> <password>]; serves on http://127.0.0.1:<httpPort>/ until Enter or killed.
namespace StandInCamera
{
	using System;
	using System.Globalization;
	using System.Threading;

	/// <summary>Runs a <see cref="StandInCamera"/> from the command line.</summary>
	public static class Program
	{
		/// <summary>Starts the camera on the given port, with the given user and password, and serves until Enter or killed.</summary>
		/// <param name="args">The HTTP port, then optionally the user name and the password.</param>
		/// <returns>0 when stopped, 1 on bad arguments.</returns>
		public static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port) || port < 1 || port > 65535)
			{
				Console.Error.WriteLine("usage: Camera.exe <httpPort> [<user> <password>]");
				return 1;
			}

			using (var camera = new StandInCamera(port, args.Length > 1 ? args[1] : "", args.Length > 2 ? args[2] : ""))
			{
				camera.Start();
				Console.WriteLine("camera on http://127.0.0.1:{0}/ (Enter stops it)", port);
				if (Console.ReadLine() == null)
				{
					// No console input (started in the background): serve until killed.
					Thread.Sleep(Timeout.Infinite);
				}
			}

			return 0;
		}
	}
}
