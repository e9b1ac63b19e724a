/*
 * Declares turning a sequence of image commands into a prioritized sequence.
 */
using System.Collections.Generic;

namespace Cameras.FrameGrabber
{
	public interface IImageUrlPrioritizer
	{
		IEnumerable<ImageCommand> Prioritize(IEnumerable<ImageCommand> imageUrls);
	}
}
