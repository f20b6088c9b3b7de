using System;
using DevExpress.Xpf.Grid;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    /// <summary>
    /// Starts a data update of the grid only on the first BeginUpdate, and ends it on Dispose,
    /// so a pass that changes nothing does not refresh the grid.
    /// </summary>
    internal sealed class GridDataUpdater : IDisposable
    {
        private readonly GridControl grid;
        private bool isUpdating;

        internal GridDataUpdater(GridControl grid)
        {
            this.grid = grid;
        }

        internal void BeginUpdate()
        {
            if (!this.isUpdating)
            {
                this.isUpdating = true;
                this.grid.BeginDataUpdate();
            }
        }

        public void Dispose()
        {
            if (this.isUpdating)
            {
                this.isUpdating = false;
                this.grid.EndDataUpdate();
            }
        }
    }
}
