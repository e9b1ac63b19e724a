#region

using Cameras.FrameGrabber;
using Cameras.FrameGrabber.States;
using FrameGrabberStateCore;
using StartingStates;
using StateChangeEvents;

#endregion

namespace StoppedStates
{
    // /<sumary>
    //  The class which represents Stopped state
    // </sumary> 
    internal sealed class StoppedState :
            FrameGrabberStateBase
    {
        ///////////////////////////////////////////////////////////////////////
        //
        // -constructor- StoppedState
        //
        ///<sumary>
        // Class constructor
        ///</sumary>
        public StoppedState(IFrameGrabber frameGrabber)
        {
            // The StopCapture override here is empty, so a stop request while already stopped
            // changes nothing and raises no transition.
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
            return FrameGrabberState.Stopped;
        }

        ///////////////////////////////////////////////////////////////////////
        //
        // -method- StartCapture : void
        //
        ///<summary>
        // Start video capture
        ///</summary>
        public override void StartCapture()
        {
            // Restarting from Stopped follows the same order as from Idle: announce the Starting
            // state, then start the grabber.
            RaiseStateTransition(
                new StateTransitionEventArgs(new StartingState(frameGrabber)));
            frameGrabber.StartCapture();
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
    }
}
