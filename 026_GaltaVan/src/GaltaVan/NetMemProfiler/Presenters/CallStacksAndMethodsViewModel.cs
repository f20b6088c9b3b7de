/*
 * Declares the view contracts for the combined call-stacks-and-methods screen.
 * ICallStacksAndMethodsView is a container that exposes three sub-views (hierarchical methods,
 * call stacks and method details) along with shared settings and the active sub-view. Changes to
 * the active sub-view are announced by ActiveSubViewChanged. The methods and details views also
 * raise UI commands through IUICommandProvider. Each sub-view exposes its own IProgressView, so
 * long-running work can report progress separately for each pane.
 */
using System;
using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal interface ICallStacksAndMethodsView : IProfilerView
    {
        CallStacksAndMethodsViewSettings CallStacksAndMethodsViewSettings { get; set; }

        IHierarchialMethodsView MethodsView { get; }
        ICallStacksView CallStacksView { get; }
        IMethodsDetailsView DetailsView { get; }
        bool IncludeManagedUnmanagedFilter { get; set; }

        /// <summary>
        /// Read or set the visible pane; ActiveSubViewChanged tells a presenter when it changes.
        /// </summary>
        CallStacksAndMethodsSubView ActiveSubView { get; set; }
        event EventHandler ActiveSubViewChanged;
    }

    public interface ICallStacksView
    {
        event EventHandler CallStackDetailsClick;

        ICallStacksBrowserView BrowserView { get; }
        IProgressView ProgressView { get; }
        IInfoView InfoView { get; }
        bool EnableCallStackDetails { get; set; }
    }

    public interface IHierarchialMethodsView : IUICommandProvider
    {
        event EventHandler<MethodsViewItemToolTipEventArgs> ToolTip;

        event EventHandler<MethodsViewItemEventArgs> ItemExpanded;

        event EventHandler<MethodsViewItemEventArgs> ItemSelected;

        ProfilerPresenterSettings ProfilerPresenterSettings { get; set; }
        CallStacksAndMethodsViewSettings MethodsViewSettings { get; set; }
        void UpdateItem(ViewModels.MethodsViewItem item);
        void RefreshAllItems();
        ViewModels.MethodsViewItem SelectedItem { get; set; }
        IProgressView ProgressView { get; }
    }

    public interface IMethodsDetailsView : IUICommandProvider
    {
        ProfilerPresenterSettings ViewSettings { get; set; }
        /// <summary>
        /// The interval, the instance-call-stack flag and the peak-comparison flag are passed in
        /// the same call as the entries, so the list and its context are replaced together.
        /// </summary>
        void SetMethodDetails( System.Collections.IList detailsEntries, TimeSpan timeBetweenSnapshots,
            bool hasInstanceCallstacks, bool isPeakComparison );

        Profiler.Memory.ComparedInstanceSetCallStack SelectedItem { get; }
        void RefreshMethodDetails();
        bool ResourceTrackerEnabled { get; set; }
        IProgressView ProgressView { get; }
    }

}
