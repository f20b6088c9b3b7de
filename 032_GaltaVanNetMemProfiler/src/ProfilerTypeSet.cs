/*
 * Mirrors a managed TypeSet as a type set inside the native profiler. Create asks the profiler for
 * a new set id, sends one native entry per TypeSet entry in list order, and wraps the id. Dispose
 * hands the id back, so callers such as MemoryUsage hold the wrapper in a using block around a
 * single query.
 */
using System;

namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Wraps a type set that has been created in the profiler.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal struct ProfilerTypeSet : IDisposable
	{
		ProfilerTypeSet( IntPtr typeSetId )
		{
			this.TypeSetId = typeSetId;
		}

		internal IntPtr TypeSetId { get; private set; }

		internal static ProfilerTypeSet Create( TypeSet typeSet )
		{
			IntPtr typeSetId = UnsafeNativeMethods.CreateAssertionTypeSet(typeSet.IncludeAll);
			foreach (TypeSet.Entry entry in typeSet.GetEntries())
			{
				// Closed types are passed by their runtime type handle. Open generic types and
				// entries that carry only a name take the string path below.
				if (entry.m_type != null && !entry.m_type.ContainsGenericParameters)
				{
					IntPtr typeHandle = entry.m_type.TypeHandle.Value;
					UnsafeNativeMethods.AddAssertionTypeSetEntry(typeSetId, entry.m_entryType, typeHandle, entry.m_includeSubClasses);
				}
				else
				{
					bool isNamespace;
					string typeName;
					if (entry.m_type != null)
					{
						isNamespace = false;
						typeName = TypeNameBuilder.GetTypeString(entry.m_type);
					}
					else
					{
						// Every entry without a Type is sent flagged as a namespace. This holds
						// whether it came from Add(string) or AddNamespace, so only the entry's
						// operation tells the two apart.
						isNamespace = true;
						typeName = entry.m_typeName;
					}

					UnsafeNativeMethods.AddAssertionTypeSetEntryUserType(typeSetId, entry.m_entryType, typeName, isNamespace, entry.m_includeSubClasses);
				}
			}

			return new ProfilerTypeSet(typeSetId);
		}

		/// <summary>
		/// Releases the type set in the profiler.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		public void Dispose()
		{
			// Zeroing the id makes a repeated Dispose on this same copy do nothing.
			if (this.TypeSetId != IntPtr.Zero)
			{
				UnsafeNativeMethods.ReleaseAssertionTypeSet(this.TypeSetId);
				this.TypeSetId = IntPtr.Zero;
			}
		}
	}
}
