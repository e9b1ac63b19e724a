using System;
using System.Collections.Generic;
using System.Linq;

namespace Cameras.FrameGrabber
{
    /// <summary>
    /// Reads the streams a device reports in its response; a chain of readers,
    /// each handing a response it cannot read (it fails on it or finds no stream URL in it) to its successor.
    /// </summary>
    public abstract class ResponseReader : IDisposable
    {
        /// <summary>
        /// The reader that gets a response this one cannot read
        /// </summary>
        private ResponseReader successor;

        /// <summary>
        /// Sets the reader that gets a response this one cannot read
        /// </summary>
        /// <param name="successor">The next reader, or null for the last one</param>
        public void SetSuccessor(ResponseReader successor)
        {
            this.successor = successor;
        }

        /// <summary>
        /// Reads the streams of a device's response
        /// </summary>
        /// <param name="brand">The device's brand</param>
        /// <param name="model">The device's model</param>
        /// <param name="response">Response from device</param>
        /// <returns>The streams, or null when no reader of the chain can read the response</returns>
        public IEnumerable<StreamInfo> ReadResponse(string brand, string model, string response)
        {
            try
            {
                var streams = ReadResponse(response);
                if (streams.Any(stream => !string.IsNullOrEmpty(stream.ImageUrl)))
                {
                    return streams;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is KeyNotFoundException)
            {
            }

            return successor == null ? null : successor.ReadResponse(brand, model, response);
        }

        /// <summary>
        /// Reads the streams of a response this reader knows
        /// </summary>
        /// <param name="response">Response from device</param>
        /// <returns>A set of streams</returns>
        protected abstract IEnumerable<StreamInfo> ReadResponse(string response);

        /// <summary>
        /// Releases the reader's resources
        /// </summary>
        public abstract void Dispose();
    }
}
