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
        private string responseString;

        /// <summary>
        /// Streams read from the response, by index
        /// </summary>
        private Dictionary<int, StreamInfo> streams;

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
            // Kept in a field so the per-index extractors below can search the same text without
            // passing it along.
            responseString = response;
            // A fresh dictionary on every call, so entries from an earlier response never mix in
            // and Add below cannot hit a duplicate key.
            streams = new Dictionary<int, StreamInfo>();    
            // One stream per codec key; its index is reused to pick the matching snapshot or RTSP
            // key.
            for (int i = 0; i < codecKeys.Length; i++)
            {
                ExtractStreamInfo(i);
            }

            // Keys were added as 0 to Count-1, so this visits every stream. Replacing an entry in
            // the pass below leaves Count unchanged.
            for (int i = 0; i < streams.Count; i++)
            {
                ExtractStreamSpecificInfo(i);
            }

            return streams.Values;
        }

        /// <summary>
        /// Extracts stream information by parsing serverResponse using stream array
        /// </summary>
        /// <param name="i">The index of information</param>
        private void ExtractStreamInfo(int i)
        {
            // The value starts right after the key text. For example, a key of length 5 found at
            // index 10 gives start 15.
            var start = responseString.IndexOf(codecKeys[i], StringComparison.OrdinalIgnoreCase) + codecKeys[i].Length;
            // The value runs up to, but not including, the next "=". The search begins one
            // character past start. If that "=" is at 22, length is 7.
            var length = responseString.IndexOf("=", start + 1, StringComparison.OrdinalIgnoreCase) - start;
            streams.Add(i, new StreamInfo(GetVideoMode(responseString.Substring(start, length)), string.Empty));
        }

        /// <summary>
        /// Converts string value representing protocol into its
        /// video format.
        /// </summary>
        /// <param name="trimmedValue">String value representing protocol</param>
        /// <returns>Video format representing protocol</returns>
        private static VideoFormats GetVideoMode(string trimmedValue)
        {
            // Matching ignores case. MPEG-4 maps to Wmv3, and any unrecognised codec becomes
            // NonTranscoded.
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
            var streamInfo = streams[i];
            // Only Jpeg, Mjpg and Wmv3 get an address. Other formats keep the empty address set
            // when the stream was created.
            switch (streamInfo.VideoFormats)
            {
                case VideoFormats.Jpeg:
                    ExtractJpegInfo(i);
                    break;
                case VideoFormats.Mjpg:
                case VideoFormats.Wmv3:
                    ExtractRtspInfo(i);
                    break;
            }                        
        }

        /// <summary>
        /// Extracts streaming(rtsp) information by parsing serverResponse using streaming(rtsp) array
        /// </summary>
        /// <param name="i">The index of stream specific information</param>
        private void ExtractRtspInfo(int i)
        {            
            var start = responseString.IndexOf(rtspKeys[i], StringComparison.OrdinalIgnoreCase) + rtspKeys[i].Length;
            var length = responseString.IndexOf("=", start + 1, StringComparison.OrdinalIgnoreCase) - start;
            // StreamInfo is rebuilt rather than changed, keeping the format and prefixing the
            // extracted path with the site address.
            streams[i] = new StreamInfo(streams[i].VideoFormats, string.Format(CultureInfo.InvariantCulture, "{0}{1}", Resources.SiteAddress, responseString.Substring(start, length)));
        }

        /// <summary>
        /// Extracts resolution information by parsing serverResponse using resolution array
        /// </summary>
        /// <param name="i">The index of stream specific information</param>
        private void ExtractJpegInfo(int i)
        {
            var start = responseString.IndexOf(snapshotKeys[i], StringComparison.OrdinalIgnoreCase) + snapshotKeys[i].Length;
            var length = responseString.IndexOf("=", start + 1, StringComparison.OrdinalIgnoreCase) - start;
            // The format is always Jpeg here, because this is only reached for Jpeg streams.
            streams[i] = new StreamInfo(VideoFormats.Jpeg, string.Format(CultureInfo.InvariantCulture, "{0}{1}", Resources.SiteAddress, responseString.Substring(start, length)));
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
            // Makes repeated Dispose calls harmless.
            if (disposed)
                return;

            // The finalizer path touches nothing, since the dictionary is managed and may already
            // be collected.
            if (!isDisposing)
                return;

            disposed = true;
            // streams is null until ReadResponse has run.
            streams?.Clear();
        }

        /// <summary>
        /// Response suffixes
        /// </summary>
        private readonly string[] codecKeys = new [] { 
            Resources.Vivotek100Series_VideoInformation1stStream, 
            Resources.Vivotek100Series_VideoInformation2ndStream, 
            Resources.Vivotek100Series_VideoInformation3rdStream,
        };

        /// <summary>
        /// Response suffixes
        /// </summary>
        private readonly string[] snapshotKeys = new[] { 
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
        private readonly string[] rtspKeys = new[] { 
            Resources.Vivotek100Series_RtspFormat1stStream, 
            Resources.Vivotek100Series_RtspFormat2ndStream, 
            Resources.Vivotek100Series_RtspFormat3rdStream,
            Resources.Vivotek100Series_RtspFormat4thStream,
            Resources.Vivotek100Series_RtspFormat5thStream,
        };
    }
}
