// Stands in for the Packet class of the native RTSP grabber library (namespace Grabber):
// one decoded piece of a stream, handed on by RtspGrabber's VideoData and AudioData events.
using System.Drawing;

namespace Grabber {
	/// <summary>
	/// One decoded piece of an RTSP stream: a video frame or a block of audio samples
	/// </summary>
	public class Packet {
		/// <summary>
		/// Decoded video frame (null in an audio packet)
		/// </summary>
		public Bitmap bitmap;
		/// <summary>
		/// Decoded audio samples, 16-bit PCM (null in a video packet)
		/// </summary>
		public byte[] audioSamples;
	}
}
