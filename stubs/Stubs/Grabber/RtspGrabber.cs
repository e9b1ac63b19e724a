// Stands in for RtspGrabber of the native RTSP grabber library (namespace Grabber), which cannot be had.
// This replacement really plays RTSP by handing on to ffmpeg (found on PATH): ffmpeg pulls the stream
// and writes it as JPEG images to its standard output, which is cut into frames here. It gives no audio.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;

namespace Grabber {
	/// <summary>
	/// Plays an RTSP stream and hands on its decoded video frames
	/// </summary>
	public class RtspGrabber : IDisposable {
		/// <summary>
		/// One run of ffmpeg, from <see cref="Start"/> to <see cref="Stop"/> or to its end
		/// </summary>
		private sealed class Run {
			public Process Process;
			public Thread Reader;
			public Thread ErrorReader;
			public volatile bool Stopped;
			public volatile string LastError;
		}

		private readonly object sync = new object();
		private Run current;

		/// <summary>
		/// Occurs for each decoded video frame (on a background thread)
		/// </summary>
		public event Action<Packet> VideoData;
#pragma warning disable 67
		/// <summary>
		/// Occurs for each block of decoded audio samples; never raised by this replacement
		/// </summary>
		public event Action<Packet> AudioData;
#pragma warning restore 67
		/// <summary>
		/// Occurs when the connection changes (on a background thread): object name "video" with
		/// a null description at the first frame; "RTSP" with ffmpeg's last error line when the
		/// stream ends or fails without <see cref="Stop"/> (it holds "401" when access is denied)
		/// </summary>
		public event Action<string, string> ConnectionState;
		/// <summary>
		/// Gets the number of audio channels (0: no audio)
		/// </summary>
		public int AudioChannels { get { return 0; } }
		/// <summary>
		/// Gets the audio sample rate in Hz (0: no audio)
		/// </summary>
		public int AudioSampleRate { get { return 0; } }

		/// <summary>
		/// Start playing a stream (stops the one playing, if any)
		/// </summary>
		/// <param name="options">The stream's URL, credentials and transport</param>
		public void Start(VideoSourceOptions options) {
			if(options==null) {
				throw new ArgumentNullException("options");
			}
			Stop();
			string url = AddCredentials(options.Url.Replace("\"", "%22"), options.Username, options.Password);
			// -probesize 32: first frame at once, not after seconds of probing; -fps_mode passthrough:
			// each frame once, as it comes (no frame rate is probed to fill with copies);
			// -timeout: socket I/O timeout in microseconds (ffmpeg 5 and later)
			string arguments = "-nostdin -hide_banner -nostats -loglevel error"
				+ (options.UseTcpStream ? " -rtsp_transport tcp" : "")
				+ " -probesize 32 -timeout 10000000 -i \"" + url + "\" -an -fps_mode passthrough -f image2pipe -c:v mjpeg -";
			Run run = new Run();
			run.Process = new Process();
			run.Process.StartInfo = new ProcessStartInfo("ffmpeg", arguments) {
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			run.Process.Start();
			// Both outputs are read on threads of their own and closed by them: no stream is left to a finalizer.
			run.ErrorReader = new Thread(() => {
				string line;
				while((line = run.Process.StandardError.ReadLine())!=null) {
					if(!string.IsNullOrWhiteSpace(line)) {
						run.LastError = line.Trim().Replace(url, options.Url);
					}
				}
				run.Process.StandardError.Dispose();
			}) { IsBackground = true, Name = "RtspGrabber errors" };
			run.ErrorReader.Start();
			run.Reader = new Thread(() => Read(run)) { IsBackground = true, Name = "RtspGrabber" };
			lock(sync) {
				current = run;
			}
			run.Reader.Start();
		}

		/// <summary>
		/// Stop playing: ends ffmpeg and waits for the reading thread; no event follows
		/// </summary>
		public void Stop() {
			Run run;
			lock(sync) {
				run = current;
				current = null;
			}
			if(run==null) {
				return;
			}
			run.Stopped = true;
			Kill(run);
			if(Thread.CurrentThread!=run.Reader) {
				run.Reader.Join();
			}
		}

		/// <summary>
		/// Stop playing and release resources
		/// </summary>
		public void Dispose() {
			Stop();
		}

		/// <summary>
		/// Put user name and password (escaped) into an URL: rtsp://user:password@host...
		/// </summary>
		private static string AddCredentials(string url, string userName, string password) {
			int start = url.IndexOf("://", StringComparison.Ordinal);
			if(string.IsNullOrEmpty(userName) || start<0) {
				return url;
			}
			string credentials = Uri.EscapeDataString(userName);
			if(!string.IsNullOrEmpty(password)) {
				credentials += ":" + Uri.EscapeDataString(password);
			}
			return url.Insert(start + 3, credentials + "@");
		}

		/// <summary>
		/// Reading thread: cut ffmpeg's output into JPEG images (FFD8 ... FFD9) and hand them on;
		/// report the end of ffmpeg unless stopped; then release the process
		/// </summary>
		private void Read(Run run) {
			try {
				Stream output = run.Process.StandardOutput.BaseStream;
				MemoryStream image = new MemoryStream();
				byte[] buffer = new byte[65536];
				bool inImage = false;
				bool connected = false;
				int previous = -1;
				int count;
				while(!run.Stopped && (count = ReadSome(output, buffer))>0) {
					for(int i = 0; i<count; i++) {
						int b = buffer[i];
						if(inImage) {
							image.WriteByte((byte)b);
							if(previous==0xFF && b==0xD9) {
								inImage = false;
								b = -1;
								Bitmap bitmap = Decode(image.ToArray());
								if(bitmap!=null && !connected && !run.Stopped) {
									connected = true;
									ConnectionState?.Invoke("video", null);
								}
								if(bitmap!=null && !run.Stopped) {
									VideoData?.Invoke(new Packet { bitmap = bitmap });
								}
							}
						} else if(previous==0xFF && b==0xD8) {
							inImage = true;
							image.SetLength(0);
							image.WriteByte(0xFF);
							image.WriteByte(0xD8);
						}
						previous = b;
					}
				}
				if(!run.Stopped) {
					run.ErrorReader.Join(); // the last error line
					if(!run.Stopped) {
						ConnectionState?.Invoke("RTSP", run.LastError);
					}
				}
			} finally {
				Kill(run);
				run.Process.StandardOutput.Dispose();
				run.ErrorReader.Join();
				lock(run) {
					run.Process.WaitForExit();
					run.Process.Dispose();
				}
			}
		}

		/// <summary>
		/// Read from ffmpeg's output; 0 at its end or when it was closed
		/// </summary>
		private static int ReadSome(Stream output, byte[] buffer) {
			try {
				return output.Read(buffer, 0, buffer.Length);
			} catch(IOException) {
				return 0;
			} catch(ObjectDisposedException) {
				return 0;
			}
		}

		/// <summary>
		/// Decode a JPEG image into a bitmap of its own; null when it cannot be decoded
		/// </summary>
		private static Bitmap Decode(byte[] jpeg) {
			try {
				using(MemoryStream stream = new MemoryStream(jpeg))
				using(Image image = Image.FromStream(stream)) {
					return new Bitmap(image);
				}
			} catch(ArgumentException) {
				return null;
			}
		}

		/// <summary>
		/// End ffmpeg if it still runs
		/// </summary>
		private static void Kill(Run run) {
			lock(run) {
				try {
					if(!run.Process.HasExited) {
						run.Process.Kill();
					}
				} catch(InvalidOperationException) {
					// already ended and released
				} catch(Win32Exception) {
					// ended meanwhile
				}
			}
		}
	}
}
