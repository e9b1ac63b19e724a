using System;

namespace Cameras.FrameGrabber
{
    /// <summary>
    /// Provides data for the <b>NewAudioSampleArrived</b> event.
    /// </summary>
    public sealed class NewAudioSampleGrabbedEventArgs : EventArgs
    {
        /// <summary>
        /// The native audio sample.
        /// </summary>
        public byte[] AudioSample
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes an instance of the class.
        /// </summary>
        /// <param name="audioSample">The native audio sample.</param>
        public NewAudioSampleGrabbedEventArgs(byte[] audioSample)
        {
            // The array is kept as given, not copied, so later changes by its owner show through
            // to every handler.
            AudioSample = audioSample;
        }
    }
}
