#region

using System;
using FrameGrabberStateCore;

#endregion

namespace StateChangeEvents
{
    ///////////////////////////////////////////////////////////////////////////
    //
    // /<summary>
    //  State change event arguments
    // </summary>
    internal sealed class StateTransitionEventArgs : EventArgs
    {
        /// <summary>
        /// This is the state to switch to, built by the sender before raising. It is read-only, so
        /// every listener receives the same instance.
        /// </summary>
        private readonly FrameGrabberStateBase state;

        ///////////////////////////////////////////////////////////////////////
        //
        // -property- state : FrameGrabberStateBase
        //
        ///<summary>
        // frame grabber state
        ///</summary>
        public FrameGrabberStateBase State()
        {
            // Returns the new state, not the one being left.
            return state;
        }

        ///////////////////////////////////////////////////////////////////////
        //
        // -constructor- StateTransitionEventArgs
        //
        // /<summary>
        //  constructor
        // </summary>
        public StateTransitionEventArgs(FrameGrabberStateBase state)
        {
            this.state = state;
        }
    }
}
