using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Cameras.Settings.IPCameraModels
{
	/// <summary>
	/// Reads IP camera models from the camera model file: <c>&lt;CameraModels&gt;&lt;Brand Name=".."&gt;&lt;Model Name=".." VideoServer="false" PreventCaching="false"&gt;</c>
	/// holding <c>Url</c>, <c>CameraNumberUrl</c>, <c>ResolutionUrl</c> and <c>CameraNumberAndResolutionUrl</c> elements (each with a Format naming a
	/// <see cref="VideoFormats"/> member), and at most one <c>ChannelUrl</c>, <c>SetResolutionUrl</c> and <c>StreamInfoUrl</c>.
	/// </summary>
	public class CameraModelReaderUsingXml : ICameraModelReader
	{
		/// <summary>
		/// The full path of the camera model file.
		/// </summary>
		private readonly string filePath;

		/// <summary>
		/// The models of the file, read at the first look-up.
		/// </summary>
		private readonly Lazy<List<IPCameraModel>> models;

		/// <summary>
		/// Initializes a new instance of the <see cref="CameraModelReaderUsingXml"/> class.
		/// </summary>
		/// <param name="directory">The folder holding the camera model file.</param>
		/// <param name="fileName">The name of the camera model file.</param>
		public CameraModelReaderUsingXml(string directory, string fileName)
		{
			this.filePath = Path.Combine(directory, fileName);
			this.models = new Lazy<List<IPCameraModel>>(this.ReadFile);
		}

		/// <summary>
		/// Gets the names of all the models of a brand.
		/// </summary>
		/// <param name="brandName">The brand.</param>
		/// <returns>The model names, in file order; empty for an unknown brand.</returns>
		public IEnumerable<string> GetAllModelNames(string brandName)
		{
			return this.models.Value.Where(model => model.BrandName == brandName).Select(model => model.ModelName).ToList();
		}

		/// <summary>
		/// Gets a model of a brand.
		/// </summary>
		/// <param name="brandName">The brand.</param>
		/// <param name="modelName">The model.</param>
		/// <returns>The model; null when there is no such model.</returns>
		public IIPCameraModel GetModel(string brandName, string modelName)
		{
			return this.models.Value.FirstOrDefault(model => model.BrandName == brandName && model.ModelName == modelName);
		}

		/// <summary>
		/// Reads the camera model file.
		/// </summary>
		/// <returns>The models, in file order.</returns>
		private List<IPCameraModel> ReadFile()
		{
			var result = new List<IPCameraModel>();
			foreach (var brand in XDocument.Load(this.filePath).Root.Elements("Brand"))
			{
				foreach (var element in brand.Elements("Model"))
				{
					var model = new IPCameraModel((string)brand.Attribute("Name"), (string)element.Attribute("Name"),
						(bool?)element.Attribute("VideoServer") ?? false, (bool?)element.Attribute("PreventCaching") ?? false)
					{
						ChannelCommand = (string)element.Element("ChannelUrl"),
						SetResolutionCommand = (string)element.Element("SetResolutionUrl"),
						StreamInfoRetrievalCmd = (string)element.Element("StreamInfoUrl"),
					};
					foreach (var url in element.Elements().Where(each => each.Attribute("Format") != null))
					{
						model.AddUrl(url.Name.LocalName, (VideoFormats)Enum.Parse(typeof(VideoFormats), (string)url.Attribute("Format")), url.Value.Trim());
					}
					result.Add(model);
				}
			}
			return result;
		}
	}
}
