using System;

namespace Cameras.FrameGrabber
{
    /// <summary>
    /// Represents the resolution of video.
    /// </summary>
    public class VideoResolution : Tuple<int, int>
    {
        /// <summary>
        /// Gets width of the resolution.
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Gets height of the resolution.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoResolution"/> class.
        /// </summary>
        /// <param name="width">The width of the resolution.</param>
        /// <param name="height">The height of the resolution.</param>
        public VideoResolution(int width, int height)
            : base(width, height)
        {
            // Width and Height mirror Item1 and Item2. Equality and hashing come from Tuple, so
            // two resolutions with the same size compare equal.
            Width = width;
            Height = height;
        }
    }
}
