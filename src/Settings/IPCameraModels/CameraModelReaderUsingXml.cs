using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Cameras.Settings.IPCameraModels
{
	/// <summary>
	/// Reads IP camera models from a camera model file of this form:
	/// <code>
	/// &lt;CameraModels&gt;
	///   &lt;Brand Name="Generic"&gt;
	///     &lt;Model Name="MjpegCamera" VideoServer="false" PreventCaching="false"&gt;
	///       &lt;Url Format="MJpeg"&gt;/video.mjpg&lt;/Url&gt;
	///       &lt;CameraNumberUrl Format="MJpeg"&gt;/video.mjpg?camera={CAMERA}&lt;/CameraNumberUrl&gt;
	///       &lt;ResolutionUrl Format="MJpeg"&gt;/video.mjpg?resolution={RESOLUTION}&lt;/ResolutionUrl&gt;
	///       &lt;CameraNumberAndResolutionUrl Format="MJpeg"&gt;/video.mjpg?camera={CAMERA}&amp;amp;resolution={RESOLUTION}&lt;/CameraNumberAndResolutionUrl&gt;
	///       &lt;ChannelUrl&gt;/channel.cgi?camera={CAMERA}&lt;/ChannelUrl&gt;
	///       &lt;SetResolutionUrl&gt;/setres.cgi?size={RESOLUTION}&lt;/SetResolutionUrl&gt;
	///       &lt;StreamInfoUrl&gt;/cgi-bin/params&lt;/StreamInfoUrl&gt;
	///     &lt;/Model&gt;
	///   &lt;/Brand&gt;
	/// &lt;/CameraModels&gt;
	/// </code>
	/// Format is the name of one <see cref="VideoFormats"/> member. The attributes VideoServer and PreventCaching
	/// are false when left out; every element inside Model is optional. The file is read at the first look-up;
	/// brand and model names are matched ignoring case.
	/// </summary>
	public class CameraModelReaderUsingXml : ICameraModelReader
	{
		/// <summary>
		/// The full path of the camera model file.
		/// </summary>
		private readonly string filePath;

		/// <summary>
		/// Guards the reading of the file.
		/// </summary>
		private readonly object readLock = new object();

		/// <summary>
		/// The models of each brand, in file order; null until the file is read.
		/// </summary>
		private Dictionary<string, List<IPCameraModel>> modelsByBrand;

		/// <summary>
		/// Initializes a new instance of the <see cref="CameraModelReaderUsingXml"/> class.
		/// </summary>
		/// <param name="directory">The folder holding the camera model file.</param>
		/// <param name="fileName">The name of the camera model file (or its full path).</param>
		public CameraModelReaderUsingXml(string directory, string fileName)
		{
			if (null == directory)
			{
				throw new ArgumentNullException("directory");
			}
			if (null == fileName)
			{
				throw new ArgumentNullException("fileName");
			}
			this.filePath = Path.Combine(directory, fileName);
		}

		/// <summary>
		/// Gets the names of all the models of a brand.
		/// </summary>
		/// <param name="brandName">The brand.</param>
		/// <returns>The model names, in file order; empty for an unknown or null brand.</returns>
		/// <exception cref="FileNotFoundException">The camera model file is missing.</exception>
		/// <exception cref="InvalidDataException">The camera model file is not of the form above.</exception>
		public IEnumerable<string> GetAllModelNames(string brandName)
		{
			return this.GetModelsOfBrand(brandName).Select(model => model.ModelName).ToList();
		}

		/// <summary>
		/// Gets a model of a brand.
		/// </summary>
		/// <param name="brandName">The brand.</param>
		/// <param name="modelName">The model.</param>
		/// <returns>The model; null when there is no such model.</returns>
		/// <exception cref="FileNotFoundException">The camera model file is missing.</exception>
		/// <exception cref="InvalidDataException">The camera model file is not of the form above.</exception>
		public IIPCameraModel GetModel(string brandName, string modelName)
		{
			return this.GetModelsOfBrand(brandName).FirstOrDefault(model => NamesMatch(model.ModelName, modelName));
		}

		/// <summary>
		/// Gets the models of a brand, reading the file at the first call.
		/// </summary>
		/// <param name="brandName">The brand.</param>
		/// <returns>The models; empty for an unknown or null brand.</returns>
		private IEnumerable<IPCameraModel> GetModelsOfBrand(string brandName)
		{
			var models = this.GetModelsByBrand();
			List<IPCameraModel> ofBrand;
			if (null == brandName || !models.TryGetValue(brandName, out ofBrand))
			{
				return Enumerable.Empty<IPCameraModel>();
			}
			return ofBrand;
		}

		/// <summary>
		/// Gets the models of each brand, reading the file at the first call.
		/// </summary>
		/// <returns>The models of each brand.</returns>
		private Dictionary<string, List<IPCameraModel>> GetModelsByBrand()
		{
			lock (this.readLock)
			{
				if (null == this.modelsByBrand)
				{
					this.modelsByBrand = this.ReadFile();
				}
				return this.modelsByBrand;
			}
		}

		/// <summary>
		/// Reads the camera model file.
		/// </summary>
		/// <returns>The models of each brand.</returns>
		private Dictionary<string, List<IPCameraModel>> ReadFile()
		{
			if (!File.Exists(this.filePath))
			{
				throw new FileNotFoundException("The camera model file is missing: " + this.filePath, this.filePath);
			}
			XDocument document;
			try
			{
				document = XDocument.Load(this.filePath, LoadOptions.SetLineInfo);
			}
			catch (XmlException ex)
			{
				throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture,
					"The camera model file {0} is not well-formed XML: {1}", this.filePath, ex.Message), ex);
			}
			var root = document.Root;
			if (null == root || root.Name.LocalName != "CameraModels")
			{
				throw this.Invalid(root, "the root element must be CameraModels");
			}

			var result = new Dictionary<string, List<IPCameraModel>>(StringComparer.OrdinalIgnoreCase);
			foreach (var brandElement in root.Elements())
			{
				if (brandElement.Name.LocalName != "Brand")
				{
					throw this.Invalid(brandElement, "CameraModels may hold only Brand elements");
				}
				var brandName = this.GetName(brandElement);
				List<IPCameraModel> models;
				if (!result.TryGetValue(brandName, out models))
				{
					models = new List<IPCameraModel>();
					result.Add(brandName, models);
				}
				foreach (var modelElement in brandElement.Elements())
				{
					if (modelElement.Name.LocalName != "Model")
					{
						throw this.Invalid(modelElement, "Brand may hold only Model elements");
					}
					var model = this.ReadModel(brandName, modelElement);
					if (models.Any(each => NamesMatch(each.ModelName, model.ModelName)))
					{
						throw this.Invalid(modelElement, "the brand " + brandName + " already has a model " + model.ModelName);
					}
					models.Add(model);
				}
			}
			return result;
		}

		/// <summary>
		/// Reads a Model element.
		/// </summary>
		/// <param name="brandName">The brand of the model.</param>
		/// <param name="modelElement">The Model element.</param>
		/// <returns>The model.</returns>
		private IPCameraModel ReadModel(string brandName, XElement modelElement)
		{
			var model = new IPCameraModel(
				brandName,
				this.GetName(modelElement),
				this.GetBoolean(modelElement, "VideoServer"),
				this.GetBoolean(modelElement, "PreventCaching"));

			foreach (var element in modelElement.Elements())
			{
				var command = this.GetCommand(element);
				switch (element.Name.LocalName)
				{
					case "Url":
						model.AddDefaultUrl(this.GetFormat(element), command);
						break;
					case "CameraNumberUrl":
						model.AddCameraNumberUrl(this.GetFormat(element), command);
						break;
					case "ResolutionUrl":
						model.AddResolutionUrl(this.GetFormat(element), command);
						break;
					case "CameraNumberAndResolutionUrl":
						model.AddCameraNumberAndResolutionUrl(this.GetFormat(element), command);
						break;
					case "ChannelUrl":
						model.ChannelCommand = this.SetOnce(element, model.ChannelCommand, command);
						break;
					case "SetResolutionUrl":
						model.SetResolutionCommand = this.SetOnce(element, model.SetResolutionCommand, command);
						break;
					case "StreamInfoUrl":
						model.StreamInfoRetrievalCmd = this.SetOnce(element, model.StreamInfoRetrievalCmd, command);
						break;
					default:
						throw this.Invalid(element, "Model may not hold an element " + element.Name.LocalName);
				}
			}
			return model;
		}

		/// <summary>
		/// Gets the Name attribute of an element.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <returns>The name.</returns>
		private string GetName(XElement element)
		{
			var name = (string)element.Attribute("Name");
			if (string.IsNullOrWhiteSpace(name))
			{
				throw this.Invalid(element, element.Name.LocalName + " needs a Name attribute");
			}
			return name.Trim();
		}

		/// <summary>
		/// Gets a boolean attribute of an element: false when it is left out.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="attributeName">The attribute.</param>
		/// <returns>The value.</returns>
		private bool GetBoolean(XElement element, string attributeName)
		{
			var attribute = element.Attribute(attributeName);
			if (null == attribute)
			{
				return false;
			}
			try
			{
				return XmlConvert.ToBoolean(attribute.Value.Trim().ToLowerInvariant());
			}
			catch (FormatException)
			{
				throw this.Invalid(element, attributeName + " must be true or false, not " + attribute.Value);
			}
		}

		/// <summary>
		/// Gets the Format attribute of an element.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <returns>The video format it names.</returns>
		private VideoFormats GetFormat(XElement element)
		{
			var formatName = (string)element.Attribute("Format");
			VideoFormats format;
			if (string.IsNullOrWhiteSpace(formatName)
				|| !Enum.GetNames(typeof(VideoFormats)).Contains(formatName.Trim(), StringComparer.OrdinalIgnoreCase)
				|| !Enum.TryParse(formatName.Trim(), true, out format)
				|| VideoFormats.None == format)
			{
				throw this.Invalid(element, element.Name.LocalName + " needs a Format attribute naming a video format, such as MJpeg or FixedImage");
			}
			return format;
		}

		/// <summary>
		/// Gets the command an element holds.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <returns>The command.</returns>
		private string GetCommand(XElement element)
		{
			var command = element.Value.Trim();
			if (command.Length == 0)
			{
				throw this.Invalid(element, element.Name.LocalName + " holds no command");
			}
			return command;
		}

		/// <summary>
		/// Checks that a command that a model has at most once is not given twice.
		/// </summary>
		/// <param name="element">The element giving the command.</param>
		/// <param name="current">The command given before; null if none.</param>
		/// <param name="command">The command.</param>
		/// <returns>The command.</returns>
		private string SetOnce(XElement element, string current, string command)
		{
			if (null != current)
			{
				throw this.Invalid(element, "a model may have only one " + element.Name.LocalName);
			}
			return command;
		}

		/// <summary>
		/// Creates the exception for a camera model file that is not of the expected form.
		/// </summary>
		/// <param name="element">The element at fault; null for the document.</param>
		/// <param name="problem">What is wrong.</param>
		/// <returns>The exception.</returns>
		private InvalidDataException Invalid(XElement element, string problem)
		{
			var lineInfo = (IXmlLineInfo)element;
			var where = null != lineInfo && lineInfo.HasLineInfo()
				? string.Format(CultureInfo.InvariantCulture, " (line {0})", lineInfo.LineNumber)
				: string.Empty;
			return new InvalidDataException(string.Format(CultureInfo.InvariantCulture,
				"The camera model file {0} is not valid{1}: {2}", this.filePath, where, problem));
		}

		/// <summary>
		/// Tells whether two brand or model names match, ignoring case.
		/// </summary>
		/// <param name="left">A name.</param>
		/// <param name="right">The other name.</param>
		/// <returns>true when they match; otherwise, false.</returns>
		private static bool NamesMatch(string left, string right)
		{
			return string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
		}
	}
}
