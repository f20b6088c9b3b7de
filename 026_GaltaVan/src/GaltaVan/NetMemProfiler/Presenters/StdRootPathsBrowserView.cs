/*
 * Adapts a profiler grid control into the root-paths browser view. The constructor wraps the grid
 * in an item view and sets up the grid so that activating a single row issues ShowDetails and
 * AlwaysCopyAll is on. ItemView hands that wrapper to the presenter, which subscribes to its
 * command events.
 */
using System;
using System.Windows.Forms;

using GaltaVan.Profiler.Diagnostics;
using GaltaVan.Profiler.Presenters;
using DevExpress.XtraBars;
using DevExpress.XtraGrid.Views.Grid;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.Profiler.Memory;
using GaltaVan.Diagnostics;
using System.ServiceModel;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>Implements a <c>IProfilerBrowserView</c> that wraps a grid control</summary>
    internal class StdRootPathsBrowserView<T> : StdProfilerBrowserView, IRootPathsBrowserView<T>
    {
        StdRootPathItemView<T> m_itemView;

        internal StdRootPathsBrowserView(ProfilerGridControl rootPathsGrid, ControlNavigator navigator) :
            base(navigator)
        {
            m_itemView = new StdRootPathItemView<T>(rootPathsGrid);
            // Single activation means selecting one row and activating it raises ShowDetails,
            // which the presenter handles.
            rootPathsGrid.Init(ProfilerUICmd.ShowDetails, GaltaVan.NetMemProfiler.Controls.ItemActivate.Single);
            rootPathsGrid.AlwaysCopyAll = true;
        }       

        public IRootPathItemView<T> ItemView
        {
            get { return m_itemView; }
        }
    }
 
}
