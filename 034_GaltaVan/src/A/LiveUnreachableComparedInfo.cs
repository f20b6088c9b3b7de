/*
 * Adds instance-state counters to the live counters: disposed and memory-leak counts among
 * reachable instances, and a count and byte total of unreachable ones. AddInstanceCore lets
 * LiveComparedInfo update the live and New counters before classifying the same instance here.
 * AddCore merges the four values from another info when the InstanceStates bit is requested.
 */
using GaltaVan.Profiler.Memory;

namespace A
{
	internal class LiveUnreachableComparedInfo : LiveComparedInfo
	{
		private int disposedInstances;

		private int memoryLeakInstances;

		private int unreachableInstances;

		private long unreachableBytes;

		internal LiveUnreachableComparedInfo(CompactComparedInfo source) : base(source)
		{
			if ((source.Flags & ComparedInfoFlags.InstanceStates) != 0)
			{
				this.unreachableInstances = source.UnreachableInstancesCount;
				this.unreachableBytes = source.UnreachableBytesCount;
				this.disposedInstances = source.DisposedInstancesCount;
				this.memoryLeakInstances = source.MemoryLeakInstancesCount;
			}
		}

		internal override ComparedInfoFlags Flags
		{
			get
			{
				return ComparedInfoFlags.Instance | ComparedInfoFlags.InstanceStates;
			}
		}

		public override int DisposedInstancesCount
		{
			get
			{
				return this.disposedInstances;
			}
		}

		public override int MemoryLeakInstancesCount
		{
			get
			{
				return this.memoryLeakInstances;
			}
		}

		public override int UnreachableInstancesCount
		{
			get
			{
				return this.unreachableInstances;
			}
		}

		public override long UnreachableBytesCount
		{
			get
			{
				return this.unreachableBytes;
			}
		}

		/// <summary>
		/// A reachable instance may raise both disposedInstances and memoryLeakInstances, because
		/// the two bits are tested separately. An instance without Reachable adds to the
		/// unreachable pair instead; for example, Disposed without Reachable and size 32 adds 1 and
		/// 32 to the unreachable pair only.
		/// </summary>
		protected override void AddInstanceCore(InstanceState state, long size)
		{
			base.AddInstanceCore(state, size);
			if ((state & InstanceState.Reachable) != 0)
			{
				if ((state & InstanceState.Disposed) != 0)
				{
					this.disposedInstances++;
				}
				if ((state & InstanceState.MemoryLeak) != 0)
				{
					this.memoryLeakInstances++;
					return;
				}
			}
			else
			{
				this.unreachableInstances++;
				this.unreachableBytes += size;
			}
		}

		internal override void AddCore(CompactComparedInfo other, ComparedInfoFlags flags)
		{
			base.AddCore(other, flags);
			if ((flags & ComparedInfoFlags.InstanceStates) != 0)
			{
				this.unreachableInstances += other.UnreachableInstancesCount;
				this.unreachableBytes += other.UnreachableBytesCount;
				this.disposedInstances += other.DisposedInstancesCount;
				this.memoryLeakInstances += other.MemoryLeakInstancesCount;
			}
		}
	}
}
