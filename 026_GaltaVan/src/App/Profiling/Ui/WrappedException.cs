/*
 * Exception that pairs a message with its inner cause.
 */
using System;

namespace App.Profiling.Ui
{
	public class WrappedException : Exception
	{
		/// <summary>
		/// Internal, so only this assembly can create one.
		/// </summary>
		internal WrappedException(string message,Exception innerException):base(message,innerException)
		{
		}
	}
}
