using System;
using System.Collections.Generic;
using System.Threading;
using Cameras.FrameGrabber.States;
using Xunit;

namespace Cameras.FrameGrabber.Tests
{
	/// <summary>
	/// The stateful grabber of Factory.CreateStatefulFrameGrabber and the states its StateChanged reports.
	/// </summary>
	public class StatefulGrabberTests
	{
		[Theory]
		[InlineData(Support.Password, "Starting Grabbing Stopping Stopped")]
		[InlineData("wrong", "Starting GrabbingError")]
		public void StateChangedFollowsTheGrab(string password, string states)
		{
			using (Support.StartCamera(out int port))
			using (IStatefulFrameGrabber grabber = Factory.Instance.CreateStatefulFrameGrabber(Support.Settings("Generic", "MjpegCamera", port, password)))
			{
				var seen = new List<FrameGrabberState>();
				var done = new ManualResetEvent(false);
				var stopped = new ManualResetEvent(false);
				grabber.PreferredFrameRateLevel = FrameRateLevel.Live;
				grabber.StateChanged += (sender, e) =>
				{
					// The list is locked here and again when it is read at the end, because
					// handlers can run off the test thread.
					lock (seen)
					{
						seen.Add(e.NewState);
					}
				};
				grabber.NewFrameGrabbed += (sender, e) => done.Set();
				grabber.FrameGrabbingError += (sender, e) => done.Set();
				grabber.GrabbingStopped += (sender, e) => stopped.Set();
				Assert.Equal(FrameGrabberState.Idle, grabber.State);

				grabber.StartCapture();
				Assert.True(done.WaitOne(20000));
				// With the wrong password the grab ends in GrabbingError with nothing to stop, so
				// that expected sequence has no Stopping or Stopped.
				if (grabber.State != FrameGrabberState.GrabbingError)
				{
					grabber.StopCapture();
					Assert.True(stopped.WaitOne(10000));
				}

				lock (seen)
				{
					Assert.Equal(states, string.Join(" ", seen));
				}
			}
		}
	}
}
