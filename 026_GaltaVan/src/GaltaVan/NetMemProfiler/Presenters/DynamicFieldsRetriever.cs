/*
 * Serves per-instance columns for a memory snapshot comparison from lookup tables supplied at
 * construction: reachable size, held size and analysis issue level. Each lookup returns null when
 * there is no entry. Value text is built only for primitive and value-type instances, using
 * PresentersCommon. That text is memoised per instance id, so later lookups by id or by instance
 * skip formatting.
 */
#region Using directives


using System.Collections.Generic;

using GaltaVan;
using GaltaVan.Profiler.Memory;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;

using GaltaVan.ApplicationFramework;

using GaltaVan.Profiler.Memory.Analysis;





using GaltaVan.Profiler.Presenters;
using GaltaVan.IO;
#endregion //using directives

namespace GaltaVan.NetMemProfiler.Presenters
{
	internal sealed class DynamicFieldsRetriever : IDynamicInstanceFieldsRetriever
	{
		private ProfilerComparison m_comparison;

		/// <summary>
		/// Passed to PresentersCommon when it formats an instance's value text.
		/// </summary>
		private NameProvider nameProvider;
		/// <summary>
		/// Shared with its supplier, so reads happen under a lock on this dictionary.
		/// </summary>
		private IDictionary<TypeInstanceId, ExtendedSize> m_sizeWithChildren;
		/// <summary>
		/// May be null, in which case GetHeldInstances reports no data for every instance.
		/// </summary>
		private CachedCountDictionary m_heldInstances;
		private IDictionary<TypeInstanceId, AnalysisInfoLevel> m_analysisIssues;
		/// <summary>
		/// Holds only successfully formatted text: null results are not stored, so those instances
		/// are re-checked on every call.
		/// </summary>
		private Dictionary<TypeInstanceId, string> m_cachedValues = new Dictionary<TypeInstanceId, string>();

		internal DynamicFieldsRetriever(ProfilerComparison comparison,
			NameProvider nameProvider,
			IDictionary<TypeInstanceId, ExtendedSize> sizeWithChildren,
			CachedCountDictionary heldInstances,
			IDictionary<TypeInstanceId, AnalysisInfoLevel> instanceIssues,
			bool trackVersion)
		{
			this.m_comparison = comparison;
			this.m_sizeWithChildren = sizeWithChildren;
			this.m_heldInstances = heldInstances;
			this.m_analysisIssues = instanceIssues;
			this.nameProvider = nameProvider;
		}

		#region IDynamicInstanceFieldsRetriever Members

		/// <summary>
		/// Reads under a lock on the dictionary itself, so any writer that locks the same object
		/// cannot change it mid-read.
		/// </summary>
		public ExtendedSize? GetReachableInstances(TypeInstanceId instanceId)
		{
			lock (m_sizeWithChildren)
			{
				ExtendedSize size;
				if (m_sizeWithChildren.TryGetValue(instanceId, out size))
				{
					return size;
				}
				else
				{
					return null;
				}
			}
		}

		public ExtendedSize? GetHeldInstances(TypeInstanceId instanceId)
		{
			if (m_heldInstances != null)
			{
				ExtendedSize size;
				if (m_heldInstances.TryGetValue(instanceId, out size))
				{
					return size;
				}
			}

			return null;
		}

		public AnalysisInfoLevel? GetAnalysisIssue(TypeInstanceId instanceId)
		{
			AnalysisInfoLevel level;
			if (m_analysisIssues != null && m_analysisIssues.TryGetValue(instanceId, out level))
			{
				return level;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// A cache hit returns before the accessor is resolved. On a miss, the type is checked
		/// through the accessor before the full instance is loaded, so reference types never load
		/// an instance.
		/// </summary>
		public string GetValueString(TypeInstanceId instanceId)
		{
			string cachedValue;
			if (m_cachedValues.TryGetValue(instanceId, out cachedValue))
				return cachedValue;

			TypeInstanceAccessor accessor = m_comparison.GetTypeInstanceAccessor(instanceId);
			ManagedType type = m_comparison.PrimaryProcess.GetManagedType(accessor.TypeId);

			if (type.IsPrimitive || type.IsValueType)
			{
                TypeInstance instance = m_comparison.GetTypeInstance(instanceId);
				return GetValueString(instance);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// A null instance, or a non-value type, yields null and leaves the cache unchanged.
		/// </summary>
		internal string GetValueString(TypeInstance instance)
		{
			if (instance != null)
			{
				string cachedValue;
				if (m_cachedValues.TryGetValue(instance.InstanceId, out cachedValue))
					return cachedValue;

				ManagedType type = instance.ManagedType;
				if (type.IsPrimitive || type.IsValueType)
				{
					ReferenceNodeNameOptions options = new ReferenceNodeNameOptions();
					// Asks for the value to be included in the generated node name, which is what
					// gets cached and returned.
					options.IncludeValueType = true;

					string name, value;
					PresentersCommon.GetReferenceNodeName(m_comparison, this.nameProvider, instance, options, out name, out value);

                    // Add is reached only after the miss above. Interning lets repeated values
                    // share one string in the cache.
                    m_cachedValues.Add(instance.InstanceId, string.Intern(name));
					return name;
				}
			}

			return null;
		}

		#endregion
	}
}
