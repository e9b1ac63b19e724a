#region

using Cameras.FrameGrabber;
using Cameras.FrameGrabber.States;
using FrameGrabberStateCore;
using StartingStates;
using StateChangeEvents;

#endregion

namespace GrabbingErrorStates
{
    // /<sumary>
    //  The class which represents grabbing error state
    // </sumary> 
    internal sealed class GrabbingErrorState :
            FrameGrabberStateBase
    {
        ///////////////////////////////////////////////////////////////////////
        //
        // -constructor- GrabbingErrorState
        //
        ///<sumary>
        // Class constructor
        ///</sumary>
        public GrabbingErrorState(IFrameGrabber frameGrabber)
        {
            // The grabber is kept so StartCapture can retry after the error; recovery goes through
            // the Starting state, the same path used from Idle and Stopped.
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
            return FrameGrabberState.GrabbingError;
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
            // The Starting state is announced before the grabber is asked to start. Keep this
            // order when making changes.
            RaiseStateTransition(
                new StateTransitionEventArgs(new StartingState(frameGrabber)));
            frameGrabber.StartCapture();
        }
    }
}
