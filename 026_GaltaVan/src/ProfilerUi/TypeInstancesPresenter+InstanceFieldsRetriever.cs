/*
 * Supplies per-instance column values for instance entries. Reachable sizes come from F, held
 * sizes from n, analysis levels from P, and display strings for primitive and value-type instances
 * are cached in D. Every lookup returns null when nothing is known yet. Entries show such values
 * as missing until UpdateReachableInstances or UpdateHeldInstances patches them in place.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using GaltaVan.UI;
using System;
using System.Collections.Generic;
namespace ProfilerUi
{
	internal sealed partial class TypeInstancesPresenter
	{
		private sealed partial class InstanceFieldsRetriever : IDynamicInstanceFieldsRetriever
		{
			#region IDynamicInstanceFieldsRetriever Members

			public ExtendedSize? GetReachableInstances(TypeInstanceId instanceId)
			{
				// Callers pass the presenter's aib as F, and the other readers and
				// CancelReachableCalculation lock that same dictionary.
				lock (F)
                {
                    ExtendedSize bytes;
                    if (F.TryGetValue(instanceId, out bytes))
                    {
                        return bytes;
                    }
                    return null;
                }
			}

			public ExtendedSize? GetHeldInstances(TypeInstanceId instanceId)
			{
                ExtendedSize bytes;
				// A null held dictionary is allowed and simply yields no value.
				if (n != null && n.TryGetValue( instanceId, out bytes))
                {
                    return bytes;
                }
                return null;
			}


			public AnalysisInfoLevel? GetAnalysisIssue(TypeInstanceId instanceId)
			{
				if (P != null)
				{
					AnalysisInfoLevel level;
					if (P.TryGetValue(instanceId, out level))
						return level;
				}

				return null;
			}

			/// <summary>
			/// A cached string is returned first. Otherwise only primitive and value-type instances
			/// are formatted, through FormatValue, which also fills the cache; reference types
			/// yield null.
			/// </summary>
			public string GetValueString(TypeInstanceId instanceId)
			{
				String value;
                if (D.TryGetValue(instanceId, out value))
                    return value;

				var instanceAccessor = A.GetTypeInstanceAccessor(instanceId);
				var type = A.PrimarySession.GetManagedType(instanceAccessor.TypeId);
				if (type.IsPrimitive || type.IsValueType)
				{
					var profilerInstance = A.GetTypeInstance(instanceId);

					return this.FormatValue(profilerInstance);
				}
				return null;
			}

			#endregion

			/// <summary>
			/// Returns null for a null instance or a reference type. Each id is formatted at most
			/// once per retriever, because the cache is checked before D.Add.
			/// </summary>
			internal String FormatValue(TypeInstance instance)
			{
				if (instance != null)
				{
					String value;
                	if ( D.TryGetValue(instance.InstanceId, out value ) )
					{
                    	return value;
                	}
					var managedType = instance.ManagedType;
					if (managedType.IsPrimitive || managedType.IsValueType)
					{
                    	string str;
                    	string unused;
                    	NameFormatter.n(A, h, instance, new ReferenceOptions { n = true }, out str, out unused);
						D.Add(instance.InstanceId, str);
						return str;
					}
				}
				return null;
			}
		
			/// <summary>
			/// D starts empty for each retriever, so cached strings live only as long as this
			/// object.
			/// </summary>
			internal InstanceFieldsRetriever(ProfilerComparison cmp, NameProvider nameProvider, IDictionary<TypeInstanceId, ExtendedSize> m_reachableInstances, 
				CachedCountDictionary m_heldInstances,
				IDictionary<TypeInstanceId, AnalysisInfoLevel> m_instanceAnalysis, bool b)	
			{
				D = new Dictionary<TypeInstanceId, string>();
				A = cmp;
				F = m_reachableInstances;
				n = m_heldInstances;
				P = m_instanceAnalysis;
				h = nameProvider;
			}
		}
	}
}
