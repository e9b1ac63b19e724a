#region

using Cameras.FrameGrabber;
using Cameras.FrameGrabber.States;
using FrameGrabberStateCore;
using StateChangeEvents;
using StoppedStates;

#endregion

namespace StoppingStates
{
    // /<sumary>
    //  The class which represents Stopping state
    // </sumary> 
    internal sealed class StoppingState :
            FrameGrabberStateBase
    {
        ///////////////////////////////////////////////////////////////////////
        //
        // -constructor- StoppingState
        //
        ///<sumary>
        // Class constructor
        ///</sumary>
        public StoppingState(IFrameGrabber frameGrabber)
        {
            // The StopCapture override here is empty, so a repeated stop request while a stop is
            // underway is ignored rather than starting another stop.
            this.frameGrabber = frameGrabber;
        }

        ///////////////////////////////////////////////////////////////////////
        //
        // -property- state : FrameGrabberState
        //
        ///<summary>
        // Gets state identifier
        ///</summary>
        public override FrameGrabberState GetState()
        {
            return FrameGrabberState.Stopping;
        }

        ///////////////////////////////////////////////////////////////////////
        //
        // -method- HandleGrabbingStopped : void
        //
        ///<summary>
        // Switch to stopped state
        ///</summary>
        public override void HandleGrabbingStopped()
        {
            // Only the grabber's stopped notification moves this state on to Stopped. The grabber
            // is not called again here.
            RaiseStateTransition(
                new StateTransitionEventArgs(new StoppedState(frameGrabber)));
        }

        ///////////////////////////////////////////////////////////////////////
        //
        // -method- StopCapture : void
        //
        ///<summary>
        // Stop video capture
        ///</summary>
        public override void StopCapture()
        {
        }

        ///////////////////////////////////////////////////////////////////////
        //
        // -method- IsFrameGrabbingEnabled : bool
        //
        ///<summary>
        // Frame grabbing is not enabled while stopping
        ///</summary>
        public override bool IsFrameGrabbingEnabled()
        {
            // Frames that still arrive after the stop was requested are not grabbed.
            return false;
        }

        ///////////////////////////////////////////////////////////////////////
        //
        // -method- IsAudioSampleGrabbingEnabled : bool
        //
        ///<summary>
        // Audio sample grabbing is not enabled while stopping
        ///</summary>
        public override bool IsAudioSampleGrabbingEnabled()
        {
            // Audio samples that still arrive during the stop are not grabbed either, just as with
            // frames.
            return false;
        }
    }
}
