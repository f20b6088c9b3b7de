using System;
using System.Collections.Generic;
using GaltaVan.Collections;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The choices made in the ignore analysis issue dialog: when the issue is ignored and where
    /// the rule is stored. Every change of a setting raises SettingsChanged.
    /// </summary>
    public class IgnoreAnalysisIssueSettings
    {
        private IgnoreRuleDestinationItem ruleDestination;
        private bool alwaysIgnore;
        private bool ignoreForTypes;
        private bool ignoreForAllocation;
        private bool ignoreForRootPath;
        private bool ignoreForInstances;
        private bool includeAllInstantiations;
        private bool markAsRuntime;
        private IgnoreAllocationOption ignoreAllocationOption;
        private ICollection<FunctionBase> ignoreCallStackMethods = ArrayUtilities<FunctionBase>.Empty;

        public event EventHandler SettingsChanged;

        /// <summary>
        /// The selections of the dialog's item selectors; the view model hands these collections
        /// to its selectors, so the user's selection changes them directly.
        /// </summary>
        public ICollection<IgnoreItem<TypeName>> IgnoreTypes { get; } = new BulkObservableCollection<IgnoreItem<TypeName>>();

        public ICollection<IgnoreItem<FunctionBase>> IgnoreAllocationMethods { get; } = new BulkObservableCollection<IgnoreItem<FunctionBase>>();

        public ICollection<IgnoreItem<TypeInstanceId>> IgnoreInstances { get; } = new BulkObservableCollection<IgnoreItem<TypeInstanceId>>();

        public IgnoreRuleDestinationItem RuleDestination { get => ruleDestination; set => Set(ref ruleDestination, value); }

        public bool AlwaysIgnore { get => alwaysIgnore; set => Set(ref alwaysIgnore, value); }

        public bool IgnoreForTypes { get => ignoreForTypes; set => Set(ref ignoreForTypes, value); }

        public bool IgnoreForAllocation { get => ignoreForAllocation; set => Set(ref ignoreForAllocation, value); }

        public bool IgnoreForRootPath { get => ignoreForRootPath; set => Set(ref ignoreForRootPath, value); }

        public bool IgnoreForInstances { get => ignoreForInstances; set => Set(ref ignoreForInstances, value); }

        public bool IncludeAllInstantiations { get => includeAllInstantiations; set => Set(ref includeAllInstantiations, value); }

        public bool MarkAsRuntime { get => markAsRuntime; set => Set(ref markAsRuntime, value); }

        public IgnoreAllocationOption IgnoreAllocationOption { get => ignoreAllocationOption; set => Set(ref ignoreAllocationOption, value); }

        /// <summary>
        /// The frames selected in the call stack selector, top frame first.
        /// </summary>
        public ICollection<FunctionBase> IgnoreCallStackMethods { get => ignoreCallStackMethods; set => Set(ref ignoreCallStackMethods, value ?? ArrayUtilities<FunctionBase>.Empty); }

        private void Set<T>(ref T field, T value)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                SettingsChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
