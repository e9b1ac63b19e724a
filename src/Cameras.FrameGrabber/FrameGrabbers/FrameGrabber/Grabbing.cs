/*
 * The state while capture is running: frames and audio samples pass through, stopping hands over
 * to the stopping state, and an error hands over to the grabbing-error state; any other call
 * throws via the base.
 */
using Cameras.FrameGrabber;
using Cameras.FrameGrabber.States;
using FrameGrabberStateCore;
using GrabbingErrorStates;
using StateChangeEvents;
using StoppingStates;

namespace GrabbingStates
{
    internal sealed class GrabbingState : FrameGrabberStateBase
    {
        public GrabbingState(IFrameGrabber frameGrabber)
        {
            this.frameGrabber = frameGrabber;
        }

        public override FrameGrabberState GetState()
        {
            return FrameGrabberState.Grabbing;
        }

        public override void StopCapture()
        {
            // The transition comes before the grabber is told to stop, so a GrabbingStopped raised
            // during the stop reaches the new state rather than this one, which does not override
            // HandleGrabbingStopped.
            RaiseStateTransition(new StateTransitionEventArgs(new StoppingState(frameGrabber)));
            frameGrabber.StopCapture();
        }

        public override void HandleFrameGrabbingError()
        { 
            RaiseStateTransition(new StateTransitionEventArgs(new GrabbingErrorState(frameGrabber)));
        }

        public override bool IsFrameGrabbingEnabled()
        {
            return true;
        }
        
        public override bool IsAudioSampleGrabbingEnabled()
        {
            return true;
        }
    }
}
