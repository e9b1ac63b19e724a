using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using Cameras.FrameGrabber.Properties;
using Cameras.Settings;

namespace Cameras.FrameGrabber
{
    /// <summary>
    /// Reads response form Vivotek 100 series of devices
    /// </summary>
    public sealed class Vivotek100Series : ResponseReader
    {
        /// <summary>
        /// Represents http request string
        /// </summary>
        private string responsString;

        /// <summary>
        /// Streams read from the response, by index
        /// </summary>
        private Dictionary<int, StreamInfo> visualizer;

        /// <summary>
        /// Whether the reader is disposed
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Parses string looking as http://HOST:PORT/cgi-bin/viewer/getparam.cgi?system_info_videoinformat
        /// </summary>
        /// <param name="response">Response form device</param>
        /// <returns>A set of streams</returns>
        protected override IEnumerable<StreamInfo> ReadResponse(string response)
        {
            responsString = response;
            visualizer = new Dictionary<int, StreamInfo>();    
            for (int i = 0; i < stream.Length; i++)
            {
                ExtractStreamInfo(i);
            }

            for (int i = 0; i < visualizer.Count; i++)
            {
                ExtractStreamSpecificInfo(i);
            }

            return visualizer.Values;
        }

        /// <summary>
        /// Extracts stream information by parsing serverResponse using stream array
        /// </summary>
        /// <param name="i">The index of information</param>
        private void ExtractStreamInfo(int i)
        {
            var t = responsString.IndexOf(stream[i], StringComparison.OrdinalIgnoreCase) + stream[i].Length;
            var c = responsString.IndexOf("=", t + 1, StringComparison.OrdinalIgnoreCase) - t;
            visualizer.Add(i, new StreamInfo(GetVideoMode(responsString.Substring(t, c)), string.Empty));
        }

        /// <summary>
        /// Converts string value representing protocol into its
        /// video format.
        /// </summary>
        /// <param name="trimmedValue">String value representing protocol</param>
        /// <returns>Video format representing protocol</returns>
        private static VideoFormats GetVideoMode(string trimmedValue)
        {
            return trimmedValue.Equals(Resources.Vivotek100Series_Mpeg4, StringComparison.OrdinalIgnoreCase)
                       ? VideoFormats.Wmv3
                       : trimmedValue.Equals(Resources.Vivotek100Series_Mjpeg, StringComparison.OrdinalIgnoreCase)
                             ? VideoFormats.Mjpg
                             : trimmedValue.Equals(Resources.Vivotek100Series_Jpeg, StringComparison.OrdinalIgnoreCase)
                                   ? VideoFormats.Jpeg
                                    :  VideoFormats.NonTranscoded;
        }

        /// <summary>
        /// Extracts stream specific information by parsing serverResponse using resolution and streaming(rtsp) array
        /// </summary>
        /// <param name="i">The index of stream specific information</param>
        private void ExtractStreamSpecificInfo(int i)
        {
            var streamInfo = visualizer[i];
            switch (streamInfo.VideoFormats)
            {
                case VideoFormats.Jpeg:
                    ExtractJpegInfo(i);
                    break;
                case VideoFormats.Mjpg:
                case VideoFormats.Wmv3:
                    ExtractMjepgInfo(i);
                    break;
            }                        
        }

        /// <summary>
        /// Extracts streaming(rtsp) information by parsing serverResponse using streaming(rtsp) array
        /// </summary>
        /// <param name="i">The index of stream specific information</param>
        private void ExtractMjepgInfo(int i)
        {            
            var t = responsString.IndexOf(resolutionStream[i], StringComparison.OrdinalIgnoreCase) + resolutionStream[i].Length;
            var c = responsString.IndexOf("=", t + 1, StringComparison.OrdinalIgnoreCase) - t;
            visualizer[i] = new StreamInfo(visualizer[i].VideoFormats, string.Format(CultureInfo.InvariantCulture, "{0}{1}", Resources.SiteAddress, responsString.Substring(t, c)));
        }

        /// <summary>
        /// Extracts resolution information by parsing serverResponse using resolution array
        /// </summary>
        /// <param name="i">The index of stream specific information</param>
        private void ExtractJpegInfo(int i)
        {
            var t = responsString.IndexOf(resolution[i], StringComparison.OrdinalIgnoreCase) + resolution[i].Length;
            var c = responsString.IndexOf("=", t + 1, StringComparison.OrdinalIgnoreCase) - t;
            visualizer[i] = new StreamInfo(VideoFormats.Jpeg, string.Format(CultureInfo.InvariantCulture, "{0}{1}", Resources.SiteAddress, responsString.Substring(t, c)));
        }

        /// <summary>
        /// Clears the set
        /// Releases the unmanaged resources used by the Grabber,
        /// and optionally releases the managed resources
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~Vivotek100Series()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the Grabber,
        /// and optionally releases the managed resources
        /// </summary>
        /// <param name="isDisposing">To release managed reources.</param>
        private void Dispose(bool isDisposing)
        {
            if (disposed)
                return;

            if (!isDisposing)
                return;

            disposed = true;
            visualizer?.Clear();
        }

        /// <summary>
        /// Response suffixes
        /// </summary>
        private readonly string[] stream = new [] { 
            Resources.Vivotek100Series_VideoInformation1stStream, 
            Resources.Vivotek100Series_VideoInformation2ndStream, 
            Resources.Vivotek100Series_VideoInformation3rdStream,
        };

        /// <summary>
        /// Response suffixes
        /// </summary>
        private readonly string[] resolution = new[] { 
            Resources.Vivotek100Series_VideoResolutionFormat1stSub, 
            Resources.Vivotek100Series_VideoResolutionFormat2ndSub,
            Resources.Vivotek100Series_VideoResolutionFormat3rdSub,
            Resources.Vivotek100Series_VideoResolutionFormat1stSub, 
            Resources.Vivotek100Series_VideoResolutionFormat2ndSub, 
            Resources.Vivotek100Series_VideoResolutionFormat3rdSub,
        };

        /// <summary>
        /// Response suffixes
        /// </summary>
        private readonly string[] resolutionStream = new[] { 
            Resources.Vivotek100Series_RtspFormat1stStream, 
            Resources.Vivotek100Series_RtspFormat2ndStream, 
            Resources.Vivotek100Series_RtspFormat3rdStream,
            Resources.Vivotek100Series_RtspFormat4tStream,
            Resources.Vivotek100Series_RtspFormat5thStream,
        };
    }
}
