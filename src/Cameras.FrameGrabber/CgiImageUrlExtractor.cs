/*
 * Turns a block of key=value lines describing a camera into image commands. The text is first
 * parsed into a dictionary. Then each recognized HTTP key that has a value becomes an http URL
 * with the JPEGoverTCP format. After those, each recognized RTSP key that has a value becomes an
 * rtsp URL with the JPEGoverRTSP format. HTTP commands therefore always come before RTSP ones.
 */
using Cameras.Settings;

namespace Cameras.FrameGrabber
{ 
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;

    #endregion Using Directives
    public class CgiImageUrlExtractor : ICgiImageUrlExtractor
    {
        /// <summary>
        /// These keys are treated as RTSP addresses, and their order here sets the order of the
        /// RTSP commands returned.
        /// </summary>
        private readonly string[] rtspImageUrlKeys;

        /// <summary>
        /// These keys are treated as HTTP addresses, and their order here sets the order of the
        /// HTTP commands returned.
        /// </summary>
        private readonly string[] httpImageUrlKeys;

        public CgiImageUrlExtractor()
        {
            rtspImageUrlKeys = new string[]
            {
                "NamePrefix",   
                "CameraUri",
                "RtspUri",
                "SnapshotUri",
                "StreamName"
            };

            httpImageUrlKeys = new string[]
                {
                    "CameraUrl",
                    "SnapshotUrl",      
                    "ImageUrl",         
                    "MjpegUrl",
                    "VideoUrl"
                };
        }

        public IEnumerable<ImageCommand> GetImageUrls(string cameraInfo)
        {
            var cameraInfoDictionary = ParseCameraInfoIntoDictionary(cameraInfo);

            var result = new List<ImageCommand>();
            result.AddRange(GetHttpImageUrls(cameraInfoDictionary));
            result.AddRange(GetRtspImageUrls(cameraInfoDictionary));

            return result;
        }

        private static StringDictionary ParseCameraInfoIntoDictionary(string cameraInfo)
        {
            var cameraInfoDictionary = new StringDictionary();

            using (var reader = new StringReader(cameraInfo))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Splits only at the first '=', so a value may itself contain '='. For
                    // example, "ImageUrl=a?b=c" gives the key "ImageUrl" and the value "a?b=c".
                    // Lines with no '=' are skipped.
                    var keyValuePair = line.Split(new[] { '=' }, 2);
                    if (keyValuePair.Count() == 2)
                    {
                        // A later line with the same key overwrites the earlier value.
                        // StringDictionary compares keys case-insensitively, so "cameraurl" also
                        // matches "CameraUrl".
                        cameraInfoDictionary[keyValuePair[0]] =
                            keyValuePair[1].Replace(Environment.NewLine, "");
                    }
                }
            }

            return cameraInfoDictionary;
        }

        private IEnumerable<ImageCommand> GetRtspImageUrls(StringDictionary cameraInfoDictionary)
        {
            return rtspImageUrlKeys.Where(rtspImageUrlKey => cameraInfoDictionary.ContainsKey(rtspImageUrlKey)).Select
            (
                rtspImageUrlKey => new ImageCommand("rtsp://"+ cameraInfoDictionary[rtspImageUrlKey],VideoFormats.JPEGoverRTSP)
            ).ToList();
        }

        private IEnumerable<ImageCommand> GetHttpImageUrls(StringDictionary cameraInfoDictionary)
        {
            return httpImageUrlKeys.Where(httpImageUrlKey => cameraInfoDictionary.ContainsKey(httpImageUrlKey)).Select
            (
                httpImageUrlKey => new ImageCommand("http://"+ cameraInfoDictionary[httpImageUrlKey],VideoFormats.JPEGoverTCP)
            ).ToList();
        }
    }
}
