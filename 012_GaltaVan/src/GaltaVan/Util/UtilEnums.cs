/*
 * Declares results of monitor waits, reader-writer lock states and sort directions.
 */
namespace GaltaVan.Util
{
	public enum MonitorWaitResult
	{
		Success = 0,
		Timeout = 1,
		Abort = 2
	}

	public enum ReaderWriterLockState
	{
		NoLock = 0,
		ReadLock = 1,
		WriteLock = 2
	}

	public enum SortDirection
	{
		None = 0,
		Ascending = 1,
		Descending = 2
	}
}
