using System.Collections.Generic;

namespace Cameras.Settings.IPCameraModels
{
	/// <summary>
	/// A model of IP camera: the commands (URL paths starting with "/") it is driven with.
	/// </summary>
	public interface IIPCameraModel
	{
		/// <summary>
		/// Gets the brand of the model.
		/// </summary>
		string BrandName { get; }

		/// <summary>
		/// Gets the name of the model.
		/// </summary>
		string ModelName { get; }

		/// <summary>
		/// Gets a value indicating whether the model is a video server, serving several cameras.
		/// </summary>
		bool IsVideoServer { get; }

		/// <summary>
		/// Gets a value indicating whether the model has a command that selects the camera later frames show.
		/// </summary>
		bool HasChannelCmd { get; }

		/// <summary>
		/// Gets a value indicating whether the model has a command that sets the resolution of later frames.
		/// </summary>
		bool HasSetResolutionUrl { get; }

		/// <summary>
		/// Gets the formats of all the model's URLs, ORed.
		/// </summary>
		VideoFormats SupportedVideoFormats { get; }

		/// <summary>
		/// Gets the command that asks the camera for its streams; null when the model has none.
		/// </summary>
		string StreamInfoRetrievalCmd { get; }

		/// <summary>
		/// Gets a value indicating whether snapshot requests are made unique so that no cache answers them.
		/// </summary>
		bool PreventCaching { get; }

		/// <summary>
		/// Gets the command that selects a camera of a video server.
		/// </summary>
		/// <param name="cameraNumber">The camera number.</param>
		/// <returns>The command; null when the model has none.</returns>
		string GetChannelCmd(string cameraNumber);

		/// <summary>
		/// Gets the command that sets the resolution of later frames. It may hold the {USER} and {PASSWORD} tags.
		/// </summary>
		/// <param name="dimension">The resolution, as "WIDTHxHEIGHT".</param>
		/// <returns>The command; null when the model has none.</returns>
		string GetCustomDimensionCmd(string dimension);

		/// <summary>
		/// Tells whether the model has a camera-number, resolution or camera-number-and-resolution URL of a format.
		/// </summary>
		/// <param name="format">The video format.</param>
		/// <returns>true when it has one; otherwise, false.</returns>
		bool HasCustomCmd(VideoFormats format);

		/// <summary>
		/// Tells whether the model has a resolution URL of a format.
		/// </summary>
		/// <param name="format">The video format.</param>
		/// <returns>true when it has one; otherwise, false.</returns>
		bool HasCustomDimensionCmd(VideoFormats format);

		/// <summary>
		/// Gets the model's default URLs of a format.
		/// </summary>
		/// <param name="format">The video format.</param>
		/// <returns>The URLs; empty when the model has none of that format.</returns>
		IEnumerable<string> GetDefaultImageCommands(VideoFormats format);

		/// <summary>
		/// Gets the URL of a format that shows one camera of a video server.
		/// </summary>
		/// <param name="format">The video format.</param>
		/// <param name="cameraNumber">The camera number.</param>
		/// <returns>The URL; null when the model has none of that format.</returns>
		string GetCustomCameraNumberImageCommand(VideoFormats format, string cameraNumber);

		/// <summary>
		/// Gets the URL of a format that gives frames of a resolution.
		/// </summary>
		/// <param name="format">The video format.</param>
		/// <param name="resolution">The resolution, as "WIDTHxHEIGHT".</param>
		/// <returns>The URL; null when the model has none of that format.</returns>
		string GetCustomResolutionImageCommand(VideoFormats format, string resolution);

		/// <summary>
		/// Gets the URL of a format that shows one camera of a video server in a resolution.
		/// </summary>
		/// <param name="format">The video format.</param>
		/// <param name="cameraNumber">The camera number.</param>
		/// <param name="resolution">The resolution, as "WIDTHxHEIGHT".</param>
		/// <returns>The URL; null when the model has none of that format.</returns>
		string GetCustomCameraNumberAndResolutionImageUrl(VideoFormats format, string cameraNumber, string resolution);
	}
}
