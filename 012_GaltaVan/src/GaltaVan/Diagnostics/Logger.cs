/*
 * Wraps a log4net ILog behind the ILogger and IDetailedLogger interfaces and forwards each level's
 * messages, exception overloads and IsXxxEnabled checks unchanged to the wrapped log. The static
 * LogScope helper writes a "Begin" debug line at once and returns a disposable that writes the
 * matching "End" line. A using block around that disposable therefore brackets a region in the
 * debug output. Instances can only be built inside the assembly, through the internal constructor.
 */
using System;
using log4net;
using System.Diagnostics;

namespace GaltaVan.Diagnostics {
	/// <summary>
	/// Summary description for Logger.
	/// </summary>
	public sealed class Logger : IDetailedLogger {
		/// <summary>
		/// The log4net logger that every member delegates to; it is set once, in the constructor.
		/// </summary>
		ILog log;

		internal Logger(ILog log) {
			this.log = log;
		}

		/// <summary>
		/// Logs the start of a scope at debug level, and its end when the returned object is
		/// disposed.
		/// </summary>
		public static IDisposable LogScope(ILogger logger, string scopeName) {
			logger.Debug("Begin " + scopeName);
			// Example: LogScope(logger, "Load") logs "Begin Load" now and "End Load" when the
			// returned object is disposed.
			return new Scope(logger, scopeName);
		}

		private sealed class Scope : IDisposable {
			ILogger logger;
			readonly string scopeName;

			internal Scope(ILogger logger, string scopeName) {
				this.logger = logger;
				this.scopeName = scopeName;
			}

			public void Dispose() {
				// The end is logged once, however often the scope is disposed.
				if (this.logger != null) {
					this.logger.Debug("End " + this.scopeName);
					this.logger = null;
				}
			}
		}

		#region ILogger Members
		public void Info(string message, Exception t) {
			log.Info(message, t);
		}

		public void Info(string message) {
			log.Info(message);
		}

		public void Debug(string message, Exception t) {
			log.Debug(message, t);
		}

		public void Debug(string message) {
			log.Debug(message);
		}

		public bool IsErrorEnabled {
			get{
				return log.IsErrorEnabled;
			}
		}

		public bool IsFatalEnabled {
			get{
				return log.IsFatalEnabled;
			}
		}

		public bool IsWarnEnabled {
			get{
				return log.IsWarnEnabled;
			}
		}

		public void Warn(string message, Exception t) {
			log.Warn(message, t);
		}

		public void Warn(string message) {
			log.Warn(message);
		}

		public bool IsInfoEnabled {
			get{
				return log.IsInfoEnabled;
			}
		}

		public bool IsDebugEnabled {
			get{
				return log.IsDebugEnabled;
			}
		}

		public void Fatal(string message, Exception t) {
			log.Fatal(message, t);
		}

		public void Fatal(string message) {
			log.Fatal(message);
		}

		public void Error(string message, Exception t) {
			log.Error(message, t);
		}

		public void Error(string message) {
			log.Error(message);
		}
		#endregion

		#region IDetailedLogger Members

		/// <summary>
		/// Each detail-text overload forwards only the message, at the same level; detailsText is
		/// not passed on to log4net.
		/// </summary>
		public void Debug(string message, string detailsText) {
			this.Debug(message);
		}

		public void Info(string message, string detailsText) {
			this.Info(message);
		}

		public void Warn(string message, string detailsText) {
			this.Warn(message);
		}

		public void Error(string message, string detailsText) {
			this.Error(message);
		}

		public void Fatal(string message, string detailsText) {
			this.Fatal(message);
		}

		#endregion
	}
}
