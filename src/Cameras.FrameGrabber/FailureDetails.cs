namespace Cameras.FrameGrabber
{
	using Cameras.Settings;

	/// <summary>
	/// Describes why a capture failed.
	/// </summary>
	public struct FailureDetails
	{
		/// <summary>
		/// Backing field for the failure reason property.
		/// </summary>
		private CaptureFailureReason failureReason;

		/// <summary>
		/// Backing field for the description property.
		/// </summary>
		private string description;

		/// <summary>
		/// Initializes a new instance of the <see cref="FailureDetails"/> struct.
		/// </summary>
		/// <param name="reason">
		/// The reason.
		/// </param>
		/// <param name="description">
		/// The description.
		/// </param>
		public FailureDetails(CaptureFailureReason reason, string description)
			: this()
		{
			// Setting through properties compiles only because this() has already zeroed both
			// fields; without it, the struct definite-assignment rules reject this.
			this.Reason = reason;
			this.Description = description;
		}

		/// <summary>
		/// Gets the reason.
		/// </summary>
		public CaptureFailureReason Reason
		{
			get
			{
				return this.failureReason;
			}

			private set
			{
				this.failureReason = value;
			}
		}

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		public string Description
		{
			get
			{
				return this.description;
			}

			// Because this is a struct, setting this on a copy leaves the original unchanged.
			set
			{
				this.description = value;
			}
		}
	}
}
