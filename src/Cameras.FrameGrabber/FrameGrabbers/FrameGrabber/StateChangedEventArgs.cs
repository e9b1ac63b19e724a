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
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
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
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public StateChangedEventArgs2(FrameGrabberStateBase o)
        {
            state = o;
        }
    }
}
