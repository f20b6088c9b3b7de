namespace GaltaVan.Threading
{
	/// <summary>
	/// This is a read-only view: callers can query activity but cannot queue tasks through it.
	/// </summary>
	public interface ITaskScheduler
	{
		/// <summary>
		/// Gets if the task scheduler has a pending or running task.
		/// </summary>
		bool HasActiveTask { get; }
    }
}
