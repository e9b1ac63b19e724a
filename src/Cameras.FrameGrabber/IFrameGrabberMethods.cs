/*
 * Declares starting and stopping capture as two parameterless calls.
 */
namespace Cameras.FrameGrabber
{
	public interface IFrameGrabberMethods
	{
		void StartCapture();

		void StopCapture();
	}
}
