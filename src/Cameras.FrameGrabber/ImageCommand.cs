using System;
using System.Collections.Generic;
using Cameras.Settings;

namespace Cameras.FrameGrabber
{
    /// <summary>
    /// Represents an ImageCommand for an IpCamera.
    /// </summary>
    public sealed class ImageCommand : IImageCommand, IDisposable
    {
        /// <summary>
        /// Is true when the object is disposed.
        /// </summary>
        private bool m_Disposed;

        /// <summary>
        /// Gets/sets the command that can be used to read an image from a Ip Camera.
        /// </summary>
        public string Command { get; private set; }

        /// <summary>
        /// Gets the video format that the image command works for.
        /// </summary>
        public VideoFormats VideoFormat { get; private set; }

        /// <summary>
        /// Gets a collection of the Ip Camera device models that the url supports.
        /// </summary>
        public ICollection<string> SupportingModels { get; private set; }

        /// <summary>
        /// Initializes the ImageCommand class.
        /// </summary>
        /// <param name="command">The url to return the image data for the Ip Camera.</param>
        /// <param name="videoFormats">The type of video that is returned.</param>
        public ImageCommand(string command, VideoFormats videoFormats)
        {
            Command = command;
            VideoFormat = videoFormats;
            SupportingModels = new List<string>();
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="obj" /> parameter; otherwise, false.
        /// </returns>
        /// <param name="obj">An object to compare with this object.</param>
        public override bool Equals(object obj)
        {
            // Equality uses only Command (ordinal, case-sensitive) and VideoFormat.
            // SupportingModels is ignored.
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Only ImageCommand instances can be equal; other IImageCommand implementations always
            // compare unequal.
            return obj is ImageCommand && Equals((ImageCommand)obj);
        }

        /// <summary>
        /// Returns true if the ImageUrl object is equal to the other.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.</returns>
        private bool Equals(IImageCommand other)
        {
            return string.Equals(Command, other.Command) && VideoFormat == other.VideoFormat;
        }

        /// <summary>
        /// Returns the HashCode for the object.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplication binds tighter than XOR. For example, a Command hash of 10 with
                // format value 2 gives (10*397)^2 = 3968, and a null Command gives just the format
                // value. The Replace...Tag methods change Command, and with it both the hash and
                // equality.
                return ((Command != null) ? Command.GetHashCode() : 0) * 397 ^ (int)VideoFormat;
            }
        }

        /// <summary>
        /// Indicates if the image url is HTTP based.
        /// </summary>
        /// <returns>true if the url is based on HTTP; otherwise, false.</returns>
        public bool IsHttpBasedImageUrl()
        {
            return VideoFormat == VideoFormats.MJpeg || 
                VideoFormat == VideoFormats.FixedImage;
        }

        /// <summary>
        /// Indicates if the image url is RTSP based.
        /// </summary>
        /// <returns>true if the url is based on RTSP; otherwise, false.</returns>
        public bool IsRtspBasedImageUrl()
        {
            // Mpeg4 and H264 count as RTSP, while MJpeg and FixedImage count as HTTP. Any other
            // format is neither.
            return VideoFormat == VideoFormats.Mpeg4 ||
                VideoFormat == VideoFormats.H264;
        }

        /// <summary>
        /// Determines which port to use with the image command.
        /// </summary>
        /// <param name="httpPort">The current httpPort used by the camera.</param>
        /// <param name="rtspPort">The current rtspPort used by the camera.</param>
        /// <returns>Returns the http port or rtsp port, whichever is used by the url.
        /// Returns -1 if the port cannot be determined.</returns>
        public int DeterminePortToUse(int httpPort, int rtspPort)
        {
            // For example, with httpPort 80 and rtspPort 554, MJpeg gives 80, H264 gives 554, and
            // any other format gives -1.
            if(IsHttpBasedImageUrl())
            {
                return httpPort;
            }
            if(IsRtspBasedImageUrl())
            {
                return rtspPort;
            }
            return -1;
        }

        /// <summary>
        /// Gets the http address of the image url with th given parameters.
        /// </summary>
        /// <param name="ipAddress">The IpAddress of the camera to send the http request to.</param>
        /// <param name="httpPort">The camera's httpPort to open the webrequest with.</param>
        /// <param name="rtspPort">The camera's rtspPort to open the webrequest with.</param>
        /// <returns>Returns a URI generated using the given parameters.
        /// Returns null if an appropriate Http command could not be found.</returns>
        public string GetImageUrlString(string ipAddress, int httpPort, int rtspPort)
        {
            if (IsRtspBasedImageUrl())
            {
                return string.Format(
                    "rtsp://{0}:{1}{2}", ipAddress, rtspPort, Command);
            }
            if (IsHttpBasedImageUrl())
            {
                return string.Format(
                    "http://{0}:{1}{2}", ipAddress, httpPort, Command);
            }
            return null;
        }

        /// <summary>
        /// Replaces the {USER} tag in the URL
        /// </summary>
        /// <param name="userName">Replaces the {USER} tag in the URL.</param>
        public void ReplaceUserNameTag(string userName)
        {
            // Command keeps the replaced text, so a second call finds no tag left. A null userName
            // removes the tag. A null Command throws.
            Command = Command.Replace("{USER}", userName);
        }

        /// <summary>
        /// Replaces the {PASSWORD} tag in the URL.
        /// </summary>
        /// <param name="password">Replaces the {PASSWORD} tag in the URL.</param>
        public void ReplacePasswordTag(string password)
        {
            Command = Command.Replace("{PASSWORD}", password);
        }

        /// <summary>
        /// Clears the <see cref="SupportingModels"/> property.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears the <see cref="SupportingModels"/> property.
        /// </summary>
        /// <param name="force">True to force the disposal.
        /// False if the object has already been disposed.</param>
        private void Dispose(bool force)
        {
            // Disposal only clears and drops the model list. Afterwards SupportingModels is null.
            if(m_Disposed)
            {
                // Already disposed
                return;
            }

            // The only caller passes true, so this early return is never taken here.
            if (!force)
            {
                // Do not dispose of unmanaged objects in destructors, they are not guaranteed to still exist in GC
                return;
            }

            if (SupportingModels != null)
            {
                SupportingModels.Clear();
                SupportingModels = null;
            }
            
            // Set so it cannot be disposed again.
            m_Disposed = true;
        }
    }
}
