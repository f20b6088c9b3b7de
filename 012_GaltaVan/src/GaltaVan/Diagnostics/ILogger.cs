/*
 * Declares the logging contract: five severity levels, each with a message-only method and a
 * message-plus-exception method, and one read-only flag per level that reports whether that level
 * is currently enabled.
 */
using System;

namespace GaltaVan.Diagnostics
{
	// Non-generic interface
	public interface ILogger
	{
		#region Simple Logging Methods

		void  Debug(string message, Exception t);
		void  Debug(string message);
		void  Info(string message, Exception t);
		void  Info(string message);
		void  Warn(string message, Exception t);
		void  Warn(string message);
		void  Error(string message, Exception t);
		void  Error(string message);
		void  Fatal(string message, Exception t);
		void  Fatal(string message);

		#endregion

		#region Loglevels

		bool IsDebugEnabled {get;}
		bool IsInfoEnabled {get;}
		bool IsWarnEnabled {get;}
		bool IsErrorEnabled {get;}
		bool IsFatalEnabled {get;}

		#endregion
	}
}
