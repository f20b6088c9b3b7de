/*
 * Records that one field of an instance refers to a target instance. It resolves a field index to
 * a StructuredField either from the process's custom fields or from the runtime type's reference
 * fields.
 */
using System;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Metadata.Managed;

namespace A
{
	internal struct InstanceFieldReference
	{
		private int fieldIndex;

		private GaltaVan.Profiler.Memory.TypeInstanceId targetInstanceId;

		internal InstanceFieldReference(int fieldIndex, GaltaVan.Profiler.Memory.TypeInstanceId targetInstanceId)
		{
			this.fieldIndex = fieldIndex;
			this.targetInstanceId = targetInstanceId;
		}

		internal int FieldIndex
		{
			get
			{
				return this.fieldIndex;
			}
		}

		internal GaltaVan.Profiler.Memory.TypeInstanceId TargetInstanceId
		{
			get
			{
				return this.targetInstanceId;
			}
		}

		internal static GaltaVan.Metadata.Managed.StructuredField GetStructuredField(int fieldIndex, GaltaVan.Metadata.Managed.RuntimeType runtimeType, GaltaVan.Profiler.ProfiledProcess process, GaltaVan.Metadata.Managed.ArrayLayout arrayLayout, bool includeArrayIndices)
		{
			// Bit 30 (0x40000000) of the index chooses the source. With that bit set, the whole
			// index, bit included, goes to process.GetCustomField. Otherwise, for example with
			// index 5, runtimeType.GetReferenceField(5, ...) resolves it using the array layout
			// and the index option.
			if ((fieldIndex & 1073741824) != 0)
			{
				return process.GetCustomField((uint)fieldIndex);
			}
			return runtimeType.GetReferenceField(fieldIndex, arrayLayout, includeArrayIndices);
		}

		internal GaltaVan.Metadata.Managed.StructuredField GetStructuredField(GaltaVan.Metadata.Managed.RuntimeType runtimeType, GaltaVan.Profiler.ProfiledProcess process, GaltaVan.Metadata.Managed.ArrayLayout arrayLayout, bool includeArrayIndices)
		{
			return InstanceFieldReference.GetStructuredField(this.fieldIndex, runtimeType, process, arrayLayout, includeArrayIndices);
		}
	}
}
