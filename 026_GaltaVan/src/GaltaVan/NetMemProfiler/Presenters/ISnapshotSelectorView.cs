/*
 * Contract for choosing the snapshots to view and compare, with an optional runtime and app-domain
 * selector. Two collections of A.CT items feed the selection list and the comparison list, and the
 * combined choice is read or set through CurrentSelection. The runtime/app-domain selector can be
 * shown or hidden, and RuntimeAppDomainSelectorVisibleChanged reports the change.
 */
using System;
using System.Collections.ObjectModel;

using GaltaVan.UI;

using GaltaVan.Profiler.ViewModels;

using A = GaltaVan.Profiler.ViewModel;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface ISnapshotSelectorView
    {
        ReadOnlyCollection<A.CT> SelectionSnapshots { get; set; }
        ReadOnlyCollection<A.CT> ComparisonSnapshots { get; set; }

        bool RuntimeAppDomainSelectorVisible { get; set; }
        bool RuntimeAppDomainSelectorExpanded { get; set; }

        event EventHandler RuntimeAppDomainSelectorVisibleChanged;

        ReadOnlyCollection<SelectorRuntimeItem> Runtimes { get; set; }
        ReadOnlyCollection<SelectorAppDomainItem> AppDomains { get; set; }
        SnapshotSelection CurrentSelection { get; set; }

        void ScaleControl(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified);
    }
}
