/*
 * Collects memory assertions through a fluent builder. Each No, Allow or Max call appends an Entry
 * that pairs an assertion kind with a set of types and, for the Max kinds, a numeric limit, then
 * returns the same object so calls can be chained. The type set is either a TypeSet passed in or
 * one built from TypeSet.Empty.Add with a Type, a type name or arrays of either; the shorter
 * overloads pass false for includeSubclasses. Assert or Dispose hands the whole definition, a base
 * snapshot and an assertions thread value to MemAssertion.Assert, which can read the entries
 * through GetEntries. Calling Assert clears the assert-on-dispose flag, so the check runs once
 * even when Assert is followed by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaltaVan.NetMemProfiler
{
	public sealed class AssertionsDefinition : IDisposable
	{
		/// <summary>
		/// Kinds of check an Entry can carry. Unknown is pinned at -1 so the real kinds number from
		/// 0: NoNewInstances is 0, AllowNewInstances 1, and so on through MaxAllocatedBytes at 9.
		/// None of the builder methods here ever creates an Unknown entry.
		/// </summary>
		internal enum AssertionType
		{
			Unknown = -1,
			// No new instances of the specified type created.
			NoNewInstances,
			/// <summary>
			/// Created only by the AllowNewInstances overloads; like the other No and Allow kinds,
			/// its Entry keeps m_maxValue at 0.
			/// </summary>
			AllowNewInstances,
			NoInstances,
			AllowInstances,
			/// <summary>
			/// The Max kinds from here on are the only ones built with a limit: MaxInstances,
			/// MaxNewInstances and MaxAllocations take an int, and the byte kinds take a long.
			/// </summary>
			MaxInstances,
			MaxBytes,
			MaxNewInstances,
			MaxNewBytes,
			MaxAllocations,
			MaxAllocatedBytes
		}

		/// <summary>
		/// One recorded assertion. Its fields are internal and writable, so code that reads the
		/// list through GetEntries can change an entry in place.
		/// </summary>
		internal class Entry
		{
			internal AssertionType m_assertionType;
			/// <summary>
			/// Types the assertion applies to: TypeSet.All for the parameterless NoNewInstances,
			/// otherwise the caller's TypeSet or one built from TypeSet.Empty.
			/// </summary>
			internal TypeSet m_typeSet;
			/// <summary>
			/// Limit for the Max kinds. The two-argument constructor leaves it at the long default
			/// of 0, and that 0 is what every No and Allow entry carries.
			/// </summary>
			internal long m_maxValue;

			internal Entry(AssertionType assertionType, TypeSet typeSet)
			{
				this.m_assertionType = assertionType;
				this.m_typeSet = typeSet;
			}

			/// <summary>
			/// Used only by the Max builders; an int count arrives here already widened to long.
			/// </summary>
			internal Entry(AssertionType assertionType, TypeSet typeSet, long maxValue)
			{
				this.m_assertionType = assertionType;
				this.m_typeSet = typeSet;
				this.m_maxValue = maxValue;
			}
		}

		/// <summary>
		/// Entries in the order the builder methods were called. Repeated calls, even identical
		/// ones, each add another Entry; nothing here merges or removes entries.
		/// </summary>
		List<Entry> m_entries = new List<Entry>();

		/// <summary>
		/// Null when the public constructor is used, and GetBaseSnapshot then falls back to
		/// MemProfiler.LastSnapShot at the time of the check.
		/// </summary>
		readonly MemSnapshot baseSnapshot;
		/// <summary>
		/// When both this and the Assert argument are null, GetValueOrDefault supplies the default
		/// AssertionsThread value.
		/// </summary>
		readonly AssertionsThread? assertionsThread;
		/// <summary>
		/// Set only by the internal constructor. Assert and Dispose clear it before asserting, so a
		/// definition is checked on dispose at most once, and not at all if Assert ran first.
		/// </summary>
		bool assertDefinitionOnDispose;
		/// <summary>
		/// Cleared in Dispose before EndAssertions runs, so a second Dispose does not end the
		/// session again.
		/// </summary>
		bool endSessionOnDispose;

		/// <summary>
		/// Leaves both dispose flags false and the snapshot and thread null, so disposing such an
		/// instance does nothing. It is checked only through Assert, against the passed snapshot or
		/// MemProfiler.LastSnapShot.
		/// </summary>
		public AssertionsDefinition()
		{ }

		/// <summary>
		/// The two flags decide what Dispose does. The snapshot and thread become the defaults that
		/// Assert and Dispose fall back on.
		/// </summary>
		internal AssertionsDefinition(bool assertOnDispose, bool endSessionOnDispose, MemSnapshot baseSnapshot, AssertionsThread assertionsThread)
		{
			this.assertDefinitionOnDispose = assertOnDispose;
			this.endSessionOnDispose = endSessionOnDispose;
			this.baseSnapshot = baseSnapshot;
			this.assertionsThread = assertionsThread;
		}

		/// <summary>
		/// Only NoNewInstances has a parameterless form, and it covers TypeSet.All instead of named
		/// types.
		/// </summary>
		public AssertionsDefinition NoNewInstances()
		{
			m_entries.Add(new Entry(AssertionType.NoNewInstances, TypeSet.All));
			return this;
		}

		public AssertionsDefinition NoNewInstances(TypeSet typeSet)
		{
			m_entries.Add(new Entry(AssertionType.NoNewInstances, typeSet));
			return this;
		}

		/// <summary>
		/// The Type[], Type, String[] and String overloads below all start from TypeSet.Empty and
		/// Add the given types. The overloads without includeSubclasses pass false.
		/// </summary>
		public AssertionsDefinition NoNewInstances(Type[] types, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.NoNewInstances, TypeSet.Empty.Add(types, includeSubclasses)));
			return this;
		}

		public AssertionsDefinition NoNewInstances(Type[] types)
		{
			return this.NoNewInstances(types, false);
		}

		public AssertionsDefinition NoNewInstances(Type type, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.NoNewInstances, TypeSet.Empty.Add(type, includeSubclasses)));
			return this;
		}

		public AssertionsDefinition NoNewInstances(Type type)
		{
			return this.NoNewInstances(type, false);
		}

		/// <summary>
		/// Same pattern as the Type overloads, except that the types are given by name and passed
		/// to TypeSet.Add as strings.
		/// </summary>
		public AssertionsDefinition NoNewInstances(String[] typeNames, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.NoNewInstances, TypeSet.Empty.Add(typeNames, includeSubclasses)));
			return this;
		}

		public AssertionsDefinition NoNewInstances(String[] typeNames)
		{
			return this.NoNewInstances(typeNames, false);
		}

		public AssertionsDefinition NoNewInstances(String typeName, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.NoNewInstances, TypeSet.Empty.Add(typeName, includeSubclasses)));
			return this;
		}

		public AssertionsDefinition NoNewInstances(String typeName)
		{
			return this.NoNewInstances(typeName, false);
		}

		/// <summary>
		/// Unlike NoNewInstances there is no parameterless overload, so a type set, type or name
		/// must always be given.
		/// </summary>
		public AssertionsDefinition NoInstances(TypeSet typeSet)
		{
			m_entries.Add(new Entry(AssertionType.NoInstances, typeSet));
			return this;
		}

		public AssertionsDefinition NoInstances(Type[] types, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.NoInstances, TypeSet.Empty.Add(types, includeSubclasses)));
			return this;
		}

		public AssertionsDefinition NoInstances(Type[] types)
		{
			return this.NoInstances(types, false);
		}

		public AssertionsDefinition NoInstances(Type type, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.NoInstances, TypeSet.Empty.Add(type, includeSubclasses)));
			return this;
		}

		public AssertionsDefinition NoInstances(Type type)
		{
			return this.NoInstances(type, false);
		}

		public AssertionsDefinition NoInstances(String[] typeNames, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.NoInstances, TypeSet.Empty.Add(typeNames, includeSubclasses)));
			return this;
		}

		public AssertionsDefinition NoInstances(String[] typeNames)
		{
			return this.NoInstances(typeNames, false);
		}

		public AssertionsDefinition NoInstances(String typeName, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.NoInstances, TypeSet.Empty.Add(typeName, includeSubclasses)));
			return this;
		}

		public AssertionsDefinition NoInstances(String typeName)
		{
			return this.NoInstances(typeName, false);
		}

		/// <summary>
		/// Adds an Allow entry next to the others without a limit. How it combines with No entries
		/// for the same types is decided when MemAssertion evaluates the list, not here.
		/// </summary>
		public AssertionsDefinition AllowNewInstances(TypeSet typeSet)
		{
			m_entries.Add(new Entry(AssertionType.AllowNewInstances, typeSet));
			return this;
		}

		public AssertionsDefinition AllowNewInstances(Type[] types, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.AllowNewInstances, TypeSet.Empty.Add(types, includeSubclasses)));
			return this;
		}

		public AssertionsDefinition AllowNewInstances(Type[] types)
		{
			return this.AllowNewInstances(types, false);
		}

		public AssertionsDefinition AllowNewInstances(Type type, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.AllowNewInstances, TypeSet.Empty.Add(type, includeSubclasses)));
			return this;
		}

		public AssertionsDefinition AllowNewInstances(Type type)
		{
			return this.AllowNewInstances(type, false);
		}

		public AssertionsDefinition AllowNewInstances(String[] typeNames, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.AllowNewInstances, TypeSet.Empty.Add(typeNames, includeSubclasses)));
			return this;
		}

		public AssertionsDefinition AllowNewInstances(String[] typeNames)
		{
			return this.AllowNewInstances(typeNames, false);
		}

		public AssertionsDefinition AllowNewInstances(String typeName, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.AllowNewInstances, TypeSet.Empty.Add(typeName, includeSubclasses)));
			return this;
		}

		public AssertionsDefinition AllowNewInstances(String typeName)
		{
			return this.AllowNewInstances(typeName, false);
		}

		/// <summary>
		/// Same shape as AllowNewInstances but records the AllowInstances kind; the entry's
		/// m_maxValue stays 0.
		/// </summary>
		public AssertionsDefinition AllowInstances(TypeSet typeSet)
		{
			m_entries.Add(new Entry(AssertionType.AllowInstances, typeSet));
			return this;
		}

		public AssertionsDefinition AllowInstances(Type[] types, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.AllowInstances, TypeSet.Empty.Add(types, includeSubclasses)));
			return this;
		}

		public AssertionsDefinition AllowInstances(Type[] types)
		{
			return this.AllowInstances(types, false);
		}

		public AssertionsDefinition AllowInstances(Type type, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.AllowInstances, TypeSet.Empty.Add(type, includeSubclasses)));
			return this;
		}

		public AssertionsDefinition AllowInstances(Type type)
		{
			return this.AllowInstances(type, false);
		}

		public AssertionsDefinition AllowInstances(String[] typeNames, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.AllowInstances, TypeSet.Empty.Add(typeNames, includeSubclasses)));
			return this;
		}

		public AssertionsDefinition AllowInstances(String[] typeNames)
		{
			return this.AllowInstances(typeNames, false);
		}

		public AssertionsDefinition AllowInstances(String typeName, bool includeSubclasses)
		{
			m_entries.Add(new Entry(AssertionType.AllowInstances, TypeSet.Empty.Add(typeName, includeSubclasses)));
			return this;
		}

		public AssertionsDefinition AllowInstances(String typeName)
		{
			return this.AllowInstances(typeName, false);
		}

		/// <summary>
		/// The int count is stored widened to long in m_maxValue. For example,
		/// MaxNewInstances(typeof(string), 3) reaches the Type overload with includeSubclasses
		/// false and adds a MaxNewInstances entry for string with m_maxValue 3.
		/// </summary>
		public AssertionsDefinition MaxNewInstances(TypeSet typeSet, int instanceCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxNewInstances, typeSet, instanceCount));
			return this;
		}

		public AssertionsDefinition MaxNewInstances(Type[] types, bool includeSubclasses, int instanceCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxNewInstances, TypeSet.Empty.Add(types, includeSubclasses), instanceCount));
			return this;
		}

		public AssertionsDefinition MaxNewInstances(Type[] types, int instanceCount)
		{
			return this.MaxNewInstances(types, false, instanceCount);
		}

		public AssertionsDefinition MaxNewInstances(Type type, bool includeSubclasses, int instanceCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxNewInstances, TypeSet.Empty.Add(type, includeSubclasses), instanceCount));
			return this;
		}

		public AssertionsDefinition MaxNewInstances(Type type, int instanceCount)
		{
			return this.MaxNewInstances(type, false, instanceCount);
		}

		public AssertionsDefinition MaxNewInstances(String[] typeNames, bool includeSubclasses, int instanceCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxNewInstances, TypeSet.Empty.Add(typeNames, includeSubclasses), instanceCount));
			return this;
		}

		public AssertionsDefinition MaxNewInstances(String[] typeNames, int instanceCount)
		{
			// Calls the three-argument overload and then returns this itself instead of returning
			// that call's result; both are the same object.
			this.MaxNewInstances(typeNames, false, instanceCount);
			return this;
		}

		public AssertionsDefinition MaxNewInstances(String typeName, bool includeSubclasses, int instanceCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxNewInstances, TypeSet.Empty.Add(typeName, includeSubclasses), instanceCount));
			return this;
		}

		public AssertionsDefinition MaxNewInstances(String typeName, int instanceCount)
		{
			this.MaxNewInstances(typeName, false, instanceCount);
			return this;
		}

		/// <summary>
		/// Same shape as MaxNewInstances but records the MaxInstances kind with the int count as
		/// its limit.
		/// </summary>
		public AssertionsDefinition MaxInstances(TypeSet typeSet, int instanceCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxInstances, typeSet, instanceCount));
			return this;
		}

		public AssertionsDefinition MaxInstances(Type[] types, bool includeSubclasses, int instanceCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxInstances, TypeSet.Empty.Add(types, includeSubclasses), instanceCount));
			return this;
		}

		public AssertionsDefinition MaxInstances(Type[] types, int instanceCount)
		{
			return this.MaxInstances(types, false, instanceCount);
		}

		public AssertionsDefinition MaxInstances(Type type, bool includeSubclasses, int instanceCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxInstances, TypeSet.Empty.Add(type, includeSubclasses), instanceCount));
			return this;
		}

		public AssertionsDefinition MaxInstances(Type type, int instanceCount)
		{
			return this.MaxInstances(type, false, instanceCount);
		}

		public AssertionsDefinition MaxInstances(String[] typeNames, bool includeSubclasses, int instanceCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxInstances, TypeSet.Empty.Add(typeNames, includeSubclasses), instanceCount));
			return this;
		}

		public AssertionsDefinition MaxInstances(String[] typeNames, int instanceCount)
		{
			return this.MaxInstances(typeNames, false, instanceCount);
		}

		public AssertionsDefinition MaxInstances(String typeName, bool includeSubclasses, int instanceCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxInstances, TypeSet.Empty.Add(typeName, includeSubclasses), instanceCount));
			return this;
		}

		public AssertionsDefinition MaxInstances(String typeName, int instanceCount)
		{
			return this.MaxInstances(typeName, false, instanceCount);
		}

		/// <summary>
		/// Byte limits take a long directly, so a value above int.MaxValue, such as 3,000,000,000,
		/// is stored unchanged.
		/// </summary>
		public AssertionsDefinition MaxNewBytes(TypeSet typeSet, long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxNewBytes, typeSet, byteCount));
			return this;
		}

		public AssertionsDefinition MaxNewBytes(Type[] types, bool includeSubclasses, long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxNewBytes, TypeSet.Empty.Add(types, includeSubclasses), byteCount));
			return this;
		}

		public AssertionsDefinition MaxNewBytes(Type[] types, long byteCount)
		{
			return this.MaxNewBytes(types, false, byteCount);
		}

		public AssertionsDefinition MaxNewBytes(Type type, bool includeSubclasses, long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxNewBytes, TypeSet.Empty.Add(type, includeSubclasses), byteCount));
			return this;
		}

		public AssertionsDefinition MaxNewBytes(Type type, long byteCount)
		{
			return this.MaxNewBytes(type, false, byteCount);
		}

		public AssertionsDefinition MaxNewBytes(String[] typeNames, bool includeSubclasses, long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxNewBytes, TypeSet.Empty.Add(typeNames, includeSubclasses), byteCount));
			return this;
		}

		public AssertionsDefinition MaxNewBytes(String[] typeNames, long byteCount)
		{
			return this.MaxNewBytes(typeNames, false, byteCount);
		}

		public AssertionsDefinition MaxNewBytes(String typeName, bool includeSubclasses, long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxNewBytes, TypeSet.Empty.Add(typeName, includeSubclasses), byteCount));
			return this;
		}

		public AssertionsDefinition MaxNewBytes(String typeName, long byteCount)
		{
			return this.MaxNewBytes(typeName, false, byteCount);
		}

		/// <summary>
		/// Same shape as MaxNewBytes but records the MaxBytes kind with the long byte count as its
		/// limit.
		/// </summary>
		public AssertionsDefinition MaxBytes(TypeSet typeSet, long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxBytes, typeSet, byteCount));
			return this;
		}

		public AssertionsDefinition MaxBytes(Type[] types, bool includeSubclasses, long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxBytes, TypeSet.Empty.Add(types, includeSubclasses), byteCount));
			return this;
		}

		public AssertionsDefinition MaxBytes(Type[] types, long byteCount)
		{
			return this.MaxBytes(types, false, byteCount);
		}

		public AssertionsDefinition MaxBytes(Type type, bool includeSubclasses, long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxBytes, TypeSet.Empty.Add(type, includeSubclasses), byteCount));
			return this;
		}

		public AssertionsDefinition MaxBytes(Type type, long byteCount)
		{
			return this.MaxBytes(type, false, byteCount);
		}

		public AssertionsDefinition MaxBytes(String[] typeNames, bool includeSubclasses, long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxBytes, TypeSet.Empty.Add(typeNames, includeSubclasses), byteCount));
			return this;
		}

		public AssertionsDefinition MaxBytes(String[] typeNames, long byteCount)
		{
			return this.MaxBytes(typeNames, false, byteCount);
		}

		public AssertionsDefinition MaxBytes(String typeName, bool includeSubclasses, long byteCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxBytes, TypeSet.Empty.Add(typeName, includeSubclasses), byteCount));
			return this;
		}

		public AssertionsDefinition MaxBytes(String typeName, long byteCount)
		{
			return this.MaxBytes(typeName, false, byteCount);
		}

		/// <summary>
		/// The count is an int like the instance limits, so the largest limit that can be given is
		/// int.MaxValue, 2,147,483,647.
		/// </summary>
		public AssertionsDefinition MaxAllocations(TypeSet typeSet, int allocationsCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxAllocations, typeSet, allocationsCount));
			return this;
		}

		public AssertionsDefinition MaxAllocations(Type[] types, bool includeSubclasses, int allocationsCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxAllocations, TypeSet.Empty.Add(types, includeSubclasses), allocationsCount));
			return this;
		}

		public AssertionsDefinition MaxAllocations(Type[] types, int allocationsCount)
		{
			return this.MaxAllocations(types, false, allocationsCount);
		}

		public AssertionsDefinition MaxAllocations(Type type, bool includeSubclasses, int allocationsCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxAllocations, TypeSet.Empty.Add(type, includeSubclasses), allocationsCount));
			return this;
		}

		public AssertionsDefinition MaxAllocations(Type type, int allocationsCount)
		{
			return this.MaxAllocations(type, false, allocationsCount);
		}

		public AssertionsDefinition MaxAllocations(String[] typeNames, bool includeSubclasses, int allocationsCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxAllocations, TypeSet.Empty.Add(typeNames, includeSubclasses), allocationsCount));
			return this;
		}

		public AssertionsDefinition MaxAllocations(String[] typeNames, int allocationsCount)
		{
			return this.MaxAllocations(typeNames, false, allocationsCount);
		}

		public AssertionsDefinition MaxAllocations(String typeName, bool includeSubclasses, int allocationsCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxAllocations, TypeSet.Empty.Add(typeName, includeSubclasses), allocationsCount));
			return this;
		}

		public AssertionsDefinition MaxAllocations(String typeName, int allocationsCount)
		{
			return this.MaxAllocations(typeName, false, allocationsCount);
		}

		/// <summary>
		/// Long byte limit, stored as given in m_maxValue under the MaxAllocatedBytes kind.
		/// </summary>
		public AssertionsDefinition MaxAllocatedBytes(TypeSet typeSet, long bytesCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxAllocatedBytes, typeSet, bytesCount));
			return this;
		}

		public AssertionsDefinition MaxAllocatedBytes(Type[] types, bool includeSubclasses, long bytesCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxAllocatedBytes, TypeSet.Empty.Add(types, includeSubclasses), bytesCount));
			return this;
		}

		public AssertionsDefinition MaxAllocatedBytes(Type[] types, long bytesCount)
		{
			return this.MaxAllocatedBytes(types, false, bytesCount);
		}

		public AssertionsDefinition MaxAllocatedBytes(Type type, bool includeSubclasses, long bytesCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxAllocatedBytes, TypeSet.Empty.Add(type, includeSubclasses), bytesCount));
			return this;
		}

		public AssertionsDefinition MaxAllocatedBytes(Type type, long bytesCount)
		{
			return this.MaxAllocatedBytes(type, false, bytesCount);
		}

		public AssertionsDefinition MaxAllocatedBytes(String[] typeNames, bool includeSubclasses, long bytesCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxAllocatedBytes, TypeSet.Empty.Add(typeNames, includeSubclasses), bytesCount));
			return this;
		}

		public AssertionsDefinition MaxAllocatedBytes(String[] typeNames, long bytesCount)
		{
			return this.MaxAllocatedBytes(typeNames, false, bytesCount);
		}

		public AssertionsDefinition MaxAllocatedBytes(String typeName, bool includeSubclasses, long bytesCount)
		{
			m_entries.Add(new Entry(AssertionType.MaxAllocatedBytes, TypeSet.Empty.Add(typeName, includeSubclasses), bytesCount));
			return this;
		}

		public AssertionsDefinition MaxAllocatedBytes(String typeName, long bytesCount)
		{
			return this.MaxAllocatedBytes(typeName, false, bytesCount);
		}

		/// <summary>
		/// Returns the live list, not a copy. The caller therefore sees entries added later, and
		/// any change it makes alters this definition.
		/// </summary>
		internal List<Entry> GetEntries()
		{
			return m_entries;
		}

		/// <summary>
		/// The passed snapshot goes to MemAssertion.Assert as the base snapshot. Only when it is
		/// null does the stored snapshot, or failing that MemProfiler.LastSnapShot, take its place.
		/// </summary>
		public bool Assert(MemSnapshot comparisonSnapshot, AssertionsThread? assertionsThread = null)
		{
			// Cleared first so that a later Dispose does not run the same check a second time.
			this.assertDefinitionOnDispose = false;
			MemSnapshot bs = this.GetBaseSnapshot(comparisonSnapshot);
			// An explicit argument wins over the stored thread; if both are null, the default
			// AssertionsThread value is used.
			var at = assertionsThread ?? this.assertionsThread.GetValueOrDefault();
			return MemAssertion.Assert(bs, this, at);
		}

		/// <summary>
		/// Works like the overload above with no snapshot given: the base is the stored snapshot
		/// or, if none was stored, MemProfiler.LastSnapShot read at this call.
		/// </summary>
		public bool Assert(AssertionsThread? assertionsThread = null)
		{
			this.assertDefinitionOnDispose = false;
			MemSnapshot bs = this.GetBaseSnapshot();
			var at = assertionsThread ?? this.assertionsThread.GetValueOrDefault();
			return MemAssertion.Assert(bs, this, at);
		}

		/// <summary>
		/// Runs the deferred check first and only then ends the session. The boolean result of the
		/// check is discarded, so Dispose returns nothing to the caller; any other effect of a
		/// failed check comes from MemAssertion.Assert.
		/// </summary>
		public void Dispose()
		{
			if (assertDefinitionOnDispose)
			{
				this.assertDefinitionOnDispose = false;
				MemSnapshot bs = this.GetBaseSnapshot();
				MemAssertion.Assert(bs, this, this.assertionsThread.GetValueOrDefault());
			}

			if ( endSessionOnDispose )
			{
				// Cleared before the call, so a repeated Dispose, including one after
				// EndAssertions throws, does not call it again.
				endSessionOnDispose = false;
				MemAssertion.EndAssertions();
			}
		}

		/// <summary>
		/// Used by the Assert overload that takes a snapshot. A non-null argument is returned
		/// unchanged, and null falls through to the stored-snapshot lookup below.
		/// </summary>
		private MemSnapshot GetBaseSnapshot(MemSnapshot baseSnapshot)
		{
			return baseSnapshot ?? GetBaseSnapshot();
		}

		private MemSnapshot GetBaseSnapshot()
		{
			// Resolved at each call, so without a stored snapshot the check uses the
			// MemProfiler.LastSnapShot current at assert time, not the one current when this
			// definition was built.
			if ( this.baseSnapshot == null)
			{
				return MemProfiler.LastSnapShot;
			}
			return this.baseSnapshot;
		}

	}
}
