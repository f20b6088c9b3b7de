/*
 * Declares a view contract holding read-only collections of snapshots, comparison snapshots,
 * sessions and session files. It has flags for comparison and realtime display, a settable
 * SnapshotSelection and a SelectionChanged event. ScaleView takes a SizeF factor and a
 * BoundsSpecified mask, the same pair WinForms passes to Control.ScaleControl.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Views
{
    public interface ISnapshotSelectionView
    {
        ReadOnlyCollection<SnapshotItem> Snapshots
        {
            get;
            set;
        }

        ReadOnlyCollection<SnapshotItem> ComparisonSnapshots
        {
            get;
            set;
        }

        bool ShowComparison
        {
            get;
            set;
        }

        bool ShowRealtime
        {
            get;
            set;
        }

        event EventHandler SelectionChanged;

        ReadOnlyCollection<SessionItem> Sessions
        {
            get;
            set;
        }

        ReadOnlyCollection<SessionFileItem> SessionFiles
        {
            get;
            set;
        }

        SnapshotSelection Selection
        {
            get;
            set;
        }

        void ScaleView( SizeF factor, BoundsSpecified specified );
    }
}
