/*
 * Converts a root path of concrete instances into a root path of their types, looking up each
 * instance's managed type in the comparison's primary process. Options decide whether array
 * element fields keep their indexes and whether a GC handle root keeps its handle id. The
 * resulting path is always marked RootPathTrunc.None.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using A;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;

namespace GaltaVan.Profiler.Memory
{
	public sealed class InstanceRootPath :
		RootPath<TypeInstanceId>, System.IEquatable<InstanceRootPath>
	{
		public InstanceRootPath(RootPathEntry<TypeInstanceId>[] instances, RootReferrer rootReferee)
			: base(instances, rootReferee)
		{
		}

		public TypeRootPath ToTypeRootPath(ProfilerComparison comparison, TypeRootPathOptions options)
		{
			IReadOnlyList<RootPathEntry<TypeInstanceId>> entries = this.Entries;
			RootPathEntry<ManagedType>[] classEntries = new RootPathEntry<ManagedType>[entries.Count];
			ProfiledProcess primaryProcess = comparison.PrimaryProcess;
			RootReferrer rootReferrer;
			for (int i = 0; i < classEntries.Length; ++i)
			{
				RootPathEntry<TypeInstanceId> entry = entries[i];
				TypeInstanceAccessor instance = comparison.GetTypeInstanceAccessor(entry.Value);
				// Every entry must resolve to instance data; a single unknown id aborts the whole
				// conversion with InvalidOperationException.
				if (!instance.HasInstanceData)
				{
					throw new System.InvalidOperationException("Unknown instance id in InstanceRootPath");
				}

				ManagedType managedType = primaryProcess.GetManagedType(instance.TypeId);
				InlineValueCollection<StructuredField> references = entry.StoredReferenceFields;
				// Without IncludeArrayIndexes, array index fields are stripped of their indexes
				// and duplicates are dropped, so references through elements [0] and [3] of the
				// same field collapse into one StructuredField. Non-array fields pass through,
				// deduplicated too; the dictionary serves only as a set.
				if (managedType.IsArray && (options & TypeRootPathOptions.IncludeArrayIndexes) == 0)
				{
					Dictionary<StructuredField, bool> filteredReferences = new Dictionary<StructuredField, bool>();
					foreach (var referenceField in entry.ReferenceFields)
					{
						if (referenceField.Field is ArrayIndexField arrayIndex)
						{
							var withoutIndices = new StructuredField(arrayIndex.RemoveArrayIndices(), referenceField.NestedStructuredField);
							if (withoutIndices != null && !filteredReferences.ContainsKey(withoutIndices))
							{
								filteredReferences.Add(withoutIndices, true);
							}
						}
						else if (!filteredReferences.ContainsKey(referenceField))
						{
							filteredReferences.Add(referenceField, true);
						}
					}

					references = new InlineValueCollection<StructuredField>(filteredReferences.Keys);
				}

				classEntries[i] = new RootPathEntry<ManagedType>(managedType, references, entry.ReferenceFieldsTruncated);
			}

			rootReferrer = this.RootReferrer;
			// Without IncludeGcHandleId, a GC handle root is replaced by a new referrer that keeps
			// only the root flags and uses TypeInstanceId.Empty as its id. Other referrers are
			// kept as they are.
			if ((options & TypeRootPathOptions.IncludeGcHandleId) == 0)
			{
				if (rootReferrer is GCHandleRootReferrer handleReferrer)
				{
					rootReferrer = new GCHandleRootReferrer(TypeInstanceId.Empty, handleReferrer.RootFlags, null);
				}
			}

			return new TypeRootPath(
				new ReadOnlyCollection<RootPathEntry<ManagedType>>(classEntries),
				rootReferrer,
				RootPathTrunc.None);
		}

		public bool Equals(InstanceRootPath other)
		{
			return this.Equals(other, false);
		}
	}
}
