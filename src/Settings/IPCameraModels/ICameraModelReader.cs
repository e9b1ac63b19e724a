using System.Collections.Generic;

namespace Cameras.Settings.IPCameraModels
{
	/// <summary>
	/// Reads IP camera models.
	/// </summary>
	public interface ICameraModelReader
	{
		/// <summary>
		/// Gets the names of all the models of a brand.
		/// </summary>
		/// <param name="brandName">The brand.</param>
		/// <returns>The model names, in the order they are read; empty for an unknown or null brand.</returns>
		IEnumerable<string> GetAllModelNames(string brandName);

		/// <summary>
		/// Gets a model of a brand.
		/// </summary>
		/// <param name="brandName">The brand.</param>
		/// <param name="modelName">The model.</param>
		/// <returns>The model; null when there is no such model.</returns>
		IIPCameraModel GetModel(string brandName, string modelName);
	}
}
