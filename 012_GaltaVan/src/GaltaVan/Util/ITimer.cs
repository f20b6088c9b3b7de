using System;

namespace GaltaVan.Util
{
	/// <summary>
	/// Timer abstraction with an option to fire at start.
	/// </summary>
	public interface ITimer
	{
		// Summary:
		//     Occurs when the specified timer interval has elapsed and the timer is enabled.
		event EventHandler Tick;

		// Summary:
		//     Gets or sets a value indicating whether the Tick event should be raised.
		bool Enabled {get;set;}
		//
		// Summary:
		//     Gets or sets the time, in milliseconds, before the Tick event is raised relative
		//     to when the timer was last started.
		int Interval {get;set;}
		//
		// Summary:
		//     Gets or sets a value indicating whether the Tick event should be raised on
		//     start or if it should be raised after the Interval time.
		bool SnappyStart {get;set;}
	}
}
