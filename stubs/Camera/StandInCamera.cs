// Stand-in for a device: an IP camera answering over HTTP on 127.0.0.1 (MJPEG stream, JPEG snapshots,
// CGI commands, a Vivotek-style stream information answer and the ONVIF services in StandInCamera.Onvif.cs).
// It draws its own frames; it is not a driver of any real camera.
namespace StandInCamera
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Globalization;
	using System.IO;
	using System.Net;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;

	/// <summary>A stand-in IP camera served by an <see cref="HttpListener"/> on http://127.0.0.1:port/.</summary>
	public sealed partial class StandInCamera : IDisposable
	{
		private const string Boundary = "frameboundary";
		private const string VivotekAnswer = "stream1_codec:mjpeg=stream2_codec:mpeg4=stream3_codec:jpeg=stream1_rtsp:live=stream2_rtsp:live=stream3_snapshot:image.jpg=";

		private readonly int port;
		private readonly string userName;
		private readonly string password;
		private readonly HttpListener listener = new HttpListener();
		private readonly ManualResetEvent stopped = new ManualResetEvent(false);
		private readonly Stopwatch clock = Stopwatch.StartNew();
		private readonly object sync = new object();
		private readonly List<Thread> threads = new List<Thread>();
		private readonly List<HttpListenerResponse> openResponses = new List<HttpListenerResponse>();
		private Thread acceptThread;
		private int cameraNumber = 1;
		private Size resolution = new Size(320, 240);

		/// <summary>Raised for each request answered, with the line printed for it: method, path and query, status.</summary>
		public event Action<string> Served;

		/// <summary>Creates the camera; <see cref="Start"/> opens it.</summary>
		/// <param name="port">The HTTP port on 127.0.0.1.</param>
		/// <param name="userName">The user; null or empty for a camera without authentication.</param>
		/// <param name="password">The user's password.</param>
		public StandInCamera(int port, string userName, string password)
		{
			this.port = port;
			this.userName = userName ?? "";
			this.password = password ?? "";
			listener.Prefixes.Add(string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", port));
		}

		/// <summary>Gets the colour the frames of a camera number are filled with: 1 red, 2 green, 3 blue, 4 yellow, 5 magenta, 6 cyan, any other grey.</summary>
		/// <param name="cameraNumber">The camera number.</param>
		/// <returns>The fill colour.</returns>
		public static Color ColourOf(int cameraNumber)
		{
			switch (cameraNumber)
			{
				case 1: return Color.FromArgb(255, 0, 0);
				case 2: return Color.FromArgb(0, 255, 0);
				case 3: return Color.FromArgb(0, 0, 255);
				case 4: return Color.FromArgb(255, 255, 0);
				case 5: return Color.FromArgb(255, 0, 255);
				case 6: return Color.FromArgb(0, 255, 255);
				default: return Color.FromArgb(128, 128, 128);
			}
		}

		/// <summary>Starts listening and serving requests.</summary>
		public void Start()
		{
			listener.Start();
			acceptThread = new Thread(AcceptRequests) { IsBackground = true, Name = "StandInCamera " + port };
			acceptThread.Start();
		}

		/// <summary>Stops the listener and ends every thread of the camera, open MJPEG streams included.</summary>
		public void Dispose()
		{
			if (stopped.WaitOne(0))
			{
				return;
			}

			stopped.Set();
			Thread[] running;
			lock (sync)
			{
				running = threads.ToArray();
				foreach (var response in openResponses)
				{
					try { response.Abort(); } catch (Exception) { }
				}
			}

			try { listener.Close(); } catch (Exception) { }
			acceptThread?.Join(2000);
			foreach (var thread in running)
			{
				thread.Join(2000);
			}
		}

		private Size Resolution
		{
			get { lock (sync) { return resolution; } }
			set { lock (sync) { resolution = value; } }
		}

		private void AcceptRequests()
		{
			while (!stopped.WaitOne(0))
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return; // stopped
				}

				var thread = new Thread(() => Serve(context)) { IsBackground = true };
				lock (sync)
				{
					threads.Add(thread);
				}

				thread.Start();
			}
		}

		private void Serve(HttpListenerContext context)
		{
			lock (sync)
			{
				openResponses.Add(context.Response);
			}

			try
			{
				Handle(context.Request, context.Response);
				context.Response.Close();
			}
			catch (Exception)
			{
				// The client went away or the camera stopped.
				try { context.Response.Abort(); } catch (Exception) { }
			}
			finally
			{
				lock (sync)
				{
					openResponses.Remove(context.Response);
					threads.Remove(Thread.CurrentThread);
				}
			}
		}

		private void Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			// Repeated slashes count as one, as on common web servers ("//video.mjpg" is "/video.mjpg").
			string path = Regex.Replace(request.Url.AbsolutePath, "/{2,}", "/");
			if (path == "/onvif/device_service" || path == "/onvif/media_service")
			{
				ServeOnvif(request, response, path == "/onvif/media_service");
				return;
			}

			if (userName.Length > 0 && !HasBasicCredentials(request))
			{
				response.AddHeader("WWW-Authenticate", "Basic realm=\"camera\"");
				Reply(request, response, 401, "text/plain", "Unauthorized");
				return;
			}

			var query = request.QueryString;
			int camera;
			Size size;
			switch (path)
			{
				case "/video.mjpg":
				case "/image.jpg":
					if (!TryCamera(query["camera"], out camera) || !TrySize(query["resolution"], out size))
					{
						Reply(request, response, 400, "text/plain", "Bad camera or resolution");
					}
					else if (path == "/image.jpg")
					{
						Reply(request, response, 200, "image/jpeg", DrawFrame(camera, size));
					}
					else
					{
						Stream(request, response, camera, size);
					}

					break;
				case "/channel.cgi":
					if (!TryCamera(query["camera"], out camera) || camera == 0)
					{
						Reply(request, response, 400, "text/plain", "Bad camera");
						break;
					}

					lock (sync)
					{
						cameraNumber = camera;
					}

					Reply(request, response, 200, "text/plain", "OK");
					break;
				case "/setres.cgi":
					if (userName.Length > 0 && (query["user"] != userName || query["password"] != password))
					{
						Reply(request, response, 401, "text/plain", "Unauthorized");
					}
					else if (!TrySize(query["size"], out size) || size.IsEmpty)
					{
						Reply(request, response, 400, "text/plain", "Bad size");
					}
					else
					{
						Resolution = size;
						Reply(request, response, 200, "text/plain", "OK");
					}

					break;
				case "/cgi-bin/params":
					Reply(request, response, 200, "text/plain", string.Format(
						CultureInfo.InvariantCulture,
						"MjpegUrl=127.0.0.1:{0}/video.mjpg\nSnapshotUrl=127.0.0.1:{0}/image.jpg?camera=1\nRtspUri=127.0.0.1:554/live\n",
						port));
					break;
				case "/cgi-bin/viewer/getparam.cgi":
					Reply(request, response, 200, "text/plain", VivotekAnswer);
					break;
				case "/index.html":
					Reply(request, response, 200, "text/html", "<html><head><title>Camera</title></head><body><p>Stand-in camera. Video: <a href=\"/video.mjpg\">/video.mjpg</a></p></body></html>");
					break;
				default:
					Reply(request, response, 404, "text/plain", "Not found");
					break;
			}
		}

		/// <summary>Sends an MJPEG stream until the client goes away or the camera stops.</summary>
		private void Stream(HttpListenerRequest request, HttpListenerResponse response, int camera, Size size)
		{
			Begin(request, response, 200, "multipart/x-mixed-replace; boundary=" + Boundary);
			var output = response.OutputStream;
			do
			{
				byte[] jpeg = DrawFrame(camera, size);
				byte[] head = Encoding.ASCII.GetBytes(string.Format(
					CultureInfo.InvariantCulture, "--{0}\r\nContent-Type: image/jpeg\r\nContent-Length: {1}\r\n\r\n", Boundary, jpeg.Length));
				output.Write(head, 0, head.Length);
				output.Write(jpeg, 0, jpeg.Length);
				output.Write(new byte[] { 13, 10 }, 0, 2);
				output.Flush();
			}
			while (!stopped.WaitOne(100));
		}

		/// <summary>Draws the current frame as a JPEG: the camera's colour and a mark that moves along the top edge each frame (the centre keeps the fill colour).</summary>
		/// <param name="camera">The camera number, 0 for the selected one.</param>
		/// <param name="size">The size, empty for the current resolution.</param>
		private byte[] DrawFrame(int camera, Size size)
		{
			if (camera == 0)
			{
				lock (sync)
				{
					camera = cameraNumber;
				}
			}

			size = size.IsEmpty ? Resolution : size;
			long frame = clock.ElapsedMilliseconds / 100;
			using (var bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb))
			{
				using (var graphics = Graphics.FromImage(bitmap))
				{
					graphics.Clear(ColourOf(camera));
					int mark = Math.Max(4, size.Height / 16);
					graphics.FillRectangle(Brushes.Black, (int)(frame * mark % Math.Max(1, size.Width - mark)), 0, mark, mark);
				}

				using (var jpeg = new MemoryStream())
				{
					bitmap.Save(jpeg, ImageFormat.Jpeg);
					return jpeg.ToArray();
				}
			}
		}

		private bool HasBasicCredentials(HttpListenerRequest request)
		{
			string header = request.Headers["Authorization"];
			if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			try
			{
				return Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())) == userName + ":" + password;
			}
			catch (FormatException)
			{
				return false;
			}
		}

		/// <summary>Reads an optional camera number (0 when absent).</summary>
		private static bool TryCamera(string text, out int camera)
		{
			camera = 0;
			return text == null || (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out camera) && camera > 0);
		}

		/// <summary>Reads an optional WxH size (empty when absent), each side 16 to 4096.</summary>
		private static bool TrySize(string text, out Size size)
		{
			size = Size.Empty;
			if (text == null)
			{
				return true;
			}

			string[] parts = text.ToLowerInvariant().Split('x');
			int width, height;
			if (parts.Length != 2
				|| !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out width)
				|| !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out height)
				|| width < 16 || height < 16 || width > 4096 || height > 4096)
			{
				return false;
			}

			size = new Size(width, height);
			return true;
		}

		private void Begin(HttpListenerRequest request, HttpListenerResponse response, int status, string contentType)
		{
			response.StatusCode = status;
			response.ContentType = contentType;
			string line = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", request.HttpMethod, request.Url.PathAndQuery, status);
			Console.WriteLine(line);
			Served?.Invoke(line);
		}

		private void Reply(HttpListenerRequest request, HttpListenerResponse response, int status, string contentType, string text)
		{
			Reply(request, response, status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
		}

		private void Reply(HttpListenerRequest request, HttpListenerResponse response, int status, string contentType, byte[] body)
		{
			Begin(request, response, status, contentType);
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
		}
	}
}
