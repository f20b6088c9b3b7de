/*
 * Declares the state for a save-filter dialog. Instances are built through the DevExpress POCO
 * factory Create, and assembly-internal code fills in the destinations, Settings and the save
 * command.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.ComponentModel.DataAnnotations;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Collections;
using GaltaVan.NetMemProfiler;
using GaltaVan.Mvvm;
using GaltaVan.Presenters;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Storage;
using GaltaVan.Threading;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Presenters;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    using DevExpress.Mvvm.DataAnnotations;
    using DevExpress.Mvvm.POCO;

    [POCOViewModel]
    public class SaveFilterViewModel
    {
        protected SaveFilterViewModel()
        {
        }

        /// <summary>
        /// The constructor is protected, so this factory is the way to create an instance, and the
        /// generated subclass adds notifications for the virtual properties.
        /// </summary>
        public static Func<SaveFilterViewModel> Create = ViewModelSource.Factory(() => new SaveFilterViewModel());

        public virtual IReadOnlyCollection<ProfilerStorageItem<TypeInstancesFilterDefinition>> AvailableDestinations
        { get; protected internal set; }

        public ICommand SaveCommand
        { get; internal set; }

        public SaveFilterSettings Settings
        { get; internal set; }

        public virtual bool? DialogResult
        { get; protected internal set; }
    }
}
