/*
 * Receives raw frame buffers from a DirectShow sample grabber, turns each accepted one into an
 * upright 24-bit Bitmap and raises NewFrameGrabbed with it and its sample time. Before a buffer is
 * decoded, the frame-rate manager built in the constructor decides whether to take it. The
 * preferred-level and current-rate members read and write that same manager. SetFrameSize must be
 * called with the stream's dimensions before buffers arrive, since BufferCB takes width and height
 * only from it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Cameras.FrameGrabber;
using DirectShowLib;

namespace FrameGrabbing
{
    internal sealed class SampleGrabberCallback : ISampleGrabberCB
    {
        private readonly IFrameRateManager frameRateManager;
        
        private event EventHandler<NewFrameGrabbedEventArgs> NewFrameGrabbed;

        public void AddFrameGrabbedHandler(EventHandler<NewFrameGrabbedEventArgs> handler)
        {
            NewFrameGrabbed += handler;
        }

        public void RemoveFrameGrabbedHandler(EventHandler<NewFrameGrabbedEventArgs> handler)
        {
            NewFrameGrabbed -= handler;
        }

        private void OnNewFrameGrabbed(Image frame, double sampleTime)
        {
            // The delegate is read once, so an unsubscribe between the null check and the call
            // cannot leave it null.
            EventHandler<NewFrameGrabbedEventArgs> handler = NewFrameGrabbed;
            if (handler != null)
                handler(this, new NewFrameGrabbedEventArgs(frame, sampleTime));
        }
        
        public FrameRateLevel GetPreferredFrameRateLevel()
        {
            return frameRateManager.PreferredFrameRateLevel;
        }

        public void SetPreferredFrameRateLevel(FrameRateLevel level)
        {
            frameRateManager.PreferredFrameRateLevel = level;
        }

        public double GetCurrentFrameRate()
        {
            return frameRateManager.CurrentFrameRate;
        }

        private Size FrameSize { get; set; }

        public void SetFrameSize(Size frameSize)
        {
            FrameSize = frameSize;
        }

        /// <summary>
        /// Samples delivered this way are ignored; only BufferCB produces frames.
        /// </summary>
        public int SampleCB(double sampleTime, IMediaSample sample)
        {
            return 0;
        }

        public int BufferCB(double sampleTime, IntPtr tempBuff, int bufferLen)
        {
            // A null or empty buffer is skipped; returning 0 reports success to DirectShow either
            // way.
            if (tempBuff == IntPtr.Zero || bufferLen == 0)
            {
                return 0;
            }

            // When the manager declines, the frame is skipped before any bitmap is built or event
            // raised.
            if (!frameRateManager.ConfirmNewFrameProcessing())
            {
                return 0;
            }

            // Three bytes per pixel with no row padding: a 640-pixel-wide frame gives a stride of
            // 1920 bytes.
            int stride = FrameSize.Width * 3;
            Bitmap sourceBitmap = new Bitmap(FrameSize.Width, FrameSize.Height, stride,  PixelFormat.Format24bppRgb, tempBuff);
            // Rotating 180 degrees and flipping horizontally amounts to a vertical flip, which
            // turns DirectShow's bottom-up RGB rows upright.
            sourceBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);

            OnNewFrameGrabbed(sourceBitmap, sampleTime);

            return 0;
        }

        public SampleGrabberCallback()
        {
            frameRateManager = FrameRateManagerFactory.CreateFrameRateManager();
        }
    }
}
