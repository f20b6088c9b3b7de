using System;
using System.Configuration;

namespace NetMemProfilerBase.Configuration {
	/// <summary>
	/// Exception raised when the profiler configuration cannot be read.
	/// </summary>
	public class ProfilerConfigurationException: Exception {
    internal static char[] SeparatorChars;

		/// <summary>
		/// Internal, so only this assembly creates it; the cause stays as InnerException.
		/// </summary>
		internal ProfilerConfigurationException(string message, Exception innerException): base(message, innerException) {
		}
	}
}
