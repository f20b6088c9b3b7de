/*
 * Counts live instances and bytes, plus the subset marked New, and is the base of every Live class
 * in this document. AddInstanceCore classifies one instance by its InstanceState bits. AddCore
 * merges another info's totals when the Instance bit is requested, and the constructor copies the
 * same four values from source only when source carries Instance.
 */
using GaltaVan.Profiler.Memory;

namespace A
{
	internal class LiveComparedInfo : CompactComparedInfo
	{
		private int liveInstances;

		private long liveBytes;

		private int newLiveInstances;

		private long newLiveBytes;

		internal LiveComparedInfo(CompactComparedInfo source)
		{
			if ((source.Flags & ComparedInfoFlags.Instance) != 0)
			{
				this.liveInstances = source.LiveInstancesCount;
				this.liveBytes = source.LiveBytesCount;
				this.newLiveInstances = source.NewLiveInstancesCount;
				this.newLiveBytes = source.NewLiveBytesCount;
			}
		}

		internal override ComparedInfoFlags Flags
		{
			get
			{
				return ComparedInfoFlags.Instance;
			}
		}

		public override int LiveInstancesCount
		{
			get
			{
				return this.liveInstances;
			}
		}

		public override long LiveBytesCount
		{
			get
			{
				return this.liveBytes;
			}
		}

		public override int NewLiveInstancesCount
		{
			get
			{
				return this.newLiveInstances;
			}
		}

		public override long NewLiveBytesCount
		{
			get
			{
				return this.newLiveBytes;
			}
		}

		/// <summary>
		/// Only reachable instances count here, and New is examined inside that branch, so the New
		/// counters stay a subset of the live ones. For example, Reachable|New with size 40 adds 1
		/// and 40 to both pairs, while New alone adds nothing.
		/// </summary>
		protected override void AddInstanceCore(InstanceState state, long size)
		{
			if ((state & InstanceState.Reachable) != 0)
			{
				this.liveInstances++;
				this.liveBytes += size;
				if ((state & InstanceState.New) != 0)
				{
					this.newLiveInstances++;
					this.newLiveBytes += size;
				}
			}
		}

		internal override void AddCore(CompactComparedInfo other, ComparedInfoFlags flags)
		{
			if ((flags & ComparedInfoFlags.Instance) != 0)
			{
				this.liveInstances += other.LiveInstancesCount;
				this.liveBytes += other.LiveBytesCount;
				this.newLiveInstances += other.NewLiveInstancesCount;
				this.newLiveBytes += other.NewLiveBytesCount;
			}
		}
	}
}
