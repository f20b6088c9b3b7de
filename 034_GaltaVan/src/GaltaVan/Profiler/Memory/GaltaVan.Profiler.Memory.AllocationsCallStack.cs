/*
 * Reads one call stack's allocation summary from a buffer as a UInt32 call stack id, an Int32
 * instance count and an Int64 byte count. The three values are read in that order, 16 bytes in
 * all, and are read-only afterwards.
 */
using System;
using A;
using GaltaVan.Profiler;
using GaltaVan.IO;

namespace GaltaVan.Profiler.Memory
{
	public class AllocationsCallStack
	{
		private readonly CallStackId callStackId;
		private readonly int allocatedInstancesCount;
		private readonly long allocatedBytesCount;

		internal AllocationsCallStack(BufferReader reader)
		{
			this.callStackId = new CallStackId(reader.ReadUInt32());
			this.allocatedInstancesCount = reader.ReadInt32();
			this.allocatedBytesCount = reader.ReadInt64();
		}

		internal CallStackId CallStackId
		{
			get
			{
				return this.callStackId;
			}
		}

		public int AllocatedInstancesCount
		{
			get
			{
				return this.allocatedInstancesCount;
			}
		}

		public long AllocatedBytesCount
		{
			get
			{
				return this.allocatedBytesCount;
			}
		}
	}
}
