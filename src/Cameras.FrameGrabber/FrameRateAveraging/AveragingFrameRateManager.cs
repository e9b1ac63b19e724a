/*
 * Decides frame by frame whether a camera frame should be processed, smoothing irregular arrival
 * times. The first call starts a stopwatch and accepts its frame. Each later call turns the gap
 * since the previous call into a rate and queues it. It accepts the frame only once the time
 * gathered since the last accepted frame reaches the interval implied by the averaged rate.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using Cameras.FrameGrabber;

namespace FrameRateAveraging
{
    /// <summary>
    /// PWCCam can generate images in random frame rate.
    /// This Manager measures the frame rate of each incoming frame (i.e measured frame rate could be 30,31,..),
    /// then estimates the average over the latest frames, which smooths the fluctuating image frame rates.
    /// </summary>
    sealed internal class AveragingFrameRateManager : IFrameRateManager
    {
        private readonly Queue m_frameRateElements;
        private Stopwatch m_Timer;
        private long m_currentTimeMilliSec = 0;  //in milliseconds
        /// <summary>
        /// Gap before the last accepted frame plus every later gap, rejected ones included.
        /// </summary>
        private long m_accumulative;
        public double CurrentFrameRate
        {
            get
            {
                if (m_frameRateElements.Count <= 0)
                {
                    return 0;
                }
                object[] objects = m_frameRateElements.ToArray();
                // Example: rates 20, 25 and 30 average 25; under Medium the weight 2 gives 12.5.
                return objects.Average(o => Convert.ToDouble(o))/getFrameWeight();
            }
        }

        public FrameRateLevel PreferredFrameRateLevel { get; set; }

        public bool IsFrameRateCaliberated { get { return m_frameRateElements.Count > 0; } }

        public bool ConfirmNewFrameProcessing()
        {
            if (m_Timer == null)
            {
                m_Timer = new Stopwatch();
                m_Timer.Start();
            }
            else
            {
                measure();
                if (!isFrameRatePointReady())
                {
                    // Restarting here keeps each measured gap as the time between consecutive
                    // calls.
                    m_Timer.Restart();
                    return false;
                }
            }

            m_accumulative = m_currentTimeMilliSec;
            m_Timer.Restart();

            return true;
        }

        private void measure()
        {
            m_currentTimeMilliSec = m_Timer.ElapsedMilliseconds; // generates fluctuating frame rate if used directly.

            // Gaps under 30 ms count as 30 ms, capping each recorded rate near 33.3; a 50 ms gap
            // records 20.
            if (m_currentTimeMilliSec < 30)
            {
                m_frameRateElements.Enqueue(1000 / 30.0);
            }
            else
            {
                m_frameRateElements.Enqueue((1000.0 / m_currentTimeMilliSec));
            }

            //Always keep the last 9 frames.
            if (m_frameRateElements.Count >= 10)
            {// Dequeue unnecessary elements to release used memory
                m_frameRateElements.Dequeue();
            }
        }

        private bool isFrameRatePointReady()
        {
            double averageFrameRate;

            if (m_frameRateElements.Count != 0)
            {
                object[] objects = m_frameRateElements.ToArray();
                averageFrameRate = objects.Average(o => Convert.ToDouble(o)) / getFrameWeight();
            }
            else
            {
                averageFrameRate = -1;
            }

            // An average of 20 at weight 1 gives 1000/20 - 1000/300 = 46.67 ms; Medium divides it
            // to 10, giving 96.67 ms.
            double intervalInMS = 1000 / averageFrameRate - 1000.0 / 300;
            m_accumulative += m_currentTimeMilliSec;

            // Ready when no average exists, marked by -1, or when the accumulated gaps exceed the
            // target.
            return (Math.Abs(averageFrameRate - -1) < Double.Epsilon) || (m_accumulative > intervalInMS);
        }

        private double getFrameWeight()
        {
            switch (PreferredFrameRateLevel)
            {
                case FrameRateLevel.Medium: return 2;
                case FrameRateLevel.Low: return 4;
            }
            return 1;
        }

        public AveragingFrameRateManager()
        {
            m_frameRateElements = Queue.Synchronized(new Queue());
        }

        public void Reset()
        {
            m_frameRateElements.Clear();
            // A null timer makes the next call accept its frame and restart measuring.
            m_Timer = null;
            m_currentTimeMilliSec = 0;
            m_accumulative = 0;
        }
    }
}
