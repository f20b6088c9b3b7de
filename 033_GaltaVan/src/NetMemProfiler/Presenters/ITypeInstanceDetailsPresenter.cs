/*
 * Details presenter for a selected type instance and its type, raising separate events when either
 * changes and exposing child referrer and reference presenters.
 */
using System;

using GaltaVan.Profiler.Memory;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface ITypeInstanceDetailsPresenter : IDetailsPresenter
    {
        event System.EventHandler SelectedTypeChanged;

        event NavigationSelectionChangedEventHandler? SelectedInstanceChanged;

        /// <summary>
        /// Nullable here, while SetSelectedInstance requires a non-null instance together with a
        /// navigation collection.
        /// </summary>
        TypeInstance? SelectedInstance { get; set; }

        void SetSelectedInstance(TypeInstance instance, TypeInstanceIdCollection navigationInstances);

        TypeInstanceIdCollection NavigationInstances { get; }

        ManagedType SelectedType { get; set; }

        IReferrersPresenter ReferrersPresenter { get; }

        IReferencesPresenter ReferencesPresenter { get; }

    }
}
