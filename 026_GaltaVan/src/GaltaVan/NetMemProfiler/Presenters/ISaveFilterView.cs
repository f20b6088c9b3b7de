/*
 * View for saving a type-instances filter: the presenter supplies the settings and the destination
 * storages, and handles a save click that handlers can cancel.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Storage;

namespace GaltaVan.NetMemProfiler.Presenters
{
    interface ISaveFilterView
    {
        SaveFilterSettings Settings { get; set; }
        void SetAvailableDestinations(ProfilerStorageItem<TypeInstancesFilterDefinition>[] destinations);

        event CancelEventHandler SaveClick;

    }
}
