/*
 * Throttles frame processing using call counts measured over one-second windows. Until the first
 * window closes, each call sleeps 40 ms and rejects its frame. After that, each window's count
 * sets a minimum gap between accepted frames, scaled by PreferredFrameRateLevel, and frames
 * arriving sooner are rejected. Live skips the gap check.
 */
using System;
using System.Threading;
using Cameras.FrameGrabber;

namespace ThrottledFrameRate
{
    /// <summary>
    /// Provides time interval search for optimal rate.
    /// Ideal to be used for IPCameras to save resources utilization (CPU, Memory, Network)..
    /// Checking available resources before processing is encouraged, but it is skipped for the
    /// sake of performance.
    /// </summary>
    class ThrottledFrameRateManager : IFrameRateManager
    {
        private DateTime m_lastUpdate;
        private DateTime? m_generalTimer;
        private int m_sleepForRate;
        /// <summary>
        /// Includes the current call, hence count - 1 at rollover and the restart at 1.
        /// </summary>
        private int m_currentCount;
        private int m_previousCount;
        /// <summary>
        /// Makes the next gap-checked call recompute m_sleepForRate once.
        /// </summary>
        private bool m_newArrived;
        /// <summary>
        /// volatile so reads on other threads see the latest value.
        /// </summary>
        private volatile bool m_isFrameRateCaliberated;

        /// <summary>
        /// Number of frames received during the last measured second.
        /// </summary>
        private int m_sleepingResolution;
        private int m_SleepingResolution
        {
            get { return m_sleepingResolution; }
            set { m_sleepingResolution = value; }
        }

        private double m_CurrentFrameRate;

        public double CurrentFrameRate
        {
            get { return m_CurrentFrameRate; }
            private set { m_CurrentFrameRate = value; }
        }

        public FrameRateLevel PreferredFrameRateLevel { get; set; }

        private void UpdateTimer()
        {
            if (m_generalTimer == null)
            {
                m_generalTimer= DateTime.Now;
            }
            else if (Math.Abs((DateTime.Now - m_generalTimer.Value).TotalMilliseconds) >= 1000)
            {
                // Example: 31 calls counted, the current one included, give a resolution of 30.
                // CurrentFrameRate takes the calls in that window not rejected by the gap check.
                m_SleepingResolution = (m_currentCount - 1);
                CurrentFrameRate = m_previousCount;
                IsFrameRateCaliberated = true;
                m_generalTimer = DateTime.Now;
                m_previousCount = 0;
                m_currentCount = 1;
                m_newArrived = true;
            }
        }

        public bool IsFrameRateCaliberated
        {
            get { return m_isFrameRateCaliberated; }
            private set { m_isFrameRateCaliberated = value; }
        }

        public bool ConfirmNewFrameProcessing()
        {
            m_currentCount++;
            UpdateTimer();
            
            if (!IsFrameRateCaliberated)
            {
                m_previousCount++;
                // Slows the caller while the first window is measured.
                Thread.Sleep(40);
                return false;
            }

            if (PreferredFrameRateLevel != FrameRateLevel.Live)
            {
                // Live does not involve sleeping, it is handled by Network or Process themselves.
                if (ShallReject())
                {
                    return false;
                }
                
                if (m_newArrived)
                {
                    // Fewer than 3 frames disables throttling. Otherwise, for resolution 30 and a
                    // level whose integer value is 2, 30/2 = 15 and 1000/15 = 66 ms, all in
                    // integer arithmetic.
                    if (m_SleepingResolution < 3)
                    {
                        m_sleepForRate = 0;
                    }
                    else
                    {
                        m_sleepForRate = 1000 / (m_SleepingResolution / (int)PreferredFrameRateLevel);
                    }
                    m_newArrived = false;
                }
            }
            
            m_previousCount++;
            // Only accepted frames move this, so the gap is measured from the last accepted frame.
            m_lastUpdate = DateTime.Now;
            return true;
        }
        
        public void Reset()
        {
            // The window timer keeps running, so calibration resumes when the current window
            // closes, with frames slept and rejected meanwhile.
            IsFrameRateCaliberated = false;
            m_previousCount = 0;
        }

        private bool ShallReject()
        {
            return calculateNewInterval() < m_sleepForRate; 
        }

        private double calculateNewInterval()
        {
            return Math.Abs((DateTime.Now - m_lastUpdate).TotalMilliseconds);
        }
    }
}
