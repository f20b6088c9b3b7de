/*
 * Extends the live counters with a count and byte total of collected instances. The constructor
 * copies the Collected pair from source only when source.Flags includes it.
 * AddCollectedInstanceCore records one collection at a time, while AddCore, after the base has
 * added the Instance group, sums another info's pair when the flags argument asks for it.
 */
using GaltaVan.Profiler.Memory;

namespace A
{
	internal class LiveCollectedComparedInfo : LiveComparedInfo
	{
		private int collectedInstances;

		private long collectedBytes;

		internal LiveCollectedComparedInfo(CompactComparedInfo source) : base(source)
		{
			if ((source.Flags & ComparedInfoFlags.Collected) != 0)
			{
				this.collectedInstances = source.CollectedInstancesCount;
				this.collectedBytes = source.CollectedBytesCount;
			}
		}

		internal override ComparedInfoFlags Flags
		{
			get
			{
				return ComparedInfoFlags.Instance | ComparedInfoFlags.Collected;
			}
		}

		public override int CollectedInstancesCount
		{
			get
			{
				return this.collectedInstances;
			}
		}

		public override long CollectedBytesCount
		{
			get
			{
				return this.collectedBytes;
			}
		}

		/// <summary>
		/// One call per collected instance; size is added to the byte total as given.
		/// </summary>
		protected override void AddCollectedInstanceCore(long size)
		{
			this.collectedInstances++;
			this.collectedBytes += size;
		}

		internal override void AddCore(CompactComparedInfo other, ComparedInfoFlags flags)
		{
			base.AddCore(other, flags);
			if ((flags & ComparedInfoFlags.Collected) != 0)
			{
				this.collectedInstances += other.CollectedInstancesCount;
				this.collectedBytes += other.CollectedBytesCount;
			}
		}
	}
}
