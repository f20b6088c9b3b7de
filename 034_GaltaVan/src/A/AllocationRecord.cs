using System.IO;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.IO;

namespace A
{
	internal struct AllocationRecord
	{
		internal readonly GaltaVan.Metadata.Managed.RuntimeTypeId TypeId;
		internal readonly uint AllocationCount;
		internal readonly GaltaVan.Profiler.CallStackId CallStackId;
		internal readonly long AllocatedBytes;

		public AllocationRecord(BufferReader reader, int version)
		{
			this.TypeId = new GaltaVan.Metadata.Managed.RuntimeTypeId(reader.ReadUInt32());
			this.AllocationCount = reader.ReadUInt32();
			this.CallStackId = new GaltaVan.Profiler.CallStackId(reader.ReadUInt32());
			// Format 1105 and later stores the byte total as an Int64; older data is read as an
			// Int32. Write always emits the long field, whatever version was read.
			if (version >= 1105)
			{
				this.AllocatedBytes = reader.ReadInt64();
				return;
			}

			this.AllocatedBytes = reader.ReadInt32();
		}

		internal void Write(BinaryWriter writer)
		{
			// Field order must match the constructor's read order: type id, count, call stack id,
			// bytes.
			writer.Write(this.TypeId.ToUInt32());
			writer.Write(this.AllocationCount);
			writer.Write(this.CallStackId.ToUInt32());
			writer.Write(this.AllocatedBytes);
		}
	}
}
