/*
 * Backs the dialog in which an analysis issue can be ignored by type, allocating method, instance,
 * call stack or root path. Instances come from ViewModelSource, whose generated subclass raises
 * change notifications for the virtual properties, so each class here hides its constructor behind
 * a static Create. The constructor builds the child selection views once. Assigning Settings later
 * hands the settings' ignore lists to the type, method and instance selectors as their selected
 * items. Most state properties have protected internal setters, so they are filled from within the
 * assembly rather than by the bound view.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class IgnoreAnalysisIssueViewModel : ObservableBase
    {
        /// <summary>
        /// Backing field for Settings; null until the first assignment.
        /// </summary>
        IgnoreAnalysisIssueSettings settings;

        /// <summary>
        /// Creates every child view up front so bindings never meet a null child; AutoHeight starts
        /// on.
        /// </summary>
        protected IgnoreAnalysisIssueViewModel()
        {
            SelectTypesView = SelectIgnoreItemsViewModel<TypeName>.Create();
            SelectMethodsView = SelectIgnoreItemsViewModel<GaltaVan.Metadata.FunctionBase>.Create();
            SelectInstancesView = SelectIgnoreItemsViewModel<TypeInstanceId>.Create();
            SelectCallStacksView = SelectIgnoreCallStacksViewModel.Create();
            RootPathSelectorView = new RootPathsBrowserViewModel<ManagedType>();
            AutoHeight = true;
        }

        public static IgnoreAnalysisIssueViewModel Create()
        {
            return ViewModelSource.Create( ()=> new IgnoreAnalysisIssueViewModel() );
        }

        public IgnoreAnalysisIssueSettings Settings
        {
            get
            {
                return settings;
            }

            internal set
            {
                // Re-assigning the same settings object does nothing, so the child lists are not
                // replaced. Assigning null stores null but leaves the child views holding the
                // lists of the previous settings.
                if ( settings != value )
                {
                    settings = value;

                    if ( settings != null )
                    {
                        // Only the type, method and instance selectors are wired to the settings;
                        // the call stack selector and root path browser are not touched here.
                        SelectTypesView.SelectedItems = Settings.IgnoreTypes;
                        SelectMethodsView.SelectedItems = Settings.IgnoreAllocationMethods;
                        SelectInstancesView.SelectedItems = Settings.IgnoreInstances;
                    }
                }
            }
        }

        public virtual IgnoreRuleDestinationItem[] AvailableRuleDestinations { get; set; }

        public virtual string IssueTitle { get; protected internal set; }

        public virtual bool AutoHeight { get; set; }

        public virtual AnalysisInfoLevel IssueLevel { get; protected internal set; }

        public virtual FormattedText TypeOptionText { get; protected internal set; }

        public virtual bool TypeOptionEnable { get; protected internal set; }

        public virtual bool AllocationOptionEnable { get; protected internal set; }

        public virtual bool AllocationSettingsEnable { get; protected internal set; }

        public virtual bool RootPathOptionEnable { get; protected internal set; }

        public virtual FormattedText InstanceOptionText { get; protected internal set; }

        public virtual bool InstanceOptionEnable { get; set; }

        public virtual FormattedText MethodAllocationText { get; protected internal set; }

        public virtual bool MarkAsRuntimeVisible { get; protected internal set; }

        public virtual bool MarkAsRuntimeEnabled { get; protected internal set; }

        public virtual bool TypesVisible { get; protected internal set; }

        public virtual bool MethodsVisible { get; protected internal set; }

        public virtual bool CallStacksVisible { get; protected internal set; }

        public virtual bool InstancesVisible { get; protected internal set; }

        public SelectIgnoreItemsViewModel<TypeName> SelectTypesView { get; private set; }
        public SelectIgnoreItemsViewModel<GaltaVan.Metadata.FunctionBase> SelectMethodsView { get; private set; }
        public SelectIgnoreItemsViewModel<TypeInstanceId> SelectInstancesView { get; private set; }
        public SelectIgnoreCallStacksViewModel SelectCallStacksView { get; private set; }

        public RootPathsBrowserViewModel<ManagedType> RootPathSelectorView { get; private set; }

        /// <summary>
        /// Supplied from within the assembly; the constructor leaves it null.
        /// </summary>
        public ICommand IgnoreCommand { get; internal set; }

        /// <summary>
        /// Null until set, so a view can tell "no result yet" apart from true and false.
        /// </summary>
        public virtual bool? DialogResult { get; protected internal set; }
        
    }

    /// <summary>
    /// Lists ignorable values of one kind: AvailableItems holds the candidates and SelectedItems
    /// the chosen ones. It has no base class; the ViewModelSource subclass supplies notification
    /// for its virtual properties.
    /// </summary>
    public class SelectIgnoreItemsViewModel<T>
    {
        protected SelectIgnoreItemsViewModel()
        {
            // Starts as an empty collection so the view can bind before any settings are assigned;
            // the parent's Settings setter replaces it wholesale.
            SelectedItems = new BulkObservableCollection<IgnoreItem<T>>();
        }

        public static SelectIgnoreItemsViewModel<T> Create()
        {
            return ViewModelSource.Create( ()=> new SelectIgnoreItemsViewModel<T>() );
        }

        /// <summary>
        /// Null until assigned from within the assembly.
        /// </summary>
        public virtual ICollection<IgnoreItem<T>> AvailableItems { get; protected internal set; }

        public virtual ICollection<IgnoreItem<T>> SelectedItems { get; protected internal set; }

        public virtual bool Visible { get; protected internal set; }
    }

    /// <summary>
    /// Pairs an ignorable value with its display text; ToString returns the text so list controls
    /// show it without a template.
    /// </summary>
    public class IgnoreItem<T>
    {
        internal IgnoreItem( T value, string text )
        {
            Value = value;
            Text = text;
        }

        public T Value { get; private set; }

        public string Text { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }
    /// <summary>
    /// Holds the call stack browser and its frame list used when picking call stacks to ignore.
    /// </summary>
    public class SelectIgnoreCallStacksViewModel : ObservableBase
    {
        protected SelectIgnoreCallStacksViewModel()
        {
            StackBrowserView = new ProfilerBrowserViewModel();
            FramesView = new CallStackFramesViewModel();
        }

        public static SelectIgnoreCallStacksViewModel Create()
        {
            return ViewModelSource.Create( () => new SelectIgnoreCallStacksViewModel() );
        }

        public ProfilerBrowserViewModel StackBrowserView { get; private set; }

        /// <summary>
        /// Forwards to the browser's navigator instead of owning one, so both always refer to the
        /// same object.
        /// </summary>
        public NavigatorViewModel Navigator { get { return StackBrowserView.Navigator; } }

        public CallStackFramesViewModel FramesView { get; private set; }


        public virtual bool Visible { get; protected internal set; }
    }
}
