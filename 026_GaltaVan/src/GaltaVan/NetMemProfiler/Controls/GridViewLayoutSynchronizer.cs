/*
 * Keeps a slave banded grid view's band order, band visibility, column placement, column widths
 * and sort in step with a master grid. The constructor hooks the master view's Layout event and
 * the master grid's SortingChanged event, then runs a full layout pass. A layout pass matches
 * bands and columns by Name, repositions them in the slave, and ends by copying the sort. A sort
 * change alone copies only the sort. A master view that is not banded throws
 * NotSupportedException, and views whose names don't correspond throw InvalidOperationException.
 * Dispose unhooks both events so the master stops driving the slave.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using GaltaVan.Diagnostics;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.BandedGrid;

namespace GaltaVan.NetMemProfiler.Controls {
	class GridViewLayoutSynchronizer : IDisposable {
		/// <summary>
		/// The grid is kept, not just its view, because SortingChanged is raised by the grid and
		/// must be unhooked from it in Dispose.
		/// </summary>
		private ProfilerGridControl m_masterGrid;
		private GridView m_masterView;
		private GridView m_slaveView;

		internal GridViewLayoutSynchronizer(ProfilerGridControl masterGrid, ProfilerGridControl slaveGrid) {
			ArgumentChecker.NotNull(masterGrid, "masterGrid");
			ArgumentChecker.NotNull(slaveGrid, "slaveGrid");

			m_masterGrid = masterGrid;
			m_masterView = masterGrid.GridView;
			m_slaveView = slaveGrid.GridView;

			if(m_masterView == null)
				throw new InvalidOperationException("masterGrid must be initialized");

			if( m_slaveView == null)
				throw new InvalidOperationException("slaveGrid must be initialized");

			// Auto width would rescale the copied widths to fit the slave, so it is turned off
			// before the first layout copy.
			m_slaveView.OptionsView.ColumnAutoWidth = false;

			m_masterView.Layout += new EventHandler(masterView_Layout);
			m_masterGrid.SortingChanged += new EventHandler(masterGrid_SortingChanged);

			SynchronizeColumnLayout();
		}

		void masterGrid_SortingChanged(object sender, EventArgs e) {
			SynchronizeColumnSort();
		}

		private void SynchronizeColumnSort() {
			// The clear and re-sort are batched so the slave re-sorts once. The finally block
			// ensures EndDataUpdate runs even if something throws.
			m_slaveView.BeginDataUpdate();
			try {
				m_slaveView.ClearSorting();
				int sortIndex = 0;
				// Master sort columns that have no slave column are skipped and do not advance
				// sortIndex, so slave indexes stay contiguous. For example, a master sorted by A,
				// B, C with B missing gives A index 0 and C index 1.
				foreach (GridColumn masterColumn in m_masterView.SortedColumns) {
					GridColumn slaveColumn = FindColumn(masterColumn.Name);
					if (slaveColumn != null) {
						slaveColumn.SortOrder = masterColumn.SortOrder;
                        slaveColumn.SortIndex = sortIndex++;
					}
				}
			} finally {
				m_slaveView.EndDataUpdate();
			}
		}


		private void masterView_Layout(object sender, EventArgs e) {
			SynchronizeColumnLayout();
		}

		/// <summary>
		/// Target for one slave column: the matching master column's visible index and width.
		/// </summary>
		class ColumnData {
			internal GridColumn m_slaveColumn;
			internal int m_visibleIndex;
			internal int m_width;

			internal ColumnData(GridColumn slaveColumn, int visibleIndex, int width) {
				m_slaveColumn = slaveColumn;
				m_visibleIndex = visibleIndex;
				m_width = width;
			}
		}

		/// <summary>
		/// Target for one slave band: the master band's visible index and visible width, plus the
		/// columns to place in it.
		/// </summary>
		class BandData {
			internal GridBand m_slaveBand;
			internal int m_visibleIndex;
			internal int m_width;

			internal List<ColumnData> m_slaveColumns = new List<ColumnData>();

			internal BandData(GridBand slaveBand, int visibleIndex, int width) {
				m_slaveBand = slaveBand;
				m_visibleIndex = visibleIndex;
				m_width = width;
			}
		}

		private void SynchronizeColumnLayout() {
			m_slaveView.BeginUpdate();
			// Auto width is suspended during the copy and restored in finally, so a slave that had
			// it on gets it back.
			bool autoWidth = m_slaveView.OptionsView.ColumnAutoWidth;
			if (autoWidth)
				m_slaveView.OptionsView.ColumnAutoWidth = false;

			try {
				BandedGridView masterBandedView = m_masterView as BandedGridView;
				BandedGridView slaveBandedView = m_slaveView as BandedGridView;

				List<BandData> bands = new List<BandData>();
				if (masterBandedView != null) {
					if (slaveBandedView == null)
						MismatchedViews();

					GridBand[] bandOrder = new GridBand[slaveBandedView.Bands.Count];
					// This pass only gathers targets from the master. Slave bands and columns are
					// not touched until every band has been matched, so a mismatch throws before
					// any visibility changes.
					foreach (GridBand masterBand in masterBandedView.Bands) {
						GridBand slaveBand = FindBand(masterBand.Name);
						if (slaveBand == null)
							MismatchedViews();

						if (masterBand.Visible)
							bandOrder[masterBand.VisibleIndex] = slaveBand;

						BandData bandData = new BandData(slaveBand, masterBand.VisibleIndex, masterBand.VisibleWidth);

						// A band's master columns must be either all present in the slave or all
						// absent. A mix, in either order, calls MismatchedViews.
						bool slaveColumnFound = false; // We have found one or more columns in slave band
						bool nonSlaveColumnsFound = false; // We have found columns in the masterBand that are not in the slave band
						foreach (GridColumn masterColumn in masterBand.Columns) {
							GridColumn slaveColumn = FindColumn(masterColumn.Name);
							if (slaveColumn != null) {
								if (nonSlaveColumnsFound)
									MismatchedViews();
								slaveColumnFound = true;

								bandData.m_slaveColumns.Add(new ColumnData(slaveColumn, masterColumn.VisibleIndex, masterColumn.Width));
							} else {
								if (slaveColumnFound)
									MismatchedViews();
								nonSlaveColumnsFound = true;
							}
						}

						if (nonSlaveColumnsFound) {
                            // This occurs for columns that are in the "BaseRow" band. The profiler grid controls
                            // dynamically updates their bands, so columns may change bands for these.
							foreach (GridColumn slaveColumn in slaveBand.Columns)
								bandData.m_slaveColumns.Add(new ColumnData(slaveColumn, slaveColumn.VisibleIndex, slaveColumn.Width));
						}

						// Columns are ordered by master visible index. Negative indexes, which the
						// placement loop treats as hidden, sort first.
						bandData.m_slaveColumns.Sort(delegate(ColumnData c1, ColumnData c2) {
							return c1.m_visibleIndex.CompareTo(c2.m_visibleIndex);
						});

						bands.Add(bandData);
					}

					bands.Sort(delegate(BandData b1, BandData b2) {
						return b1.m_visibleIndex.CompareTo(b2.m_visibleIndex);
					});

					// Every slave column is hidden first, except banded columns whose owner band
					// is already hidden. The loop below re-shows only the columns it places.
					foreach (GridColumn slaveColumn in m_slaveView.Columns) {
						BandedGridColumn bandSlaveCulumn = slaveColumn as BandedGridColumn;
						if (bandSlaveCulumn != null) {
							if (bandSlaveCulumn.OwnerBand == null || bandSlaveCulumn.OwnerBand.Visible)
								bandSlaveCulumn.Visible = false;
						} else
							slaveColumn.Visible = false;
					}

					foreach (BandData bandData in bands) {
						GridBand slaveBand = bandData.m_slaveBand;

						if (bandData.m_visibleIndex >= 0) {
							slaveBand.Visible = true;
							// Bands arrive in ascending visible index, so moving each one to its
							// index builds the order from left to right.
							slaveBand.Collection.MoveTo(bandData.m_visibleIndex, slaveBand);

							int totalWidth = 0;
							int fixedWidth = 0;
							int col = 0;
							foreach (ColumnData columnData in bandData.m_slaveColumns) {
								BandedGridColumn slaveColumn = (BandedGridColumn)columnData.m_slaveColumn;
								if (columnData.m_visibleIndex >= 0) {
									// col counts only the columns placed so far, so visible
									// columns are packed from position 0 in master order.
									slaveBand.Columns.MoveTo(col++, slaveColumn);
									slaveColumn.Visible = true;
									slaveColumn.Width = columnData.m_width;
									totalWidth += columnData.m_width;
									if (slaveColumn.OptionsColumn.FixedWidth)
										fixedWidth += columnData.m_width;
								} else
									slaveColumn.Visible = false;
							}

							// If the column widths don't add up to the master band width, the
							// resizable columns are scaled so the band keeps the master's width.
							// For example, a 300 band with a 100 fixed column and a 150 resizable
							// column gives a factor of (300-100)/(250-100)=1.33, and the 150
							// column becomes 200. The fixedWidth < totalWidth test avoids division
							// by zero when every column is fixed.
							if (totalWidth > 0 && totalWidth != bandData.m_width && fixedWidth < totalWidth) {
								double columnFactor = (double)(bandData.m_width - fixedWidth)
								   / (totalWidth - fixedWidth);

								foreach (GridColumn slaveColumn in slaveBand.Columns) {
									if (slaveColumn.Visible && !slaveColumn.OptionsColumn.FixedWidth)
										slaveColumn.Width = (int)Math.Round(
											slaveColumn.Width * columnFactor);
								}
							}
						} else {
							slaveBand.Visible = false;
						}
					}
				} else
                    throw new NotSupportedException("Only banded grid views can be synchronized");
			} finally {
				if (autoWidth)
					m_slaveView.OptionsView.ColumnAutoWidth = true;
				m_slaveView.EndUpdate();
			}

			// Every layout pass ends by re-copying the sort, so the constructor's initial pass
			// also sets up sorting.
			SynchronizeColumnSort();
		}

		private GridBand FindBand(string name) {
			BandedGridView slaveBandView = m_slaveView as BandedGridView;
			if (slaveBandView != null) {
				foreach (GridBand band in slaveBandView.Bands) {
					if (band.Name == name)
						return band;
				}
			}

			return null;
		}

		/// <summary>
		/// Linear search by Name that returns the first match, or null.
		/// </summary>
		private GridColumn FindColumn(string name) {
			if (m_slaveView != null) {
				foreach (GridColumn column in m_slaveView.Columns) {
					if (column.Name == name)
						return column;
				}
			}

			return null;
		}

		/// <summary>
		/// Always throws. It is called wherever a slave band or column does not correspond to the
		/// master's.
		/// </summary>
		private void MismatchedViews() {
			throw new InvalidOperationException("Master and slave view does not match");
		}

		/// <summary>
		/// Unhooks both master handlers. The slave keeps the last layout it received.
		/// </summary>
		public void Dispose() {
			m_masterView.Layout -= new EventHandler(masterView_Layout);
			m_masterGrid.SortingChanged -= new EventHandler(masterGrid_SortingChanged);
		}
	}
}
