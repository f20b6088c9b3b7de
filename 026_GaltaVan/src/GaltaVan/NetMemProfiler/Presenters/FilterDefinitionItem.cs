/*
 * Wraps one type-instances filter definition held by a storage item and exposes its name for
 * display.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.Storage;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal sealed class FilterDefinitionItem : StorableItem<TypeInstancesFilterDefinition>
    {
        internal FilterDefinitionItem(StorableStorageItem<TypeInstancesFilterDefinition> storage, TypeInstancesFilterDefinition filter)
            : base(storage, filter)
        { }

        /// <summary>
        /// Reads the name from the wrapped value on every access, so a replaced Value shows its new
        /// name.
        /// </summary>
        public string FilterName
        {
            get { return this.Value.Name; }
        }
    }
}
