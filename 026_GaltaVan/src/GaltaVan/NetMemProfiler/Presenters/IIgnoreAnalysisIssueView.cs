/*
 * Declares the view contracts for a dialog that turns an analysis issue into an ignore rule. The
 * code driving the dialog fills it through settable properties: the comparison, the settings, the
 * title, the image, the option texts and the enable flags. It reads the user's choices back
 * through typed selection sub-views for types, methods, instances, call stacks and root paths. The
 * view raises Load and a cancelable IgnoreClick.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal interface IIgnoreAnalysisIssueView
    {
        GaltaVan.Profiler.Memory.ProfilerComparison Comparison { get; set; }

        IgnoreAnalysisIssueSettings Settings { get; set; }

        /// <summary>
        /// Supplies the list of rule destinations the user may choose from, passed as an array.
        /// </summary>
        void SetAvailableRuleDestinations(IgnoreRuleDestinationItem[] destinations);

        string IssueTitle { get; set; }

        System.Drawing.Image IssueImage { get; set; }


        string TypeOptionText { get; set; }

        bool TypeOptionEnable { get; set; }



        bool AllocationOptionEnable { get; set; }

        bool AllocationSettingsEnable { get; set; }


        bool RootPathOptionEnable { get; set; }



        string InstanceOptionText { get; set; }

        bool InstanceOptionEnable { get; set; }


        string MethodAllocationText { get; set; }




        bool MarkAsRuntimeVisible { get; set; }

        bool MarkAsRuntimeEnabled { get; set; }




        ISelectIgnoreItemsView<TypeName> SelectTypesView { get; }

        ISelectIgnoreItemsView<FunctionBase> SelectMethodsView { get; }

        ISelectIgnoreItemsView<TypeInstanceId> SelectInstancesView { get; }

        ISelectIgnoreCallStacksView SelectCallStacksView { get; }


        IRootPathsBrowserView<ManagedType> RootPathSelectorView { get; }


        /// <summary>
        /// Handlers receive CancelEventArgs and can set Cancel to true to signal that the ignore
        /// action should not go ahead.
        /// </summary>
        event CancelEventHandler IgnoreClick;

        event EventHandler Load;


        /// <summary>
        /// Takes one flag per selection area, so all five areas are shown or hidden in a single
        /// call.
        /// </summary>
        void SetVisibility(bool typesVisible, bool rootPathsVisible, bool methodsVisible, bool callStacksVisible, bool instancesVisible);
    }


    /// <summary>
    /// Shared selection contract, closed over TypeName, FunctionBase and TypeInstanceId in the
    /// dialog view above.
    /// </summary>
    internal interface ISelectIgnoreItemsView<T>
    {
        void SetAvailableItems(ICollection<T> types);

        /// <summary>
        /// Returns the current selection as an array; SelectedItemsChanged signals when that result
        /// may differ.
        /// </summary>
        T[] GetSelectedItems();

        event EventHandler SelectedItemsChanged;

        bool Visible { get; set; }
    }


    /// <summary>
    /// Call stack selection is composed of a stack browser and a frames view rather than a flat
    /// item list.
    /// </summary>
    internal interface ISelectIgnoreCallStacksView
    {
        IProfilerBrowserView StackBrowserView { get; }

        ICallStackFramesView FramesView { get; }

        bool Visible { get; set; }
    }

    public enum FrameSelectionStyle
    {
        Single,
        TopConsecutive,
        Consecutive
    }
}
