/*
 * Carries one decoded camera frame and its timestamp in seconds to NewFrameGrabbed handlers; only
 * this assembly can create it, and both values are fixed at construction.
 */
using System;
using System.Drawing;

namespace Cameras.FrameGrabber
{
    public sealed class NewFrameGrabbedEventArgs : EventArgs
    {
        private readonly Image frame;

        private readonly double timeStamp;

        internal NewFrameGrabbedEventArgs(Image frame, double timeStamp)
        {
            this.timeStamp = timeStamp;
            this.frame = frame;
        }

        public Image Frame
        {
            get { return frame; }
        }

        public double TimeStamp
        {
            get { return timeStamp; }
        }
    }
}
