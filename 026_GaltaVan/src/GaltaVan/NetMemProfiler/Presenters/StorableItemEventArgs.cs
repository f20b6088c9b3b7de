/*
 * Event arguments that expose a set of storable items as a read-only collection, built once from
 * the caller's collection through AsReadOnlyCopy when the arguments are created.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using GaltaVan.Collections;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Storage;
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal class StorableItemEventArgs<TStorable> : EventArgs where TStorable : class, ISessionStorableItem
    {
        internal readonly ReadOnlyCollection<StorableItem<TStorable>> Items;

        internal StorableItemEventArgs(ICollection<StorableItem<TStorable>> items)
        {
            this.Items = items.AsReadOnlyCopy();
        }
    }
}
