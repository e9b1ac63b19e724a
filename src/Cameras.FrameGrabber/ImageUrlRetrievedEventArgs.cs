using System;
using Cameras.Settings;

namespace Cameras.FrameGrabber
{
    /// <summary>
    /// Every member reads through the wrapped command on each access, so the values are not a
    /// snapshot taken at construction.
    /// </summary>
    public class ImageUrlRetrievedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the raw image command.
        /// </summary>
        public string ImageCommand
        {
            get { return m_ImageCommand.Command; }
        }

        /// <summary>
        /// Gets the video format the image command supports.
        /// </summary>
        public VideoFormats VideoFormat
        {
            get { return m_ImageCommand.VideoFormat; }
        }

        /// <summary>
        /// Returns the http Uri for the image commmand with the given parameters.
        /// </summary>
        /// <param name="ipAddress">The IpAddress of the camera to send the http request to.</param>
        /// <param name="httpPort">The camera's httpPort to open the webrequest with.</param>
        /// <param name="rtspPort">The camera's rtspPort to open the webrequest with.</param>
        /// <returns>Returns a string with the specified parameters.
        /// Returns null if the image command does not have an http url associated with it.</returns>
        public string GetImageUrlString(string ipAddress, int httpPort, int rtspPort)
        {
            // Both ports are passed through, and the wrapped command decides which one goes into
            // the returned string.
            return m_ImageCommand.GetImageUrlString(ipAddress, httpPort, rtspPort);
        }

        private readonly IImageCommand m_ImageCommand;

        public ImageUrlRetrievedEventArgs(IImageCommand imageCommand)
        {
            // The command is stored as given, and every later property access depends on it.
            m_ImageCommand = imageCommand;
        }
    }
}
