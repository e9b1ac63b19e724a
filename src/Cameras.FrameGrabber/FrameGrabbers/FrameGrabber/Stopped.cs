#region

using System.Runtime.CompilerServices;
using Cameras.FrameGrabber;
using Cameras.FrameGrabber.States;
using FrameGrabberStateCore;
using StartingStates;
using StateChangeEvents;

#endregion

namespace StoppedStates
{
    #region

    #endregion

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
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StoppedState(IFrameGrabber o)
        {
            frameGrabber = o;
        }

        ///////////////////////////////////////////////////////////////////////
        //
        // -property- state : FrameGrabberState
        //
        ///<summary>
        // Gets state identifier
        ///</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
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
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void StartCapture()
        {
            RaiseStateTransition(
                new StateChangedEventArgs2(new StartingState(frameGrabber)));
            frameGrabber.StartCapture();
        }

        ///////////////////////////////////////////////////////////////////////
        //
        // -method- StopCapture : void
        //
        ///<summary>
        // Stop video capture
        ///</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void StopCapture()
        {
        }
    }
}
