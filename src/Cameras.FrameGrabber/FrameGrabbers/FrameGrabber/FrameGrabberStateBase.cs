/*
 * Base for the grabber's state objects: each state answers the capture commands and grabber
 * notifications that are legal in it. Every member a state does not override throws
 * InvalidOperationException naming the called method and the state's type. A state asks to be
 * replaced by raising a transition event that carries the next state. The handlers for that event
 * are added, removed and invoked under one private lock.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using Cameras.FrameGrabber;
using Cameras.FrameGrabber.States;
using StateChangeEvents;

namespace FrameGrabberStateCore
{
    internal abstract class FrameGrabberStateBase : IFrameGrabberMethods
    {
        private readonly object stateTransitionLocker;
        private EventHandler<StateTransitionEventArgs> stateTransition;
        
        /// <summary>
        /// Assigned by each derived state's constructor; the base never sets it.
        /// </summary>
        protected IFrameGrabber frameGrabber;

        protected FrameGrabberStateBase()
        {
            stateTransitionLocker = new object();
        }

        public abstract FrameGrabberState GetState();


        public virtual void StartCapture()
        {
            throw new InvalidOperationException(GetNotAvailableMessage());
        }

        public virtual void StopCapture()
        {
            throw new InvalidOperationException(GetNotAvailableMessage());
        }

        public virtual bool IsFrameGrabbingEnabled()
        {
            throw new InvalidOperationException(GetNotAvailableMessage());
        }

        public virtual bool IsAudioSampleGrabbingEnabled()
        {
            throw new InvalidOperationException(GetNotAvailableMessage());
        }

        public virtual void HandleGrabbingStopped()
        {
            throw new InvalidOperationException(GetNotAvailableMessage());
        }

        public virtual void HandleFrameGrabbingError()
        {
            throw new InvalidOperationException(GetNotAvailableMessage());
        }

        /// <summary>
        /// NoInlining keeps this method's own frame on the stack, so GetFrame(1) is the public
        /// member that threw. For example, StartCapture on GrabbingState gives "StartCapture not
        /// available in GrabbingStates.GrabbingState."
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetNotAvailableMessage()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0} not available in {1}.", new StackTrace().GetFrame(1).GetMethod().Name, GetType());
        }

        public void AddStateTransitionHandler(EventHandler<StateTransitionEventArgs> handler)
        {
            lock (stateTransitionLocker)
            {
                stateTransition += handler;
            }
        }

        public void RemoveStateTransitionHandler(EventHandler<StateTransitionEventArgs> handler)
        {
            lock (stateTransitionLocker)
            {
                stateTransition -= handler;
            }
        }

        /// <summary>
        /// Handlers run while the lock is held. Because the lock is reentrant, a handler on the
        /// same thread can still remove itself from this state, as the proxy does when it swaps
        /// states.
        /// </summary>
        protected virtual void RaiseStateTransition(StateTransitionEventArgs e)
        {
            lock (stateTransitionLocker)
            {
                if (stateTransition != null)
                    stateTransition(this, e);
            }
        }
    }
}
