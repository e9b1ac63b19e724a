namespace Cameras.FrameGrabber
{
	using System;
	using CameraCaptureBridge;
	using Cameras.Settings;
	using FrameGrabberFactories;
	using StatefulFrameGrabbers;

	/// <summary>
	/// The factory.
	/// </summary>
	public sealed class Factory : IFrameGrabberFactory
	{
		/// <summary>
		/// The instance is lazy-initialized.
		/// </summary>
		private static readonly Lazy<Factory> SingletonFactory = new Lazy<Factory>(() => new Factory());

		/// <summary>
		/// Prevents a default instance of the <see cref="Factory"/> class from being created.
		/// </summary>
		private Factory()
		{
		}

		/// <summary>
		/// Gets the instance.
		/// </summary>
		public static Factory Instance
		{
			get
			{
				// Lazy's default mode is thread-safe, so concurrent first reads still produce a
				// single factory.
				return SingletonFactory.Value;
			}
		}

		/// <summary>
		/// The create frame grabber.
		/// </summary>
		/// <param name="captureSettings">
		/// The capture settings.
		/// </param>
		/// <returns>
		/// The <see cref="IFrameGrabber"/>.
		/// </returns>
		public IFrameGrabber CreateFrameGrabber(ICameraCaptureSettings captureSettings)
		{
			// Each call creates a new grabber. Nothing is cached, so the caller owns the result.
			return new CameraFrameGrabber(captureSettings);
		}

		/// <summary>
		/// The create stateful frame grabber.
		/// </summary>
		/// <param name="captureSettings">
		/// The capture settings.
		/// </param>
		/// <returns>
		/// The <see cref="IStatefulFrameGrabber"/>.
		/// </returns>
		public IStatefulFrameGrabber CreateStatefulFrameGrabber(ICameraCaptureSettings captureSettings)
		{
			// The proxy wraps its own new grabber, never one returned by CreateFrameGrabber.
			return new StatefulFrameGrabberProxy(new CameraFrameGrabber(captureSettings));
		}
	}
}
