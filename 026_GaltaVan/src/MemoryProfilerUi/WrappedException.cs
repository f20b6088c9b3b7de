/*
 * Exception type pairing a message with the exception it wraps.
 */
using System;

namespace MemoryProfilerUi
{
	public class WrappedException : Exception
	{
		/// <summary>
		/// Internal, so only code in this assembly can create one.
		/// </summary>
		internal WrappedException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
