/*
 * Groups real-time entries by the data source they came from and keeps expanded-buffer collections
 * in step with those groups. CombinedRealTimeEntry keeps one group per source object, matched by
 * reference, and bumps GroupsVersion when a group is added or the list is cleared.
 * CombinedExpandedBuffers shares that entry's lock and hands out ExpandedBuffersCollection
 * instances, holding them only weakly so they live as long as callers keep them. UpdateExpansion
 * must run after groups change before GetExpandedBuffers can see a new source, since the
 * source-to-group map is rebuilt only there.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Collections;
using GaltaVan.Profiler.RealTime.Memory;
using System.Linq;

namespace GaltaVan.Profiler.RealTime
{
	public class CombinedExpandedBuffers<TRealTimeData, TEntry, TItem>
		where TRealTimeData : RealTimeDataBase
		where TEntry : RealTimeDataEntry
		where TItem : IEquatable<TItem>
	{
		private readonly object syncRoot;

		/// <summary>
		/// Passed unchanged to each ExpandedBuffersCollection created here to pick the compressed
		/// buffer out of an entry.
		/// </summary>
		protected readonly Func<TEntry, CompressedBuffer<TItem>> GetCompressedBufferFunc;

		/// <summary>
		/// Snapshot of CombinedEntry.Groups keyed by data source, rebuilt only when GroupsVersion
		/// moves past groupsVersion.
		/// </summary>
		private Dictionary<TRealTimeData, RealTimeEntriesReportGroup<TRealTimeData, TEntry>>
			rtDataToGroup = new Dictionary<TRealTimeData, RealTimeEntriesReportGroup<TRealTimeData, TEntry>>();

		private List<System.WeakReference<ExpandedBuffersCollection<TRealTimeData, TEntry, TItem>>>
			expandedBufferCollections =
				new List<WeakReference<ExpandedBuffersCollection<TRealTimeData, TEntry, TItem>>>();

		/// <summary>
		/// Starts at -1 so the first UpdateExpansion always rebuilds rtDataToGroup, even when the
		/// entry's GroupsVersion is still 0.
		/// </summary>
		private int groupsVersion = -1;

		internal CombinedExpandedBuffers(
			CombinedRealTimeEntry<TRealTimeData, TEntry> combinedEntry, Func<TEntry, CompressedBuffer<TItem>> getCompressedBufferFunc)
		{
			this.CombinedEntry = combinedEntry;
			this.GetCompressedBufferFunc = getCompressedBufferFunc;
			// Taking the combined entry's lock means group changes and buffer bookkeeping are
			// serialized on one object.
			this.syncRoot = combinedEntry.SyncRoot;
		}

		internal RealTimeProcessSource RealTimeSource => this.CombinedEntry.RealTimeSource;

		internal CombinedRealTimeEntry<TRealTimeData, TEntry> CombinedEntry { get; }

		/// <summary>
		/// Returns true when the group list was rebuilt. Otherwise it only updates live collections
		/// and drops dead weak references. Example: previous map {A:g1, B:g2}, new groups [A:g1,
		/// B:g3, C:g4] leaves {B:g2} in prevRtDataToGroup. B's collections are removed, A's are
		/// updated, and C gets one on its first GetExpandedBuffers.
		/// </summary>
		internal bool UpdateExpansion()
		{
			bool any = false;
			lock (this.syncRoot)
			{
				Dictionary<TRealTimeData, RealTimeEntriesReportGroup<TRealTimeData, TEntry>> prevRtDataToGroup = null;
				if (this.CombinedEntry.GroupsVersion != this.groupsVersion)
				{
					var groups = this.CombinedEntry.Groups;
					prevRtDataToGroup = this.rtDataToGroup;

					var newGroups = new Dictionary<TRealTimeData, RealTimeEntriesReportGroup<TRealTimeData, TEntry>>();
					for (int i = 0; i < groups.Count; i++)
					{
						RealTimeEntriesReportGroup<TRealTimeData, TEntry> group = groups[i];
						// After the loop, prevRtDataToGroup keeps only the data sources that no
						// longer have a group or whose group object was replaced.
						if (!(prevRtDataToGroup.TryGetValue(@group.RealTimeData, out var prevGroup)
							&& ReferenceEquals(prevGroup, @group)
							&& prevRtDataToGroup.Remove(@group.RealTimeData)))
						{
							any = true;
						}

						newGroups.Add(@group.RealTimeData, group);
					}

					this.rtDataToGroup = newGroups;
					this.groupsVersion = this.CombinedEntry.GroupsVersion;
					// Set whenever the map was rebuilt, even if every group was kept.
					any = true;
				}

				// Walks backwards so RemoveAt does not shift entries that are still to be visited.
				for (int i = this.expandedBufferCollections.Count - 1; i >= 0; i--)
				{
					bool remove = false;
					if (this.expandedBufferCollections[i].TryGetTarget(
						out ExpandedBuffersCollection<TRealTimeData, TEntry, TItem> expBufferCollection))
					{
						// A collection whose source lost or changed its group is dropped rather
						// than updated, so the next request builds a fresh one over the new group.
						if (prevRtDataToGroup != null && prevRtDataToGroup.ContainsKey(expBufferCollection.RealTimeData))
						{
							remove = true;
						}
						else
						{
							expBufferCollection.UpdateExpansion();
						}
					}
					else
					{
						remove = true;
					}

					if (remove)
					{
						this.expandedBufferCollections.RemoveAt(i);
					}
				}
			}

			return any;
		}

		internal virtual ExpandedBuffersCollection<TRealTimeData, TEntry, TItem> CreateExpandedBuffersCollection(
			RealTimeEntriesReportGroup<TRealTimeData, TEntry> group, IReadOnlyList<int> includedReports, bool alwaysIncludeLastReport)
		{
			return new ExpandedBuffersCollection<TRealTimeData, TEntry, TItem>(
				group, includedReports, alwaysIncludeLastReport, this.GetCompressedBufferFunc);
		}

		/// <summary>
		/// Reuse requires the same data object, the same includedReports list instance and the same
		/// flag. Scanning backwards, the lowest-index match wins. Returns null when the source has
		/// no group in the last rebuilt map.
		/// </summary>
		internal ExpandedBuffersCollection<TRealTimeData, TEntry, TItem> GetExpandedBuffers(
			TRealTimeData realTimeData, IReadOnlyList<int> includedReports, bool alwaysIncludeLastReport)
		{
			lock (this.syncRoot)
			{
				ExpandedBuffersCollection<TRealTimeData, TEntry, TItem> expBuffers = null;

				for (var i = this.expandedBufferCollections.Count - 1; i >= 0; i--)
				{
					if (this.expandedBufferCollections[i].TryGetTarget(out var expBufferCollection))
					{
						if (ReferenceEquals(expBufferCollection.RealTimeData, realTimeData) &&
							ReferenceEquals(expBufferCollection.IncludedReports, includedReports)
							&& expBufferCollection.AlwaysIncludeLastReport == alwaysIncludeLastReport)
						{
							expBuffers = expBufferCollection;
						}
					}
					else
					{
						this.expandedBufferCollections.RemoveAt(i);
					}
				}

				if (expBuffers == null && this.rtDataToGroup.TryGetValue(realTimeData, out var group))
				{
					expBuffers = this.CreateExpandedBuffersCollection(group, includedReports, alwaysIncludeLastReport);
					this.expandedBufferCollections.Add(
						new WeakReference<ExpandedBuffersCollection<TRealTimeData, TEntry, TItem>>(expBuffers));
				}

				return expBuffers;
			}
		}
	}

	public class CombinedRealTimeEntry<TRealTimeData, TEntry>
		where TRealTimeData : RealTimeDataBase
		where TEntry : RealTimeDataEntry
	{
		public object SyncRoot { get; } = new object();

		private CompactList<RealTimeEntriesReportGroup<TRealTimeData, TEntry>>
			groups;

		private int version;
		private int groupsVersion;

		internal CombinedRealTimeEntry(RealTimeProcessSource realTimeSource)
		{
			this.RealTimeSource = realTimeSource;
		}

		public RealTimeProcessSource RealTimeSource { get; }

		public ProcessRealTimeData ProcessRealTimeData => this.RealTimeSource?.ProcessRealTimeData;

		public CompactList<RealTimeEntriesReportGroup<TRealTimeData, TEntry>> Groups => this.groups;

		internal int Version => this.version;

		internal int GroupsVersion => this.groupsVersion;

		/// <summary>
		/// The group search is linear and by reference. A new group bumps GroupsVersion, while
		/// Version rises only when the entry was not already in its group.
		/// </summary>
		internal void Add(TEntry entry, TRealTimeData realTimeData)
		{
			RealTimeEntriesReportGroup<TRealTimeData, TEntry> group =
				this.Groups.FirstOrDefault(c => ReferenceEquals(c.RealTimeData, realTimeData));
			if (group == null)
			{
				group = new RealTimeEntriesReportGroup<TRealTimeData, TEntry>(realTimeData, this.SyncRoot);
				this.groups.Add(group);
				this.groupsVersion++;
			}

			if (group.Add(entry))
				this.version++;
		}

		/// <summary>
		/// Bumps both counters so CombinedExpandedBuffers rebuilds its map and drops every
		/// collection on its next UpdateExpansion.
		/// </summary>
		internal void Clear()
		{
			this.groups.Clear();
			this.groupsVersion++;
			this.version++;
		}
	}

	public sealed class RealTimeEntriesReportGroup<TRealTimeData, TEntry>
		where TRealTimeData : RealTimeDataBase
		where TEntry : RealTimeDataEntry
	{
		private CompactList<TEntry> entries;

		private int version;

		internal RealTimeEntriesReportGroup(TRealTimeData realTimeData, object syncRoot)
		{
			this.RealTimeData = realTimeData;
			// This is the owning CombinedRealTimeEntry's lock, not a separate one.
			this.SyncRoot = syncRoot;
		}

		public TRealTimeData RealTimeData { get; }

		public object SyncRoot { get; }

		public CompactList<TEntry> Entries => this.entries;

		public int Version => this.version;

		/// <summary>
		/// Duplicates are found with IndexOf, so an entry already present leaves Version unchanged
		/// and returns false.
		/// </summary>
		internal bool Add(TEntry entry)
		{
			if (this.entries.IndexOf(entry) < 0)
			{
				this.entries.Add(entry);
				this.version++;

				return true;
			}

			return false;
		}
	}
}
