/*
 * Adds a collected instance count and byte total to LiveGenerationComparedInfo, so live,
 * per-generation and collected counters sit together, as Flags reports. At each level the
 * constructor and AddCore handle only their own group after the base has run, gated on the
 * matching bit.
 */
using GaltaVan.Profiler.Memory;

namespace A
{
	internal class LiveCollectedGenerationComparedInfo : LiveGenerationComparedInfo
	{
		private int collectedInstances;

		private long collectedBytes;

		internal LiveCollectedGenerationComparedInfo(CompactComparedInfo source) : base(source)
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
				return ComparedInfoFlags.Instance | ComparedInfoFlags.Collected | ComparedInfoFlags.Generation;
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
		/// Records one collected instance: two calls with sizes 16 and 48 leave a count of 2 and a
		/// total of 64 bytes.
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
