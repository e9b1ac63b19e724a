#region

using Cameras.FrameGrabber;
using Cameras.FrameGrabber.States;
using FrameGrabberStateCore;
using StartingStates;
using StateChangeEvents;

#endregion

namespace IdleStates
{
    // /<sumary>
    //  The class which represents Idle state
    // </sumary> 
    internal sealed class IdleState :
        FrameGrabberStateBase
    {
        ///////////////////////////////////////////////////////////////////////
        //
        // -constructor- IdleState
        //
        ///<sumary>
        // Class constructor
        ///</sumary>
        public IdleState(IFrameGrabber frameGrabber)
        {
            // The grabber is kept so that StartCapture can hand it to the new Starting state and
            // then start it.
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
            return FrameGrabberState.Idle;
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
            // The move to Starting is raised first and the start call follows, the same order used
            // in the error and stopped states.
            RaiseStateTransition(
                new StateTransitionEventArgs(new StartingState(frameGrabber)));
            frameGrabber.StartCapture();
        }
    }
}
