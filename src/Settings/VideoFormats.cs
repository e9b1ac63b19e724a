using System;

namespace Cameras.Settings
{
	/// <summary>
	/// The video formats a camera URL delivers. A camera model ORs the formats of its URLs.
	/// Several names stand for the same value: the library's parts name the formats in different ways.
	/// </summary>
	[Flags]
	public enum VideoFormats
	{
		/// <summary>
		/// No format.
		/// </summary>
		None = 0,

		/// <summary>
		/// A JPEG snapshot over HTTP, played by IpCameraFrameGrabber.
		/// </summary>
		Jpeg = 1,

		/// <summary>
		/// Same as <see cref="Jpeg"/>.
		/// </summary>
		FixedImage = Jpeg,

		/// <summary>
		/// Same as <see cref="Jpeg"/>.
		/// </summary>
		Bmp = Jpeg,

		/// <summary>
		/// Same as <see cref="Jpeg"/>.
		/// </summary>
		JpegSimple = Jpeg,

		/// <summary>
		/// Same as <see cref="Jpeg"/>.
		/// </summary>
		JPEGoverTCP = Jpeg,

		/// <summary>
		/// An MJPEG stream over HTTP, played by MjpegStreamSource.
		/// </summary>
		Mjpeg = 2,

		/// <summary>
		/// Same as <see cref="Mjpeg"/>.
		/// </summary>
		MJpeg = Mjpeg,

		/// <summary>
		/// Same as <see cref="Mjpeg"/>.
		/// </summary>
		MjpegSimple = Mjpeg,

		/// <summary>
		/// MPEG-4 over RTSP, played by RtspVideoSource.
		/// </summary>
		Mpeg4 = 4,

		/// <summary>
		/// Same as <see cref="Mpeg4"/>.
		/// </summary>
		Wmv3 = Mpeg4,

		/// <summary>
		/// Same as <see cref="Mpeg4"/>.
		/// </summary>
		JpegAdvanced = Mpeg4,

		/// <summary>
		/// H.264 over RTSP, played by RtspVideoSource.
		/// </summary>
		H264 = 8,

		/// <summary>
		/// Same as <see cref="H264"/>.
		/// </summary>
		Mjpg = H264,

		/// <summary>
		/// Same as <see cref="H264"/>.
		/// </summary>
		MjpegAdvanced = H264,

		/// <summary>
		/// Same as <see cref="H264"/>.
		/// </summary>
		JPEGoverRTSP = H264,

		/// <summary>
		/// H.265.
		/// </summary>
		H265 = 16,

		/// <summary>
		/// A stream that is not transcoded.
		/// </summary>
		NonTranscoded = 32,

		/// <summary>
		/// The URI an ONVIF camera reports (an MJPEG stream).
		/// </summary>
		Onvif = 64
	}
}
