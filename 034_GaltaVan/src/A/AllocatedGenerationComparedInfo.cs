/*
 * Adds per-generation allocation counters, for generations 0, 1 and 2 and a large bucket, to the
 * allocation counts of AllocatedComparedInfo. The constructor and AddCore first let the base
 * handle the Alloc group, then copy or add the four generation counters only when the Generation
 * bit is set. Single allocations arrive one at a time through AddGenerationInstanceCore, and bulk
 * counts through AddGenAllocsCore.
 */
using GaltaVan.Profiler.Memory;
using System;

namespace A
{
	internal class AllocatedGenerationComparedInfo : AllocatedComparedInfo
	{
		private int gen0Allocs;

		private int gen1Allocs;

		private int gen2Allocs;

		private int largeAllocs;

		internal AllocatedGenerationComparedInfo(CompactComparedInfo source) : base(source)
		{
			if ((source.Flags & ComparedInfoFlags.Generation) != 0)
			{
				this.gen0Allocs = source.Gen0AllocsCount;
				this.gen1Allocs = source.Gen1AllocsCount;
				this.gen2Allocs = source.Gen2AllocsCount;
				this.largeAllocs = source.LargeAllocsCount;
			}
		}

		internal override ComparedInfoFlags Flags
		{
			get
			{
				return ComparedInfoFlags.Alloc | ComparedInfoFlags.Generation;
			}
		}

		public override int Gen0AllocsCount
		{
			get
			{
				return this.gen0Allocs;
			}
		}

		public override int Gen1AllocsCount
		{
			get
			{
				return this.gen1Allocs;
			}
		}

		public override int Gen2AllocsCount
		{
			get
			{
				return this.gen2Allocs;
			}
		}

		public override int LargeAllocsCount
		{
			get
			{
				return this.largeAllocs;
			}
		}

		protected override void AddGenAllocsCore(int nGen0, int nGen1, int nGen2, int nLarge)
		{
			this.gen0Allocs += nGen0;
			this.gen1Allocs += nGen1;
			this.gen2Allocs += nGen2;
			this.largeAllocs += nLarge;
		}

		/// <summary>
		/// Maps a generation number to one counter: 0, 1 and 2 go to the matching field and 3 goes
		/// to largeAllocs, so generation 3 raises LargeAllocsCount by one. Any other value, such as
		/// 4 or -1, throws ArgumentException and changes nothing.
		/// </summary>
		protected override void AddGenerationInstanceCore(int generation)
		{
			switch (generation)
			{
			case 0:
				this.gen0Allocs++;
				return;
			case 1:
				this.gen1Allocs++;
				return;
			case 2:
				this.gen2Allocs++;
				return;
			case 3:
				this.largeAllocs++;
				return;
			default:
				throw new ArgumentException("Generation must be 0, 1, 2, or 3.", "generation");
			}
		}

		internal override void AddCore(CompactComparedInfo other, ComparedInfoFlags flags)
		{
			base.AddCore(other, flags);
			if ((flags & ComparedInfoFlags.Generation) != 0)
			{
				this.gen0Allocs += other.Gen0AllocsCount;
				this.gen1Allocs += other.Gen1AllocsCount;
				this.gen2Allocs += other.Gen2AllocsCount;
				this.largeAllocs += other.LargeAllocsCount;
			}
		}
	}
}
