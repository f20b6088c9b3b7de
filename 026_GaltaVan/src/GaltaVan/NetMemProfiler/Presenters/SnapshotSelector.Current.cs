using System;

using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Runtime;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Presenter of the snapshot selector of the main window: the view model shows the snapshots
    /// being compared while the main presenter compares them, and the compared ones once the
    /// comparison is done.
    /// </summary>
    public class SnapshotSelector : IDisposable
    {
        private readonly SnapshotSelectorViewModel viewModel;
        private readonly ProfilerComparison comparison;
        private bool isDisposed;

        public SnapshotSelector(ProfilerMainPresenter mainPresenter, SnapshotSelectorViewModel viewModel)
        {
            if (mainPresenter == null)
                throw new ArgumentNullException(nameof(mainPresenter));
            if (viewModel == null)
                throw new ArgumentNullException(nameof(viewModel));

            this.viewModel = viewModel;
            this.comparison = mainPresenter.Comparison;

            this.comparison.ComparedSnapshotsChanged += this.OnComparedSnapshotsChanged;
            this.ShowComparedSnapshots();
        }

        /// <summary>
        /// Called by the main presenter as it starts comparing: the selection shows the new
        /// snapshots at once, a null comparison snapshot as none.
        /// </summary>
        public void BeginCompareSnapshots(ProcessSnapshotHeader selectedSnapshot, ProcessSnapshotHeader comparisonSnapshot,
            ManagedRuntime runtime, ManagedAppDomain appDomain)
        {
            this.viewModel.SelectedSnapshot = selectedSnapshot;
            this.viewModel.ComparisonSnapshot = comparisonSnapshot ?? ProcessSnapshotHeader.Empty;
            this.viewModel.SelectedRuntime = runtime;
            this.viewModel.SelectedAppDomain = appDomain;
            this.viewModel.IsComparing = true;
        }

        private void OnComparedSnapshotsChanged(object sender, EventArgs e)
        {
            if (!this.isDisposed)
                this.ShowComparedSnapshots();
        }

        private void ShowComparedSnapshots()
        {
            this.viewModel.SelectedSnapshot = this.comparison.PrimarySnapshot;
            this.viewModel.ComparisonSnapshot = this.comparison.ComparisonSnapshot;
            this.viewModel.IsComparing = false;
        }

        public void Dispose()
        {
            if (this.isDisposed)
                return;

            this.isDisposed = true;
            this.comparison.ComparedSnapshotsChanged -= this.OnComparedSnapshotsChanged;
        }
    }
}
