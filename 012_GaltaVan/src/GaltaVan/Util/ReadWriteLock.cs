using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace GaltaVan.Util
{
	/// <summary>
	/// Read/write lock: any number of readers, only one writer.
	/// A thread holding a read lock may also take the write lock once all
	/// other readers have unlocked. While an extended atom is active, other
	/// threads wait until endAtom is called.
	/// </summary>
	public class ReadWriteLock
	{
		/// <summary>
		/// Lock types are bit flags; READWRITE is READ|WRITE, so a caller can test each part with a
		/// mask.
		/// </summary>
		public const int NONE = 0;
		public const int READ = 1;
		private const int WRITE = 2;
		// Only locktypes with a modmask "MODIFYMASK" can be specified in the lock-call
		public const int MODIFYMASK = WRITE;
		public const int READWRITE = (READ | WRITE);
        
		/// <summary>
		/// Delta bits report what changed in a Lock or Unlock call: which lock kind went from zero
		/// to held (or back), and DELTA_FIRSTLOCK when the lock as a whole left or entered the
		/// fully free state.
		/// </summary>
		public const int DELTA_NONE = 0;
		public const int DELTA_READ = 1;
		public const int DELTA_WRITE = 2;
		public const int DELTA_READWRITE = (DELTA_READ|DELTA_WRITE);
		public const int DELTA_FIRSTLOCK = 4;

		int nReaders = 0;

		private static bool traceStacks = false;

		public static void setTraceStacks(bool traceStacks) {
			ReadWriteLock.traceStacks = traceStacks;
		}
        
		int nWriters = 0;
		bool hasExtendedAtom = false;
		System.Threading.Thread[] readerThreads = new System.Threading.Thread[5];
		System.Threading.Thread writerThread = null; // Write is always exclusive
		/// <summary>
		/// This initializer reads the static flag once per instance, so setTraceStacks only affects
		/// locks created afterwards; Lock allocates the array lazily if tracing is turned on later.
		/// </summary>
		StackTraceSample[] readerStacks = traceStacks
            ? new StackTraceSample[5]
            : null;
		StackTraceSample writerStack = null;

		public ReadWriteLock() {
		}

		public bool hasThreadWriteLock() {
			lock (this) {
				return (System.Threading.Thread.CurrentThread == writerThread);
			}
		}   
		// Stop an atom, so that other threads may enter read-write locked mode
		public void endAtom() {
			lock (this) {
				hasExtendedAtom = false;
				System.Threading.Monitor.PulseAll(this);
			}
		}

		/// <summary>
		/// Write is granted only when no other thread holds a read slot, no atom is active and no
		/// writer exists; a thread that already writes re-enters without waiting and just bumps
		/// nWriters.
		/// </summary>
		private int Lock(int lockType, bool extendedAtom,
            System.Threading.Thread lockThread) {
			int delta = 0;
			lock (this) {
				if ((lockType & WRITE)!=0) {
					if (writerThread != lockThread) {
						while (true) {
							if (!hasExtendedAtom && nWriters == 0) {
								bool hasExtraLock = false;
								// The thread's own read slot is ignored, which lets a reader
								// upgrade to write once every other reader has left.
								for (int i=0;i<readerThreads.Length;i++) {
									System.Threading.Thread thread
                                        = readerThreads[i];
									if (thread != null
                                        && thread != lockThread) {
										hasExtraLock = true;
									}
								}
								if (!hasExtraLock)
									break;
							}
							// Wait releases the monitor; Unlock and endAtom PulseAll so the
							// condition is retested in the loop.
							System.Threading.Monitor.Wait(this);
						}
					} 
            
					if (nWriters == 0 && nReaders == 0)
						delta |= DELTA_FIRSTLOCK;
            
					if (nWriters == 0)
						delta |= DELTA_WRITE;
            
					nWriters++;
					writerThread = lockThread;
					if (traceStacks) {
						writerStack = new StackTraceSample();
					}
				}

				if ((lockType & READ)!=0) {
					// The current writer may also read without waiting, since write is exclusive
					// to it.
					if (writerThread != lockThread) {
						while (hasExtendedAtom || nWriters > 0) {
							System.Threading.Monitor.Wait(this);
						}
					}
            
					if (nReaders == 0 && nWriters == 0)
						delta |= DELTA_FIRSTLOCK;
            
					if (nReaders == 0)
						delta |= DELTA_READ;
            
					nReaders++;
					// Each read claim takes its own slot, so a thread locking READ twice occupies
					// two slots and must unlock twice.
					bool newPlace = false;
					for (int i=0;i<readerThreads.Length;i++) {
						if (readerThreads[i] == null) {
							readerThreads[i] = lockThread;
							if (traceStacks) {
								if (readerStacks == null) {
									readerStacks = new StackTraceSample[readerThreads.Length];
								}
								readerStacks[i] = new StackTraceSample();
							}
							newPlace = true;
							break;
						}
					}
					if (!newPlace) {
						// The old length is the first index past the copied entries in the grown
						// array.
						int index = readerThreads.Length; // Index to be included in new array.
						readerThreads = (System.Threading.Thread[])
                            MemUtilities.realloc(readerThreads);
						readerThreads[index] = lockThread;
						if (traceStacks) {
							if (readerStacks == null) {
								readerStacks = new StackTraceSample[readerThreads.Length];
							} else {
								readerStacks = (StackTraceSample[])
                                    MemUtilities.realloc(readerStacks);
							}
							readerStacks[index] = new StackTraceSample();
						}
					}
				}
				if (extendedAtom) {
					hasExtendedAtom = true;
				}
			}
			return delta;
		}

		// Lock with currentThread as lockThread to provide compatible
		// interface.
		public int Lock(int lockType, bool extendedAtom) {
			// The outer monitor is reentrant, so the private Lock may take it again; WRITE alone
			// is rejected here and can only be reached through the private overload.
			int delta;
			lock (this) {
				switch (lockType) {
					case READ:
					case READWRITE:
						delta = Lock(lockType,extendedAtom,
                            System.Threading.Thread.CurrentThread);
						break;
					default :
					{
						throw new ArgumentException(
                            "lockType must be READ or READWRITE");
					}
				}
			}
			return delta;
		}

		// Lock with currentThread as lockThread and extendedAtom=false
		// to provide compatible interface.
		public int Lock(int lockType) {
			int delta;
			lock (this) {
				delta = Lock(lockType,false);
			}
			return delta;
		}

		public int Unlock(int lockType, bool extendedAtom,
            System.Threading.Thread lockThread) {
			int delta = DELTA_NONE;

			// The whole unlock runs under the monitor so counters, slot list and PulseAll stay
			// consistent.
			lock (this) {
				// We must signal our predecessors lock not to remove
				// read-bit before this thread has locked.
				if (extendedAtom) {
					hasExtendedAtom = true;
				}

				if ((lockType&READ)!=0) {
					nReaders--;
					if (nReaders <= 0) {
						// A negative count means more unlocks than locks; the counter is left
						// decremented when this throws.
						if (nReaders<0) {
							throw new System.InvalidOperationException(
                                "Unlocking unlocked lock :-)");
						} else {
							nReaders = 0;
							delta |= DELTA_READ;
							// Lock transfer; complitely free
							if (nWriters <= 0) {
								// old Lock.writerThread == null, but not new.
								delta |= DELTA_FIRSTLOCK;
							}
						}
					}
					// forget we had this lock
					bool foundLock = false;
					// Only the first matching slot is cleared, matching one slot per read claim.
					for (int i=0;i<readerThreads.Length;i++) {
						if (readerThreads[i] == lockThread) {
							readerThreads[i] = null;
							if (traceStacks && readerStacks != null) {
								readerStacks[i]=null;
							}
							foundLock = true;
							break;
						}
					}
					if (!foundLock) {
						// This is no good
						throw new InvalidOperationException(
                            "Could not find unlocked thread in list");
					}
				}

				if ((lockType & WRITE)!=0) {
					nWriters--;
					if (nWriters <= 0) {
						nWriters = 0;
						delta |= DELTA_WRITE;
						writerThread = null; // remove recursive claim
						writerStack = null;
						// Lock transfer; complitely free
						if (nReaders <= 0) {
							// old Lock.readerThread==null, but not new.
							delta |= DELTA_FIRSTLOCK;
						}
					}
				}
				// Retest waiting threads - hopefully only one new thread was
				// waiting for this lock...
				System.Threading.Monitor.PulseAll(this);
			}
			return delta;
		}

		// Unlock with currentThread as lockThread to provide
		// compatible interface.
		public int Unlock(int lockType, bool extendedAtom) {
			int delta;
			lock (this) {
				switch (lockType) {
					case READ:
					case READWRITE:
						delta = Unlock(lockType,extendedAtom,
                            System.Threading.Thread.CurrentThread);
						break;
					default :
					{
						throw new ArgumentException(
                            "lockType must be READ or READWRITE");
					}
				}
			}
			return delta;
		}
		
		// Unlock with currentThread as lockThread and extendedAtom=false
		// to provide compatible interface.
		public int Unlock(int lockType) {
			int delta;
			lock (this) {
				delta = Unlock(lockType,false);
			}
			return delta;
		}

		public bool wouldLoseWritelock(int lockType) {
			lock (this) {
				// True when unlocking this type would drop the last write claim, i.e. nWriters
				// goes from 1 to 0.
				return ((lockType & WRITE)!=0) && nWriters == 1;
			}
		}

		/// <summary>
		/// Checks whether the specifed thread currently holds the specified lock.
		/// </summary>
		/// <param name="lockType">The type of lock to be checked.</param>
		/// <param name="thread">The thread to be checked.</param>
		/// <returns>True if the specified thread currently holds the specified lock</returns>
		public bool HasLock(int lockType, System.Threading.Thread thread) {
			lock (this) {
				if ((lockType & READ)!=0) {
					bool foundRead = false;
					for (int i=0;i<readerThreads.Length;i++)	{
						if (readerThreads[i] == thread)	{
							foundRead = true;
							break;
						}
					}
					if (!foundRead)	{
						return false;
					}
				}

				if ((lockType & WRITE)!= 0 && writerThread != thread) {
					return false;
				}

				return true;
			}
		}
	}
}
