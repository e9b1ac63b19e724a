#region

using Cameras.FrameGrabber;
using Cameras.FrameGrabber.States;
using FrameGrabberStateCore;
using GrabbingErrorStates;
using GrabbingStates;
using StateChangeEvents;
using StoppedStates;
using StoppingStates;

#endregion

namespace StartingStates
{
    // /<sumary>
    //  The class which represents Starting state
    // </sumary> 
    internal sealed class StartingState :
            FrameGrabberStateBase
    {
        ///////////////////////////////////////////////////////////////////////
        //
        // -constructor- StartingState
        //
        ///<sumary>
        // Class constructor
        ///</sumary>
        public StartingState(IFrameGrabber frameGrabber)
        {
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
            return FrameGrabberState.Starting;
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
            // Stopping is announced first and the grabber is stopped afterwards, as in the
            // Grabbing state.
            RaiseStateTransition(
                new StateTransitionEventArgs(new StoppingState(frameGrabber)));
            frameGrabber.StopCapture();
        }

        ///////////////////////////////////////////////////////////////////////
        //
        // -method- HandleFrameGrabbingError : void
        //
        ///<summary>
        // Switch to grabbing error state
        ///</summary>
        public override void HandleFrameGrabbingError()
        {
            RaiseStateTransition(
                new StateTransitionEventArgs(new GrabbingErrorState(frameGrabber)));
        }

        ///////////////////////////////////////////////////////////////////////
        //
        // -method- IsFrameGrabbingEnabled : bool
        //
        ///<summary>
        // Switch to grabbing state
        ///</summary>
        public override bool IsFrameGrabbingEnabled()
        {
            // Querying frame grabbing is what moves Starting to Grabbing. The first query raises
            // the transition and still answers true.
            RaiseStateTransition(
                new StateTransitionEventArgs(new GrabbingState(frameGrabber)));

            return true;
        }

        ///////////////////////////////////////////////////////////////////////
        //
        // -method- IsAudioSampleGrabbingEnabled : bool
        //
        ///<summary>
        // Switch to grabbing state
        ///</summary>
        public override bool IsAudioSampleGrabbingEnabled()
        {
            // Audio works the same way: the first audio query also promotes the state to Grabbing.
            RaiseStateTransition(
                new StateTransitionEventArgs(new GrabbingState(frameGrabber)));

            return true;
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
            // Capture may end before any frame or sample was queried. In that case this goes
            // straight to Stopped and never passes through Stopping.
            RaiseStateTransition(
                new StateTransitionEventArgs(new StoppedState(frameGrabber)));
        }
    }
}
