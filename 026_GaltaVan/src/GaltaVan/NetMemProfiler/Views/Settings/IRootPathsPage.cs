/*
 * Declares a generic page contract that loads and returns arrays of root path items and exposes
 * the current item. It also has a None-or-Modified change state and a commit event.
 */
using System;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Views.Settings
{
    public interface IRootPathsPage<T> : IView
    {
        void SetData(RootPathViewItem<T>[] paths);
        RootPathViewItem<T>[] GetData();
        RootPathViewItem<T> CurrentRootPath { get; }
        RootPathsChange CurrentChange { get; set; }
        event EventHandler PageCommitted;
    }

    public enum RootPathsChange
    {
        None,
        Modified
    }
}
