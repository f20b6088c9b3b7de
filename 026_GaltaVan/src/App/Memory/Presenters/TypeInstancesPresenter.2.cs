/*
 * Nested helpers for the presenter, split into three kinds. InstanceFieldsRetriever answers
 * per-instance lookups for reachable size, held size, analysis level and display value, using maps
 * it receives at construction. Three matchers test an instance against a call stack, a root path
 * or an id list. DetailsCommandHandler enables the details command from the current selection.
 * Display values are cached by instance id, so an instance is formatted only while its id is
 * missing from the cache.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Metadata.Managed;
using GaltaVan.UI;
using GaltaVan.NetMemProfiler.Presenters;

namespace App.Memory.Presenters
{
	internal sealed partial class TypeInstancesPresenter
	{
		private sealed partial class GroupResult
		{
		}

		private sealed partial class InstanceFieldsRetriever : IDynamicInstanceFieldsRetriever
		{
			internal InstanceFieldsRetriever(ProfilerComparison comparison, IDictionary<TypeInstanceId, ExtendedSize> reachableSizes, CachedCountDictionary heldInstances, IDictionary<TypeInstanceId, AnalysisInfoLevel> issueLevels, bool includeValues)
			{
				valueStrings = new Dictionary<TypeInstanceId, string>();
				this.comparison = comparison;
				reachableSizeMap = reachableSizes;
				this.heldInstances = heldInstances;
				this.issueLevels = issueLevels;
			}

			public ExtendedSize? GetReachableInstances(TypeInstanceId instanceId)
			{
				// Locks the map object itself, so any writer that locks the same object cannot
				// change it during the lookup. A missing id returns null rather than a zero size.
				lock (reachableSizeMap)
				{
					ExtendedSize size;
					if (reachableSizeMap.TryGetValue(instanceId, out size))
						return size;
					return null;
				}
			}

			public ExtendedSize? GetHeldInstances(TypeInstanceId instanceId)
			{
				ExtendedSize size;
				// A null held map means held sizes are not available yet; the result is null, as
				// for an unknown id.
				if (heldInstances != null && heldInstances.TryGetValue(instanceId, out size))
					return size;
				return null;
			}

			public AnalysisInfoLevel? GetAnalysisIssue(TypeInstanceId instanceId)
			{
				AnalysisInfoLevel level;
				if (issueLevels != null && issueLevels.TryGetValue(instanceId, out level))
					return level;
				return null;
			}

			/// <summary>
			/// Checks the cache, then resolves the type through the primary session. Only primitive
			/// and value types get text; reference types return null and are never cached.
			/// </summary>
			public string GetValueString(TypeInstanceId instanceId)
			{
				string valueString;
				if (valueStrings.TryGetValue(instanceId, out valueString))
					return valueString;

				TypeInstanceAccessor accessor = comparison.GetTypeInstanceAccessor(instanceId);
				ManagedType type = comparison.PrimarySession.GetManagedType(accessor.TypeId);
				if (type.IsPrimitive || type.IsValueType)
				{
					TypeInstance instance = comparison.GetTypeInstance(instanceId);
					return FormatValue(instance);
				}
				return null;
			}

			internal string FormatValue(TypeInstance instance)
			{
				if (instance != null)
				{
					string valueString;
					if (valueStrings.TryGetValue(instance.InstanceId, out valueString))
						return valueString;

					ManagedType type = instance.ManagedType;
					if (type.IsPrimitive || type.IsValueType)
					{
						string valueText, typeText;
						NameFormatter.FormatInstance(comparison, instance, new FormatRequest() { IsCompact = true }, out valueText, out typeText);
						// The cache miss above guarantees the key is new, which Dictionary.Add
						// requires; a duplicate key would throw.
						valueStrings.Add(instance.InstanceId, valueText);
						return valueText;
					}
				}
				return null;
			}
		}

		private sealed partial class CallStackMatcher
		{
			internal CallStackMatcher(ProfilerSession session, CallStack callStack, int depth, FunctionVisibilityLevel visibilityLevel)
			{
				this.session = session;
				this.callStack = callStack;
				this.visibilityLevel = visibilityLevel;
				this.depth = depth;
			}

			internal bool MatchesCallStack(TypeInstance instance)
			{
				CallStack cs = instance.CallStack;
				// Both stacks must exist. The comparison only covers the given depth and
				// visibility level.
				return cs != null && callStack != null && session.CallStacksEquals(callStack, cs, depth, visibilityLevel);
			}
		}

		private sealed partial class RootPathMatcher
		{
			internal RootPathMatcher(TypeRootPathInfo rootPath)
			{
				this.rootPath = rootPath;
			}

			internal bool MatchesRootPath(TypeInstance instance)
			{
				// A null root path matches no instance.
				return rootPath != null && rootPath.Contains(instance.InstanceId);
			}
		}

		private sealed partial class InstanceIdMatcher
		{
			internal InstanceIdMatcher(TypeInstanceId[] instanceIds)
			{
				this.instanceIds = instanceIds;
			}

			/// <summary>
			/// Linear scan per test, so n ids cost up to n comparisons per instance. A null array
			/// matches nothing.
			/// </summary>
			internal bool ContainsInstanceId(TypeInstanceId instanceId)
			{
				if (instanceIds == null)
					return false;

				for (int i = 0; i < instanceIds.Length; i++)
				{
					if (instanceIds[i] == instanceId)
						return true;
				}
				return false;
			}
		}

		private sealed partial class DetailsCommandHandler
		{
			/// <summary>
			/// Any selected instance enables the command. With no instance selected, the command is
			/// enabled with the "Show details" text only when the list is a GroupedSelection with
			/// exactly one group selected. Enabled is only ever set to true here, and Handled is
			/// set on every path.
			/// </summary>
			public void UpdateDetailsCommand(object sender, UpdateUICommandEventArgs e)
			{
				InstanceEntry[] entries = ListPresenter.GetSelectedInstances();

				if (entries.Length > 0)
				{
					e.CommandUpdater.Enabled = true;
				}
				else
				{
					GroupedSelection table = ListPresenter as GroupedSelection;
					if (table != null)
					{
						GroupedInstancesItem[] groups = table.GetSelectedGroups();
						if (groups.Length == 1)
						{
							e.CommandUpdater.Text = "Show details";
							e.CommandUpdater.Enabled = true;
						}
					}
				}
				e.Handled = true;
			}
		}
	}
}
