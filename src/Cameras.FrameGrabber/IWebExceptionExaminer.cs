/*
 * Declares mapping a WebException to failure details.
 */
using System.Net;

namespace Cameras.FrameGrabber
{
	public interface IWebExceptionExaminer
	{
		FailureDetails GetFailureDetails(WebException exception);
	}
}
