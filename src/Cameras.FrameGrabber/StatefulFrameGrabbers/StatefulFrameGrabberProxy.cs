/*
 * Wraps an IFrameGrabber so that its behaviour depends on a current state object, which starts as
 * the idle state. Start and stop requests go to the state, and the grabber's error and stopped
 * notifications are passed to the state first and then re-raised. Frames and audio samples are
 * re-raised only if the state enables them. A state replaces itself by raising a transition event;
 * OnStateChanged then swaps stateContext, moves its subscription to the new state, and raises
 * StateChanged when the reported state differs. Settings, frame rate and audio format go straight
 * to the grabber, and Dispose unhooks everything and disposes it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Cameras.FrameGrabber;
using Cameras.FrameGrabber.States;
using Cameras.Settings;
using FrameGrabberStateCore;
using IdleStates;
using StateChangeEvents;

namespace StatefulFrameGrabbers
{
    internal sealed class StatefulFrameGrabberProxy : IStatefulFrameGrabber
    {
        /// <summary>
        /// The current state. It changes only in OnStateChanged, and the proxy is subscribed to
        /// this object's transitions alone.
        /// </summary>
        private FrameGrabberStateBase stateContext;
        private IFrameGrabber frameGrabber;
        /// <summary>
        /// Guards StateChanged subscriptions and raising; unlike the other lockers, it is created
        /// in the constructor.
        /// </summary>
        readonly object stateChangedLocker;

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "P/Invoke of Directshow is fast, we can give it do to its work.")]
        public StatefulFrameGrabberProxy(IFrameGrabber frameGrabber)
        {
            stateChangedLocker = new object();

            this.frameGrabber = frameGrabber;
            
            // The initial state must exist before Initialize, which subscribes to its transitions.
            stateContext = new IdleState(this.frameGrabber);
            
            Initialize();
        }


        public ICameraCaptureSettings Settings
        {
            // Settings and the other pass-through members reach the grabber whatever the current
            // state is.
            get { return frameGrabber.Settings; }
            set { frameGrabber.Settings = value; }
        }

        public double FrameRate
        {
            get { return frameGrabber.FrameRate; }
        }

        public FrameRateLevel PreferredFrameRateLevel
        {
            get { return frameGrabber.PreferredFrameRateLevel; }
            set { frameGrabber.PreferredFrameRateLevel = value; }
        }

        public FrameGrabberState State
        {
            get { return stateContext.GetState(); } 
        }

        public AudioFormat AudioFormat
        {
            get { return frameGrabber.AudioFormat; }
        }

        public void StartCapture()
        {
            // The state decides; one that does not override StartCapture throws
            // InvalidOperationException, as GrabbingState does.
            stateContext.StartCapture();
        }

        public void StopCapture()
        {
            // From GrabbingState, this switches to the stopping state synchronously through
            // OnStateChanged and then stops the grabber.
            stateContext.StopCapture();
        }


        /// <summary>
        /// Hooks the grabber's four notifications and the current state's transitions; Uninitialize
        /// undoes each of these.
        /// </summary>
        private void Initialize()
        {
            frameGrabber.FrameGrabbingError += frameGrabber_FrameGrabbingError;
            frameGrabber.NewFrameGrabbed += frameGrabber_NewFrameGrabbed;
            frameGrabber.NewAudioSampleGrabbed += frameGrabber_NewAudioSampleGrabbed;
            frameGrabber.GrabbingStopped += frameGrabber_GrabbingStopped;

            stateContext.AddStateTransitionHandler(OnStateChanged);
        }

        private void Uninitialize()
        {
            frameGrabber.FrameGrabbingError -= frameGrabber_FrameGrabbingError;
            frameGrabber.NewFrameGrabbed -= frameGrabber_NewFrameGrabbed;
            frameGrabber.NewAudioSampleGrabbed -= frameGrabber_NewAudioSampleGrabbed;
            frameGrabber.GrabbingStopped -= frameGrabber_GrabbingStopped;
            
            stateContext.RemoveStateTransitionHandler(OnStateChanged);
        }

        /// <summary>
        /// Runs inside the old state's RaiseStateTransition and under its lock, so the swap
        /// finishes before that call returns.
        /// </summary>
        private void OnStateChanged(object sender, StateTransitionEventArgs e)
        {
            // Read before the swap, for the comparison below.
            FrameGrabberState oldState = stateContext.GetState();

            // Unsubscribing means transitions raised later by the old object no longer reach the
            // proxy.
            stateContext.RemoveStateTransitionHandler(OnStateChanged);
            
            stateContext = e.State();
            
            stateContext.AddStateTransitionHandler(OnStateChanged);

            // Swapping to a new state object that reports the same FrameGrabberState updates
            // stateContext but raises no StateChanged.
            if (oldState.Equals(stateContext.GetState()))
                return;

            // The single-argument overload is the private raiser, not this handler.
            this.OnStateChanged(new StateChangedEventArgs(stateContext.GetState()));
        }

        private void frameGrabber_GrabbingStopped(object sender, EventArgs e)
        {
            // The state reacts first, so subscribers see GrabbingStopped only after any transition
            // it makes. A state that does not override HandleGrabbingStopped throws here, and the
            // event is not re-raised.
            stateContext.HandleGrabbingStopped();
            OnGrabbingStopped(e);
        }

        private void frameGrabber_NewFrameGrabbed(object sender, NewFrameGrabbedEventArgs e)
        {
            // Frames are dropped unless the state enables them; GrabbingState always does, and a
            // state without an override throws.
            if (stateContext.IsFrameGrabbingEnabled())
                OnNewFrameGrabbed(e);
        }

        private void frameGrabber_NewAudioSampleGrabbed(object sender, NewAudioSampleGrabbedEventArgs e)
        {
            if (stateContext.IsAudioSampleGrabbingEnabled())
                OnNewAudioSampleGrabbed(e);
        }

        private void frameGrabber_FrameGrabbingError(object sender, FrameGrabbingErrorEventArgs e)
        {
            // In GrabbingState this first moves to the grabbing-error state, so FrameGrabbingError
            // subscribers already see the new State.
            stateContext.HandleFrameGrabbingError();
            OnFrameGrabbingError(e);
        }

        #region IFrameGrabber

        #region IDisposable Members
        // Track whether Dispose has been called.
        private bool disposed = false;

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        /// <param name="disposing"></param>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "P/Invoke of Directshow is fast, we can give it do to its work.")]
        private void Dispose(bool disposing)
        {
            // Second and later calls do nothing.
            if (this.disposed)
            {
                return;
            }

            // If disposing equals false, the method has been called by the
            // runtime from inside the object finalizer and this method
            // should never reference other objects.
            if (!disposing)
            {
                return;
            }
            // Set before cleanup, so any later Dispose returns at the check above.
            this.disposed = true;

            // If disposing equals true, detach from and dispose the frame grabber.
            if (frameGrabber != null)
            {
                // Handlers are removed before the grabber is disposed, so nothing it raises from
                // then on reaches this proxy; the current state loses its subscription too.
                Uninitialize();
                frameGrabber.Dispose();
                frameGrabber = null;
            }
        }

        #endregion

        #region IFrameGrabber Events

        private readonly object frameGrabbingErrorLocker = new object();

        private EventHandler<FrameGrabbingErrorEventArgs> frameGrabbingError;
        /// <summary>
        /// The explicit accessors add and remove under the same lock that OnFrameGrabbingError
        /// holds while raising, so the subscriber list cannot change mid-raise from another thread.
        /// </summary>
        public event EventHandler<FrameGrabbingErrorEventArgs> FrameGrabbingError
        {
            add
            {
                lock (frameGrabbingErrorLocker)
                {
                    frameGrabbingError += value;
                }
            }
            remove
            {
                lock (frameGrabbingErrorLocker)
                {
                    frameGrabbingError -= value;
                }
            }
        }

        private readonly object grabbingStoppedLocker = new object();

        private EventHandler grabbingStopped;
        public event EventHandler GrabbingStopped
        {
            add
            {
                lock (grabbingStoppedLocker)
                {
                    grabbingStopped += value;
                }
            }
            remove
            {
                lock (grabbingStoppedLocker)
                {
                    grabbingStopped -= value;
                }
            }
        }

        #endregion
        

        #region IStatefulFrameGrabber Events

        /// <summary>
        /// A field-like event that backs StateChanged, whose accessors wrap it in
        /// stateChangedLocker.
        /// </summary>
        private event EventHandler<StateChangedEventArgs> stateChanged;
        public event EventHandler<StateChangedEventArgs> StateChanged
        {
            add
            {
                lock (stateChangedLocker)
                {
                    stateChanged += value;
                }
            }
            remove
            {
                lock (stateChangedLocker)
                {
                    stateChanged -= value;
                }
            }
        }

        #endregion

        #region IFrameGrabber Events

        private readonly object newFrameGrabbedLocker = new object();
        
        private EventHandler<NewFrameGrabbedEventArgs> newFrameGrabbed;
        public event EventHandler<NewFrameGrabbedEventArgs> NewFrameGrabbed
        {
            add
            {
                lock (newFrameGrabbedLocker)
                {
                    newFrameGrabbed += value;
                }
            }
            remove
            {
                lock (newFrameGrabbedLocker)
                {
                    newFrameGrabbed -= value;
                }
            }
        }

        private readonly object newAudioSampleGrabbedLocker = new object();
        
        private EventHandler<NewAudioSampleGrabbedEventArgs> newAudioSampleGrabbed;
        public event EventHandler<NewAudioSampleGrabbedEventArgs> NewAudioSampleGrabbed
        {
            add
            {
                lock (newAudioSampleGrabbedLocker)
                {
                    newAudioSampleGrabbed += value;
                }
            }
            remove
            {
                lock (newAudioSampleGrabbedLocker)
                {
                    newAudioSampleGrabbed -= value;
                }
            }
        }

        #endregion

        #region Event Calls

        /// <summary>
        /// Handlers run while the lock is held. Subscribing or unsubscribing from another thread
        /// waits until they return, while the same thread may still do so because the lock is
        /// reentrant.
        /// </summary>
        private void OnFrameGrabbingError(FrameGrabbingErrorEventArgs args)
        {
            lock (frameGrabbingErrorLocker)
            {
                if (frameGrabbingError != null)
                    frameGrabbingError(this, args);
            }
        }

        private void OnGrabbingStopped(EventArgs e)
        {
            lock (grabbingStoppedLocker)
            {
                if (grabbingStopped != null)
                    grabbingStopped(this, e);
            }
        }

        private void OnStateChanged(StateChangedEventArgs args)
        {
            lock (stateChangedLocker)
            {
                if (stateChanged != null)
                    stateChanged(this, args);
            }
        }
        
        /// <summary>
        /// Each event has its own lock, so a slow frame handler holds up only frame subscriptions,
        /// not audio, error, stopped or state events.
        /// </summary>
        private void OnNewFrameGrabbed(NewFrameGrabbedEventArgs args)
        {
            lock (newFrameGrabbedLocker)
            {
                if (newFrameGrabbed != null)
                    newFrameGrabbed(this, args);
            }
        }

        private void OnNewAudioSampleGrabbed(NewAudioSampleGrabbedEventArgs args)
        {
            lock (newAudioSampleGrabbedLocker)
            {
                if (newAudioSampleGrabbed != null)
                    newAudioSampleGrabbed(this, args);
            }
        }
        
        #endregion

        #endregion
    }
}
