/*
 * Accumulates totals for one type: each AddInstance call adds one instance and its size to the
 * overall count and bytes. It also adds them to the disposed and leak subtotals when the state
 * carries those flags. The identity fields are fixed at construction, and the getters only report
 * the running sums.
 */
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace A
{
	internal class TypeInstanceStatistics
	{
		private GaltaVan.Metadata.Managed.ManagedType managedType;

		private GaltaVan.Metadata.Managed.ManagedTypeId managedTypeId;

		private GaltaVan.Metadata.Managed.RuntimeTypeId runtimeTypeId;

		private uint typeIndex;

		private int instanceCount;

		private long instanceBytes;

		private int disposedCount;

		private long disposedBytes;

		private int leakCount;

		private long leakBytes;

		internal TypeInstanceStatistics(GaltaVan.Metadata.Managed.ManagedTypeId managedTypeId, GaltaVan.Metadata.Managed.RuntimeTypeId runtimeTypeId, GaltaVan.Metadata.Managed.ManagedType managedType, uint typeIndex)
		{
			this.managedType = managedType;
			this.managedTypeId = managedTypeId;
			this.runtimeTypeId = runtimeTypeId;
			this.typeIndex = typeIndex;
		}

		internal void AddInstance(GaltaVan.Profiler.Memory.InstanceState state, long size)
		{
			this.instanceCount++;
			this.instanceBytes += size;
			// The two flags are tested independently, so an instance that is both disposed and
			// leaked counts in both subtotals. For example, two calls with Disposed|MemoryLeak and
			// size 24 give a count of 2 and 48 bytes for the total, the disposed pair and the leak
			// pair alike.
			if ((state & InstanceState.Disposed) != 0)
			{
				this.disposedCount++;
				this.disposedBytes += size;
			}
			if ((state & InstanceState.MemoryLeak) != 0)
			{
				this.leakCount++;
				this.leakBytes += size;
			}
		}

		internal GaltaVan.Metadata.Managed.ManagedType ManagedType
		{
			get
			{
				return this.managedType;
			}
		}

		public GaltaVan.Metadata.Managed.ManagedTypeId ManagedTypeId
		{
			get
			{
				return this.managedTypeId;
			}
		}

		public GaltaVan.Metadata.Managed.RuntimeTypeId RuntimeTypeId
		{
			get
			{
				return this.runtimeTypeId;
			}
		}

		internal uint TypeIndex
		{
			get
			{
				return this.typeIndex;
			}
		}

		public int InstanceCount
		{
			get
			{
				return this.instanceCount;
			}
		}

		public long InstanceBytes
		{
			get
			{
				return this.instanceBytes;
			}
		}

		public int DisposedCount
		{
			get
			{
				return this.disposedCount;
			}
		}

		public long DisposedBytes
		{
			get
			{
				return this.disposedBytes;
			}
		}

		public int LeakCount
		{
			get
			{
				return this.leakCount;
			}
		}

		public long LeakBytes
		{
			get
			{
				return this.leakBytes;
			}
		}
	}
}
