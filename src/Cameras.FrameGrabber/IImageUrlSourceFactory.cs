/*
 * Declares creating an image URL source from brand, model and a parameters CGI command.
 */
namespace Cameras.FrameGrabber
{
	public interface IImageUrlSourceFactory
	{
		IImageUrlSource CreateImageUrlSource(string brandName, string modelName, string getParamsCgiCommand);
	}
}
