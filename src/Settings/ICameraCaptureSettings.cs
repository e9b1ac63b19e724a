using System;
using System.Drawing;

namespace Cameras.Settings
{
	/// <summary>
	/// The settings every camera is captured with.
	/// </summary>
	public interface ICameraCaptureSettings : ICloneable
	{
		/// <summary>
		/// Gets or sets the resolution the video is wanted in; null for the camera's own resolution.
		/// </summary>
		Size? VideoResolution { get; set; }
	}
}
