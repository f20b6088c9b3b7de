/*
 * Extends the instance-list contract with grouping. Group entries are assigned in bulk. When
 * GroupExpanded fires, a presenter supplies that group's instances through
 * AssignFilteredInstances. Expanded and selected groups can be read back, and SelectGroups selects
 * groups by testing each group's ManagedType against a predicate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
    interface IGroupedInstancesView : ITypeInstancesBaseView
    {
        bool IsGroupActive { get; }

        GridList<GroupedInstancesItem> Entries { get; }

        void AssignEntries(IList newEntries, InstancesSummaryFlags summaryFlags);

        GroupedInstancesItem[] GetSelectedGroupItems();

        event EventHandler GroupExpanded;

        GroupedInstancesItem[] GetExpandedEntries();

        void AssignFilteredInstances( GroupedInstancesItem groupItem, 
            List<InstanceEntry> list, 
            InstancesSummaryFlags summaryFlags );

        void SelectGroups(Predicate<ManagedType> predicate);

        ProfilerPresenterSettings Settings { get; set; }
    }
}
