/*
 * Describes one image URL command tied to supporting models and a video format, which can report
 * whether it is RTSP or HTTP based, pick a port, fill in credential tags and build a full URL
 * string.
 */
using System.Collections.Generic;
using Cameras.Settings;

namespace Cameras.FrameGrabber
{
	public interface IImageCommand
	{
		string Command { get; }

		ICollection<string> SupportingModels { get; }

		VideoFormats VideoFormat { get; }

		bool IsRtspBasedImageUrl();

		bool IsHttpBasedImageUrl();

		int DeterminePortToUse(int httpPort, int rtspPort);

		void Dispose();

		string GetImageUrlString(string ipAddress, int httpPort, int rtspPort);

		void ReplaceUserNameTag(string userName);

		void ReplacePasswordTag(string password);
	}
}
