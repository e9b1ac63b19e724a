/*
 * Describes the bit depth, sample rate and channel count of audio.
 */
namespace Cameras.FrameGrabber
{
    public struct AudioFormat
    {
        public int BitsPerSample { get; set; }

        public int SampleRate { get; set; }

        public int Channels { get; set; }
    }
}
