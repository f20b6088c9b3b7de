/*
 * Holds one row of allocation statistics for one runtime type and call stack in a memory snapshot.
 * A row is read from generation data or profile data, or built directly, and Write stores it as
 * eight 32-bit values. The two reading constructors and Write use the same field order: type, call
 * stack, allocated size, allocated, allocation count, free count, string size, array size.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using GaltaVan.Collections;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler
{
	/// <summary>
	/// Immutable: every field is readonly and is set only by a constructor.
	/// </summary>
	internal struct MemorySnapshotEntry
	{
		private readonly int allocated;
		private readonly RuntimeTypeId runtimeTypeId;
		private readonly int allocatedStringSize;
		private readonly int allocatedArraySize;
		private readonly int allocationCount;
		private readonly int freeCount;
		private readonly uint allocatedSize;
		private readonly CallStackId callStackId;

		internal MemorySnapshotEntry(GenerationData generationData, StreamIndexMap callStackIndexMap)
		{
			this.runtimeTypeId = new RuntimeTypeId(generationData.ReadUInt32());
			// The raw call stack id from the generation data is translated through the index map,
			// while the reader constructor keeps the id as read.
			this.callStackId = callStackIndexMap.GetValue(new CallStackId(generationData.ReadUInt32()));
			this.allocatedSize = generationData.ReadUInt32();
			this.allocated = generationData.ReadInt32();
			this.allocationCount = generationData.ReadInt32();
			this.freeCount = generationData.ReadInt32();
			this.allocatedStringSize = generationData.ReadInt32();
			this.allocatedArraySize = generationData.ReadInt32();
		}

		/// <summary>
		/// Takes already-resolved ids, so no mapping or version handling happens here.
		/// </summary>
		internal MemorySnapshotEntry(RuntimeTypeId runtimeTypeId, CallStackId callStackId, uint allocatedSize, int allocated,
			int allocationCount, int freeCount, int allocatedStringSize, int allocatedArraySize)
		{
			this.runtimeTypeId = runtimeTypeId;
			this.callStackId = callStackId;
			this.allocatedSize = allocatedSize;
			this.allocated = allocated;
			this.allocatedStringSize = allocatedStringSize;
			this.allocatedArraySize = allocatedArraySize;
			this.allocationCount = allocationCount;
			this.freeCount = freeCount;
		}

		internal MemorySnapshotEntry(ProfileDataReader reader, int version)
		{
			this.runtimeTypeId = new RuntimeTypeId(reader.ReadUInt32());
			this.callStackId = new CallStackId(reader.ReadUInt32());
			// Data below version 800 has no allocated-size field, so reading one would consume the
			// allocated count; the size becomes 0 instead.
			if (version >= 800)
			{
				this.allocatedSize = reader.ReadUInt32();
			}
			else
			{
				this.allocatedSize = 0;
			}
			this.allocated = reader.ReadInt32();
			this.allocationCount = reader.ReadInt32();
			this.freeCount = reader.ReadInt32();
			this.allocatedStringSize = reader.ReadInt32();
			this.allocatedArraySize = reader.ReadInt32();
		}

		internal int Allocated
		{
			get { return allocated; }
		}

		internal uint AllocatedSize
		{
			get { return allocatedSize; }
		}

		internal RuntimeTypeId RuntimeTypeId
		{
			get { return runtimeTypeId; }
		}

		internal int AllocationCount
		{
			get { return allocationCount; }
		}

		internal int FreeCount
		{
			get { return freeCount; }
		}

		internal int AllocatedStringSize
		{
			get { return allocatedStringSize; }
		}

		internal int AllocatedArraySize
		{
			get { return allocatedArraySize; }
		}

		internal CallStackId CallStackId
		{
			get { return callStackId; }
		}

		/// <summary>
		/// Always writes the allocated size, so the output matches the layout the reader
		/// constructor expects for version 800 and above.
		/// </summary>
		internal void Write(BinaryWriter writer)
		{
			writer.Write(this.runtimeTypeId.ToUInt32());
			writer.Write(this.callStackId.ToUInt32());
			writer.Write(this.allocatedSize);
			writer.Write(this.allocated);
			writer.Write(this.allocationCount);
			writer.Write(this.freeCount);
			writer.Write(this.allocatedStringSize);
			writer.Write(this.allocatedArraySize);
		}
	}
}
