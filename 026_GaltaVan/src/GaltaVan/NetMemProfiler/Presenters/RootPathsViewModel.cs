/*
 * Declares the contracts for root path views. IRootGraphListView and IRootGraphPathItemView serve
 * graph-based paths and require T to implement IEquatable<T>. IRootPathItemView and
 * IRootPathsBrowserView accept any T. ITypeRootPathsBrowserView fixes T to ManagedType and adds
 * sorting and root-path settings. Item views report selection through SelectionChanged and return
 * every selected item from GetSelectedItems alongside the single SelectedItem.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal interface IRootGraphListView<T> : IProfilerBrowserView where T : IEquatable<T>
    {
        IProgressView ProgressView { get; }
        IRootGraphPathItemView<T> ItemView { get; }
        UICommandBindingCollection CommandBindings { get; }
    }

    public interface IRootGraphPathItemView<T> where T : IEquatable<T>
    {
        void SetRootPathItems(IList<RootGraphPathViewItem<T>> items, bool keepSelectedItems);
        RootGraphPathViewItem<T> SelectedItem { get; }
        RootPathItemSelectionStyle SelectionStyle { get; set; }

        event EventHandler SelectionChanged;
        event EventHandler<RootPathNavigationEventArgs> Navigated;

        RootGraphPathViewItem<T>[] GetSelectedItems();
        UICommandBindingCollection CommandBindings { get; }
    }

    public interface IRootPathItemView<T> : IUICommandProvider
    {
        void SetRootPathItems(RootPathViewItem<T>[] items);
        RootPathViewItem<T> SelectedItem { get; }
        RootPathItemSelectionStyle SelectionStyle { get; set; }

        event EventHandler SelectionChanged;

        RootPathViewItem<T>[] GetSelectedItems();
    }

    public interface IRootPathsBrowserView<T> : IProfilerBrowserView
    {
        IRootPathItemView<T> ItemView { get; }
    }

    /// <summary>
    /// Inherits from two interfaces that both derive from IProfilerBrowserView, so an implementer
    /// supplies those shared members only once.
    /// </summary>
    public interface ITypeRootPathsBrowserView : IRootPathsBrowserView<ManagedType>, ISortableProfilerBrowserView
    {
        bool EnableIdentifiedRoots { get; set; }
        bool EnableRootPathDepth { get; set; }
        string RootPathsMessage { get; set; }
        RootPathsSettings Settings { get; set; }
    }
}
