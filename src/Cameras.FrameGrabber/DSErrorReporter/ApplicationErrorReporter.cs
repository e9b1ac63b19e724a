using System;
using System.Diagnostics;

namespace DSErrorReporter
{
	/// <summary>
	/// Writes the library's error reports to the log, through <see cref="Trace"/>.
	/// </summary>
	internal sealed class ApplicationErrorReporter
	{
		/// <summary>
		/// The instance is lazy-initialized.
		/// </summary>
		private static readonly Lazy<ApplicationErrorReporter> Instance = new Lazy<ApplicationErrorReporter>(() => new ApplicationErrorReporter());

		/// <summary>
		/// Gets the instance.
		/// </summary>
		public static ApplicationErrorReporter GetInstance()
		{
			// Lazy's default mode is thread-safe, so all callers share one reporter.
			return Instance.Value;
		}

		/// <summary>
		/// Writes an entry in the log.
		/// </summary>
		/// <param name="title">The entry's title.</param>
		/// <param name="message">The entry's text.</param>
		public void WriteInLog(string title, string message)
		{
			// Output reaches only the configured trace listeners, formatted as "title: message".
			Trace.TraceError("{0}: {1}", title, message);
		}
	}
}
