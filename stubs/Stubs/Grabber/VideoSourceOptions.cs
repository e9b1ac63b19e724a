// Stands in for the VideoSourceOptions class of the native RTSP grabber library (namespace Grabber):
// what RtspGrabber.Start plays and how.
namespace Grabber {
	/// <summary>
	/// Options of an RTSP stream to play with <see cref="RtspGrabber"/>
	/// </summary>
	public class VideoSourceOptions {
		/// <summary>
		/// RTSP URL of the stream, without user name and password
		/// </summary>
		public string Url { get; set; }
		/// <summary>
		/// User name to access the stream (null or empty: none)
		/// </summary>
		public string Username { get; set; }
		/// <summary>
		/// Password of <see cref="Username"/>
		/// </summary>
		public string Password { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether the stream is carried over TCP
		/// (RTSP interleaved) instead of UDP
		/// </summary>
		public bool UseTcpStream { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether audio is left out
		/// (this replacement never delivers audio)
		/// </summary>
		public bool DisableAudio { get; set; }
	}
}
