/*
 * Declares creating an image URL source from a model name and a CGI parameter string.
 */
namespace Cameras.FrameGrabber
{
	public interface IImageUrlRetrieverFactory
	{
		IImageUrlSource CreateImageUrlRetriever(string modelName, string cgiParameter);
	}
}
