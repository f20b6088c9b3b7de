using System;
using System.Threading;

namespace GaltaVan.Util {
	/// <summary>
	/// A value type wrapper for a critical section, that returns a lock after call to lock.
	/// 
	/// The CritSecMonitor should only be created using one of the Create methods;
	/// 
	/// Please note that the methods are NOT thread safe and should only be accessed from
	/// a single thread, as the methosd otherwise might cause a switch to kernel mode
	/// (i.e. cause a performance penalty).
	/// </summary>
	public struct CritSecMonitor : IDisposable {
		/// <summary>
		/// The actual critical section behind the monitor. 
		/// </summary>
		internal readonly ICriticalSection CriticalSection;

		private CritSecMonitor(ICriticalSection criticalSection) {
			this.CriticalSection = criticalSection;
		}

		public static CritSecMonitor CreateNative() {
			return new CritSecMonitor(new NativeCriticalSection());
		}

		public static CritSecMonitor CreateEventBased() {
			return new CritSecMonitor(new EventBasedCriticalSection());
		}

		/// <summary>
		/// Locks the critical section by calling Enter.
		/// </summary>
		public CritSecMonitorLock Lock() {
			// Enter is called in the lock's constructor, so use it in a using block to pair it
			// with Leave.
			return new CritSecMonitorLock(CriticalSection);
		}

		public void Dispose() {
			// A default-constructed struct has a null section, so it throws here and in Lock.
			CriticalSection.Dispose();
		}

		private enum Private {
			Private = 0,
		}
	}

	/// <summary>
	/// Holds the actualy lock for a critical section.
	/// </summary>
	public struct CritSecMonitorLock : IDisposable {
		private readonly ICriticalSection CritSec;

		internal CritSecMonitorLock(ICriticalSection critSec) {
			this.CritSec = critSec;
			// This blocks until the section is acquired.
			this.CritSec.Enter();
		}

		public void Dispose() {
			this.CritSec.Leave();
		}
	}
}
