using System;
using Cameras.Settings.IPCameraModels;

namespace Cameras.Settings
{
	/// <summary>
	/// Creates the readers of the settings.
	/// </summary>
	internal sealed class SettingsFactory
	{
		/// <summary>
		/// The instance is lazy-initialized.
		/// </summary>
		private static readonly Lazy<SettingsFactory> SingletonFactory = new Lazy<SettingsFactory>(() => new SettingsFactory());

		/// <summary>
		/// Prevents a default instance of the <see cref="SettingsFactory"/> class from being created.
		/// </summary>
		private SettingsFactory()
		{
		}

		/// <summary>
		/// Gets the instance.
		/// </summary>
		public static SettingsFactory Instance
		{
			get
			{
				return SingletonFactory.Value;
			}
		}

		/// <summary>
		/// Creates a reader of the IP camera models in a camera model file.
		/// </summary>
		/// <param name="camerasFile">The camera model file: a full path, or a name in <paramref name="settingsFolder"/>.</param>
		/// <param name="settingsFolder">The folder holding the camera model file.</param>
		/// <returns>The reader.</returns>
		public ICameraModelReader CreateIPCameraModelReader(string camerasFile, string settingsFolder)
		{
			// Path.Combine keeps camerasFile as it is when it is a full path
			return new CameraModelReaderUsingXml(settingsFolder, camerasFile);
		}
	}
}
