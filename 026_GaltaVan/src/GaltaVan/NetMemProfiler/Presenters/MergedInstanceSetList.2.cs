/*
 * Supplies the cell values for the compared instance-set list. GetValue maps a column name from
 * the static properties table to a value for one row, which may be a single type, a type, a
 * resource or a filter. When the merged result is shown, resource rows switch to their associated
 * counts; otherwise non-memory resources give null for their byte columns. The view mode turns
 * allocation columns into rates or into fractions of all allocations. AssignAnalysisResult fills
 * the per-type issue cache that the AnalysisIssue column and GetCachedTypeIssues read, so issue
 * counts appear only after it has run.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Profiler.Memory.Analysis;
using Profiler.Views;


namespace GaltaVan.NetMemProfiler.Presenters
{
	internal sealed partial class MergedInstanceSetList : ComponentPropertyDescriptor
	{
		public override object GetValue(object component, string field)
		{

			// A component of another type makes this cast throw InvalidCastException. The two
			// as-casts below give null when the row is not a type or a resource, and the cases
			// test those nulls.
			ComparedInstanceSetInfo compInstSet = (ComparedInstanceSetInfo)component;

			ComparedTypeInfo compTypeInfo = compInstSet as ComparedTypeInfo;
			ComparedResourceInfo compResourceInfo = compInstSet as ComparedResourceInfo;

			// Cases that break, and field names with no case, fall through to the null returned at
			// the end.
			switch (field)
			{
				case "IsResource":
					return compResourceInfo != null;

				case "IsFilter":
					return compInstSet is ComparedFilterInfo;

				case "AnalysisIssue":
					ComparedSingleTypeInfo compSingleTypeInfo2 = compInstSet as ComparedSingleTypeInfo;
					AnalysisIssueSet cachedIssues;
					// Only single-type rows can carry issues. The count comes from the cache
					// filled by AssignAnalysisResult, and null is returned when the type has no
					// cached set.
					if (compSingleTypeInfo2 != null && m_cachedTypeIssues.TryGetValue(compSingleTypeInfo2.TypeInfo, out cachedIssues))
						return cachedIssues.Count;
					else
						return null;

				case "Namespace":
					ComparedSingleTypeInfo compSingleTypeInfo = compInstSet as ComparedSingleTypeInfo;

					// Type rows get their namespace and resource rows their system name; the
					// ColumnValue kind tells the two apart.
					if (compSingleTypeInfo != null)
						return new ColumnValue(ValueKind.Type, nameProvider.GetNamespace(compSingleTypeInfo.TypeInfo));

					if (compResourceInfo != null)
						return new ColumnValue(ValueKind.Resource, compResourceInfo.Resource.SystemName);

					break;

				case "AssemblyOrModule":
					ComparedSingleTypeInfo compSingleTypeInfo3 = compInstSet as ComparedSingleTypeInfo;

					if (compSingleTypeInfo3 != null)
						return new ColumnValue(ValueKind.Type, DisplayNames.GetAssemblyName(compSingleTypeInfo3.TypeInfo.Assembly));

					if (compResourceInfo != null)
					{
						PresenterBase owner = (PresenterBase)m_owner;
						// Without a session the module list is null, and that null is passed on to
						// GetModulesName as is.
						UnmanagedModule[] modules = owner.Session != null ? owner.Session.GetResourceModules(compResourceInfo.Resource) : null;
						return new ColumnValue(ValueKind.Resource, DisplayNames.GetModulesName(modules));
					}

					break;

				case "FullName":
					return compInstSet.FullName;

				case "Name":
					ComparedSingleTypeInfo compSingleTypeInfo4 = compInstSet as ComparedSingleTypeInfo;

					if (compSingleTypeInfo4 != null)
						return nameProvider.GetNestedName(compSingleTypeInfo4.TypeInfo);

					if (compResourceInfo != null)
						return compResourceInfo.Resource.ResourceName;
					break;

				case "LiveInstancesCount":
					// When the merged result is shown, resource rows report the counts of their
					// associated instances instead of their own. The next two columns use the same
					// rule.
					if (viewState.IsMergedResultShown() && compResourceInfo != null)
						return compResourceInfo.AssociatedLiveInstancesCount;
					else
						return compInstSet.LiveInstancesCount;

				case "NewLiveInstancesCount":
					if (viewState.IsMergedResultShown() && compResourceInfo != null)
						return compResourceInfo.AssociatedNewLiveInstancesCount;
					else
						return compInstSet.NewLiveInstancesCount;

				case "RemovedLiveInstancesCount":
					if (viewState.IsMergedResultShown() && compResourceInfo != null)
						return compResourceInfo.AssociatedRemovedLiveInstancesCount;
					else
						return compInstSet.RemovedLiveInstancesCount;

				case "DeltaLiveInstancesCount":
					if (compResourceInfo != null)
					{
						// For resources, dual sessions leave the delta empty. This check comes
						// before the merged-mode check, so it applies in both modes.
						if (m_dualSessions)
							return null;

						if (viewState.IsMergedResultShown())
							return compResourceInfo.AssociatedDeltaLiveInstancesCount;
					}
					return compInstSet.DeltaLiveInstancesCount;

				case "LiveBytesCount":
					// In merged mode resource rows use associated bytes. Otherwise only memory
					// resources have a byte count, and other resources give null. The following
					// byte and size columns use the same pattern.
					if (compResourceInfo != null)
					{
						if (viewState.IsMergedResultShown())
							return compResourceInfo.AssociatedLiveBytesCount;
						else
							return compResourceInfo.Resource.IsMemoryResource ? compInstSet.LiveBytesCount : null;
					}
					else
					{
						return compInstSet.LiveBytesCount;
					}

				case "NewLiveBytesCount":
					if (compResourceInfo != null)
					{
						if (viewState.IsMergedResultShown())
							return compResourceInfo.AssociatedNewLiveBytesCount;
						else
							return compResourceInfo.Resource.IsMemoryResource ? compInstSet.NewBytesCount : null;
					}
					else
					{
						return compInstSet.NewBytesCount;
					}

				case "RemovedLiveBytesCount":
					if (compResourceInfo != null)
					{
						if (viewState.IsMergedResultShown())
							return compResourceInfo.AssociatedRemovedLiveBytesCount;
						else
							return compResourceInfo.Resource.IsMemoryResource ? compInstSet.RemovedBytesCount : null;
					}
					else
					{
						return compInstSet.RemovedBytesCount;
					}

				case "MaxSize":
					if (compResourceInfo != null)
					{
						// An associated size may be missing, and then the column stays empty
						// rather than showing a value.
						if (viewState.IsMergedResultShown())
							return compResourceInfo.HasAssociatedSize ? compResourceInfo.AssociatedMaxSize : null;
						else
							return compResourceInfo.Resource.IsMemoryResource ? compInstSet.MaxSize : null;
					}
					else
					{
						return compInstSet.MaxSize;
					}

				case "MinSize":
					if (compResourceInfo != null)
					{
						if (viewState.IsMergedResultShown())
							return compResourceInfo.HasAssociatedSize ? compResourceInfo.AssociatedMinSize : null;
						else
							return compResourceInfo.Resource.IsMemoryResource ? compInstSet.MinSize : null;
					}
					else
					{
						return compInstSet.MinSize;
					}

				case "DeltaLiveBytesCount":
					if (compResourceInfo != null)
					{
						if (m_dualSessions)
							return null;

						if (viewState.IsMergedResultShown())
							return compResourceInfo.HasAssociatedSize ? compResourceInfo.AssociatedDeltaLiveBytesCount : null;
						else
							return compResourceInfo.Resource.IsMemoryResource ? compInstSet.DeltaLiveBytesCount : null;
					}
					else
					{
						return compInstSet.DeltaLiveBytesCount;
					}

				case "AllocatedInstancesCount":
					double? allocatedInstsCount;
					if (viewState.IsMergedResultShown() && compResourceInfo != null)
						allocatedInstsCount = compResourceInfo.AssociatedAllocatedInstancesCount;
					else
					{
						int? allocInstCount = compInstSet.AllocatedInstancesCount;
						// The int? count is widened to double? so that a rate can be fractional;
						// null stays null.
						allocatedInstsCount = allocInstCount.HasValue ? (double?)allocInstCount.Value : null;
					}

					if (viewState.IsRateMode())
					{
						// Lifted division keeps null as null. For example, 120 allocations with
						// timeBetweenSnapShots of 60 give 2.0.
						allocatedInstsCount = allocatedInstsCount / timeBetweenSnapShots;
					}

					return allocatedInstsCount;

				case "AllocatedBytesCount":

					double? allocBytesCount;
					// Outside merged mode, non-memory resources have no allocated bytes and give
					// null.
					if (compResourceInfo != null)
					{
						if (viewState.IsMergedResultShown())
							allocBytesCount = compResourceInfo.AssociatedAllocatedBytesCount;
						else if (compResourceInfo.Resource.IsMemoryResource)
						{
							long? abc = compInstSet.AllocatedBytesCount;
							allocBytesCount = abc.HasValue ? (double?)abc.Value : null;
						}
						else
							allocBytesCount = null;
					}
					else
					{
						long? abc = compInstSet.AllocatedBytesCount;
						allocBytesCount = abc.HasValue ? (double?)abc.Value : null;
					}

					if (viewState.IsRateMode())
					{
						allocBytesCount = allocBytesCount / timeBetweenSnapShots;
					}

					return allocBytesCount;

				case "DisposedInstancesCount":
					// The disposal, finalization, leak, unreachable, peak, collected and held
					// columns apply only to rows that are a ComparedTypeInfo; other rows give
					// null.
					return compTypeInfo != null ? compTypeInfo.DisposedInstancesCount : null;

				case "NewDisposedInstancesCount":
					return compTypeInfo != null ? compTypeInfo.NewDisposedInstancesCount : null;

				case "RemovedDisposedInstancesCount":
					return compTypeInfo != null ? compTypeInfo.RemovedDisposedInstancesCount : null;

				case "DeltaDisposedInstancesCount":
					return compTypeInfo != null ? compTypeInfo.DeltaDisposedInstancesCount : null;

				case "UndisposedInstancesCount":
					return compTypeInfo != null ? compTypeInfo.UndisposedInstancesCount : null;

				case "DeltaUndisposedInstancesCount":
					return compTypeInfo != null ? compTypeInfo.DeltaUndisposedInstancesCount : null;

				case "FinalizedInstancesCount":
					return compTypeInfo != null ? compTypeInfo.FinalizedInstancesCount : null;

				case "DeltaFinalizedInstancesCount":
					return compTypeInfo != null ? compTypeInfo.DeltaFinalizedInstancesCount : null;

				case "MemoryLeakInstancesCount":
					return compTypeInfo != null ? compTypeInfo.MemoryLeakInstancesCount : null;

				case "DeltaMemoryLeakInstancesCount":
					return compTypeInfo != null ? compTypeInfo.DeltaMemoryLeakInstancesCount : null;

				case "Gen0AllocsCount":
				case "Gen1AllocsCount":
				case "Gen2AllocsCount":
				case "LargeAllocsCount":
					// Generation columns exist only for type rows.
					if (compTypeInfo == null)
						return null;

					double? allocCount = null;

					switch (field)
					{
						case "Gen0AllocsCount":
							allocCount = compTypeInfo.Gen0AllocsCount;
							break;

						case "Gen1AllocsCount":
							allocCount = compTypeInfo.Gen1AllocsCount;
							break;

						case "Gen2AllocsCount":
							allocCount = compTypeInfo.Gen2AllocsCount;
							break;

						case "LargeAllocsCount":
							allocCount = compTypeInfo.LargeAllocsCount;
							break;
					}

					// Frequency mode takes precedence over rate mode and gives each generation's
					// count as a share of all allocations. For example, 30 Gen0 allocations out of
					// 120 give 0.25.
					if (viewState.IsFrequencyMode())
					{
						// With zero allocations the column is left empty rather than dividing by
						// zero. A null allocation count makes the division below yield null.
						if (compInstSet.AllocatedInstancesCount == 0 && compInstSet.AllocatedInstancesCount.HasValue)
							return null;

						allocCount = allocCount / compInstSet.AllocatedInstancesCount;
					}
					else if (viewState.IsRateMode())
					{
						allocCount = allocCount / timeBetweenSnapShots;
					}

					return allocCount;

				case "UnreachableInstancesCount":
					return compTypeInfo != null ? compTypeInfo.UnreachableInstancesCount : null;

				case "UnreachableBytesCount":
					return compTypeInfo != null ? compTypeInfo.UnreachableBytesCount : null;

				case "PeakInstancesCount":
					return compTypeInfo != null ? compTypeInfo.PeakInstancesCount : null;

				case "PeakBytesCount":
					return compTypeInfo != null ? compTypeInfo.PeakBytesCount : null;

				case "CollectedInstancesCount":
					return compTypeInfo != null ? compTypeInfo.CollectedInstancesCount : null;

				case "CollectedBytesCount":
					return compTypeInfo != null ? compTypeInfo.CollectedBytesCount : null;

				case "HeldInstancesCount":
					return compTypeInfo != null ? compTypeInfo.HeldInstancesCount : null;

				case "HeldBytesCount":
					return compTypeInfo != null ? compTypeInfo.HeldBytesCount : null;
			}

			return null;
		}

		internal void AssignAnalysisResult(IDictionary<ManagedType, FoundAnalysisIssue[]> typeIssues)
		{
			// Clearing first means that types missing from a new result lose their old issues. A
			// null dictionary leaves the cache empty.
			m_cachedTypeIssues.Clear();
			if (typeIssues != null)
			{
				foreach (KeyValuePair<ManagedType, FoundAnalysisIssue[]> typeIssuePair in typeIssues)
				{
					ManagedType type = typeIssuePair.Key;
					FoundAnalysisIssue[] issues = typeIssuePair.Value;

					// Types with a null or empty issue array are not cached, so their
					// AnalysisIssue cell stays null rather than showing zero.
					if (issues != null && issues.Length > 0)
						m_cachedTypeIssues.Add(type, new AnalysisIssueSet(issues));
				}
			}
		}

		internal AnalysisIssueSet GetCachedTypeIssues(ManagedType managedType)
		{
			AnalysisIssueSet cachedIssues;
			// When the type is not cached, the out value is its type's default, and that default
			// is returned as is.
			m_cachedTypeIssues.TryGetValue(managedType, out cachedIssues);

			return cachedIssues;
		}

		static MergedInstanceSetList()
		{
			// The column names here must match the case strings in GetValue, because a name
			// without a case always reads as null. Allocation and generation columns are declared
			// double because rate and frequency modes make them fractional.
			properties = new PropertyDefinition[]{
				 new PropertyDefinition("IsResource", typeof(bool)),
				 new PropertyDefinition("IsFilter", typeof(bool)),
				 new PropertyDefinition("AssemblyOrModule", typeof(string)),

				 new PropertyDefinition("AnalysisIssue", typeof(int)),

				 new PropertyDefinition("Namespace", typeof(string)),
				 new PropertyDefinition("Name", typeof(string)),
				 new PropertyDefinition("FullName", typeof(string)),

				 new PropertyDefinition("LiveInstancesCount", typeof(int)),
				 new PropertyDefinition("NewLiveInstancesCount", typeof(int)),
				 new PropertyDefinition("RemovedLiveInstancesCount", typeof(int)),
				 new PropertyDefinition("DeltaLiveInstancesCount", typeof(int)),

				 new PropertyDefinition("LiveBytesCount", typeof(long)),
				 new PropertyDefinition("NewLiveBytesCount", typeof(Int64)),
				 new PropertyDefinition("RemovedLiveBytesCount", typeof(Int64)),

				 new PropertyDefinition("MaxSize", typeof(Int64)),
				 new PropertyDefinition("MinSize", typeof(Int64)),
				 new PropertyDefinition("DeltaLiveBytesCount", typeof(Int64)),

				 new PropertyDefinition("AllocatedInstancesCount", typeof(double)),
				 new PropertyDefinition("AllocatedBytesCount", typeof(double)),

				 new PropertyDefinition("DisposedInstancesCount", typeof(int)),
				 new PropertyDefinition("NewDisposedInstancesCount", typeof(int)),
				 new PropertyDefinition("RemovedDisposedInstancesCount", typeof(int)),
				 new PropertyDefinition("DeltaDisposedInstancesCount", typeof(int)),
				 new PropertyDefinition("UndisposedInstancesCount", typeof(int)),
				 new PropertyDefinition("DeltaUndisposedInstancesCount", typeof(int)),

				 new PropertyDefinition("FinalizedInstancesCount", typeof(int)),
				 new PropertyDefinition("DeltaFinalizedInstancesCount", typeof(int)),

				 new PropertyDefinition("MemoryLeakInstancesCount", typeof(int)),
				 new PropertyDefinition("DeltaMemoryLeakInstancesCount", typeof(int)),

				 new PropertyDefinition("Gen0AllocsCount", typeof(double)),
				 new PropertyDefinition("Gen1AllocsCount", typeof(double)),
				 new PropertyDefinition("Gen2AllocsCount", typeof(double)),
				 new PropertyDefinition("LargeAllocsCount", typeof(double)),

				 new PropertyDefinition("UnreachableInstancesCount", typeof(int)),
				 new PropertyDefinition("UnreachableBytesCount", typeof(Int64)),

				 new PropertyDefinition("PeakInstancesCount", typeof(int)),
				 new PropertyDefinition("PeakBytesCount", typeof(long)),

				 new PropertyDefinition("CollectedInstancesCount", typeof(int)),
				 new PropertyDefinition("CollectedBytesCount", typeof(Int64)),

				 new PropertyDefinition("HeldInstancesCount", typeof(int)),
				 new PropertyDefinition("HeldBytesCount", typeof(Int64))
			};
		}
	}
}
