/*
 * Exposes the child loggers of a composite logger so that its tree of loggers can be walked.
 */
namespace GaltaVan.Diagnostics
{
	public interface ILoggerParent
	{
		IDetailedLogger[] ChildLoggers {get;}
	}
}
