namespace GaltaVan.Diagnostics
{
	/// <summary>
	/// A logger interface that allows additional details to be related to the logged events.
	/// To allow implementation to be suppressed if no details are logged, it is acceptable to call 
	/// logging methods without details. MultiLoggers should pass detail logging methods to child
	/// loggers that implements this interface, and wrap it to single parameter calls to 
	/// other child loggers.
	/// </summary>
	/// <remarks>
	/// Although it's probably normal to log something about exceptions, this is NOT
	/// done automatically here, as it is supposed to be generic and hence work with any logger.
	/// </remarks>
	public interface IDetailedLogger : ILogger
	{
		#region Simple Logging Methods

		/// <summary>
		/// The same as the ILogger methods, with an extra details text.
		/// </summary>
		void  Debug(string message, string detailsText);
		void  Info(string message, string detailsText);
		void  Warn(string message, string detailsText);
		void  Error(string message, string detailsText);
		void  Fatal(string message, string detailsText);

		#endregion
	}
}
