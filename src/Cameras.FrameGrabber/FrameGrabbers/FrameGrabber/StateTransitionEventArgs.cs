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
    internal sealed class
        StateChangedEventArgs2 :
            EventArgs
    {
        private readonly FrameGrabberStateBase state;

        ///////////////////////////////////////////////////////////////////////
        //
        // -property- state : FrameGrabberStateBase
        //
        ///<summary>
        // frame grabber state
        ///</summary>
        public FrameGrabberStateBase
            State()
        {
            return state;
        }

        ///////////////////////////////////////////////////////////////////////
        //
        // -constructor- StateChangedEventArgs2
        //
        // /<summary>
        //  constructor
        // </summary>
        public StateChangedEventArgs2(FrameGrabberStateBase o)
        {
            state = o;
        }
    }
}
