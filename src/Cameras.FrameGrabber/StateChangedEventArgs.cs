/*
 * Carries the state the grabber has just entered to StateChanged subscribers; it is built only
 * inside this assembly and cannot change afterwards.
 */
using System;
using Cameras.FrameGrabber.States;

namespace Cameras.FrameGrabber
{
    public sealed class StateChangedEventArgs : EventArgs
    {
        private readonly FrameGrabberState newState;

        public FrameGrabberState NewState
        {
            get { return newState; }
        }

        internal StateChangedEventArgs(FrameGrabberState newState)
        {
            this.newState = newState;
        }
    }
}
