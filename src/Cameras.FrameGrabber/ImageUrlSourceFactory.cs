/*
 * Chooses and builds the image URL source for a camera from its model name and CGI parameter
 * command, through one static factory instance. An empty model name gives a composite source over
 * the XML camera model reader. A model with no CGI command gives an XML source that combines four
 * URL readers. Otherwise it gives a CGI source. Each call builds new source objects, and only the
 * factory itself is shared.
 */
namespace Cameras.FrameGrabber
{
	using System.IO;
	using System.Windows.Forms;
	using Cameras.FrameGrabber.ImageUrlReaders;
	using Cameras.Settings.IPCameraModels;

	/// <summary>
	/// Factory to help classes get their url retrievers.
	/// </summary>
	public class ImageUrlSourceFactory : IImageUrlSourceFactory
	{
		#region Private Fields

		private static readonly ImageUrlSourceFactory instance;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// The static constructor runs once, before the type is first used, so Instance is never
		/// null.
		/// </summary>
		static ImageUrlSourceFactory()
		{
			instance = new ImageUrlSourceFactory();
		}

		private ImageUrlSourceFactory()
		{
		}

		#endregion

		#region Public Properties

		public static ImageUrlSourceFactory Instance
		{
			get
			{
				return instance;
			}
		}

		#endregion

		#region Public Methods

		/// <inheritdoc />
		public IImageUrlSource CreateImageUrlSource(string brandName, string modelName, string getParamsCgiCommand)
		{
			// No camera model given means that no media urls could be retrieved earlier
			if (string.IsNullOrEmpty(modelName))
			{
				return CreateDefaultSource();
			}

			// For example, model "X" with a null or empty CGI command takes the XML path.
			if (string.IsNullOrEmpty(getParamsCgiCommand))
			{
				return CreateXmlSource();
			}

			return CreateCgiSource(brandName, modelName);
		}

		#endregion

		#region Private Methods

		private static IImageUrlSource CreateDefaultSource()
		{
			// The composite source receives this factory's own instance.
			return new CompositeImageUrlSource2(CreateCameraModelReader(), instance);
		}

		private static CameraModelReaderUsingXml CreateCameraModelReader()
		{
			// The location of the camera model xml file
			var directory = Path.Combine(Application.StartupPath, "IPCameraModels");
			// The model file is read from an IPCameraModels folder under the application's startup
			// path.
			return new CameraModelReaderUsingXml(directory, "CameraModels.xml");
		}

		private static IImageUrlSource CreateXmlSource()
		{
			return new XmlImageUrlSource(
				new DefaultImageUrlReader(),
				new CustomResolutionImageUrlReader(),
				new CustomCameraNumberImageUrlReader(),
				new CustomCameraNumberAndResolutionImageUrlReader());
		}

		private static IImageUrlSource CreateCgiSource(string brandName, string modelName)
		{
			// The CGI source combines a parameter reader, a URL extractor, the default reader and
			// the format prioritizer.
			return new CgiImageUrlSource(new CgiParamsReader(), new CgiImageUrlExtractor(), new DefaultImageUrlReader(), new ImageUrlPrioritizer());
		}

		#endregion
	}
}
