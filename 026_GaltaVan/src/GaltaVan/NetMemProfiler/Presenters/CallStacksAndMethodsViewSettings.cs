using GaltaVan.ComponentModel;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The view settings of the call stacks/methods page; each change is raised as PropertyChanged
    /// with the name of the setting.
    /// </summary>
    public class CallStacksAndMethodsViewSettings : ObservableBase
    {
        private bool includeManagedAllocations;
        private bool includeNativeAllocations;
        private MethodValueFlag methodValues;
        private MethodValueFlag sortValue;
        private bool hierarchicalFunctions;
        private FunctionVisibilityLevel topFunctionVisibility;
        private double mergeMethodsTreshold;
        private bool includeChildDetails;
        private IncludeAllocations includeDetailsAllocations;

        /// <summary>
        /// Whether managed allocations are included.
        /// </summary>
        public bool IncludeManagedAllocations
        {
            get { return this.includeManagedAllocations; }
            set
            {
                if (this.includeManagedAllocations != value)
                {
                    this.includeManagedAllocations = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Whether native (resource) allocations are included.
        /// </summary>
        public bool IncludeNativeAllocations
        {
            get { return this.includeNativeAllocations; }
            set
            {
                if (this.includeNativeAllocations != value)
                {
                    this.includeNativeAllocations = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The values shown for each method.
        /// </summary>
        public MethodValueFlag MethodValues
        {
            get { return this.methodValues; }
            set
            {
                if (this.methodValues != value)
                {
                    this.methodValues = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The value the methods are sorted by.
        /// </summary>
        public MethodValueFlag SortValue
        {
            get { return this.sortValue; }
            set
            {
                if (this.sortValue != value)
                {
                    this.sortValue = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Whether the methods are shown as a tree of callers.
        /// </summary>
        public bool HierarchicalFunctions
        {
            get { return this.hierarchicalFunctions; }
            set
            {
                if (this.hierarchicalFunctions != value)
                {
                    this.hierarchicalFunctions = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The lowest visibility of a function that counts as the top function of a call stack.
        /// </summary>
        public FunctionVisibilityLevel TopFunctionVisibility
        {
            get { return this.topFunctionVisibility; }
            set
            {
                if (this.topFunctionVisibility != value)
                {
                    this.topFunctionVisibility = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The share below which methods are merged into one item.
        /// </summary>
        public double MergeMethodsTreshold
        {
            get { return this.mergeMethodsTreshold; }
            set
            {
                if (this.mergeMethodsTreshold != value)
                {
                    this.mergeMethodsTreshold = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Whether the details of a method include the allocations of its callees.
        /// </summary>
        public bool IncludeChildDetails
        {
            get { return this.includeChildDetails; }
            set
            {
                if (this.includeChildDetails != value)
                {
                    this.includeChildDetails = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Which allocations of a method the details and filters include.
        /// </summary>
        public IncludeAllocations IncludeDetailsAllocations
        {
            get { return this.includeDetailsAllocations; }
            set
            {
                if (this.includeDetailsAllocations != value)
                {
                    this.includeDetailsAllocations = value;
                    RaisePropertyChanged();
                }
            }
        }
    }
}
