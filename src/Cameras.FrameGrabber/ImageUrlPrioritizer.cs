using Cameras.Settings;
using System.Collections.Generic;
using System.Linq;

namespace Cameras.FrameGrabber
{
    public class ImageUrlPrioritizer : IImageUrlPrioritizer
    {
        /// <summary>
        /// Prioritizes the <see cref="IEnumerable{ImageCommand}"/> based on <see cref="ImageCommand.VideoFormat"/> and returns them by that order.
        /// </summary>
        /// <param name="imageUrls">The <see cref="IEnumerable{String}"/> that need to be prioritized.</param>
        /// <returns>The <see cref="IEnumerable{ImageCommand}"/> ordered by the media format.</returns>
        public IEnumerable<ImageCommand> Prioritize(IEnumerable<ImageCommand> imageUrls)
        {
            // The query is deferred, so the source is sorted only when the result is enumerated.
            // The highest VideoFormats value comes first, and equal formats keep their input order
            // because orderby is stable.
            return from url in imageUrls
                   orderby url.VideoFormat descending
                   select url;
        }
    }
}
