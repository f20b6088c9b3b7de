/*
 * Adapts an InstancePathView to the generic TreePathView<T> contract by subscribing to the path's
 * tree command and expand events and re-raising them with this view as sender. ListMode switches
 * the path between tree and flat display. In any mode other than Tree, the selection is widened so
 * every row between the lowest and highest selected row is selected, and isLocked mutes the expand
 * handler while that runs. Data goes in through SetData and comes back typed through GetData.
 */
using System;

using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout;

using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.UI;

using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler
{
	#region GridTreePathView

	internal sealed class GridTreePathView<T> : TreePathView<T>, IEditorLocker
	{
		private readonly InstancePathView _path;
		private GridViewMode _listMode;
		/// <summary>
		/// True only while ProcessSelectionChange selects rows, so that OnTreeExpand ignores events
		/// raised during that time instead of re-entering the widening or raising ViewChanged.
		/// </summary>
		private bool isLocked;
		private EventHandler _changed;
		/// <summary>
		/// Subscribers added through the overridden ProcessCommand and UpdateCommand events; the
		/// path's own events are forwarded to them with this view as sender.
		/// </summary>
		private ProcessUICommandEventHandler _treeProcessCommand = null;
		private UpdateUICommandEventHandler _treeUpdateCommand = null;

		internal GridTreePathView(InstancePathView path)
		{
			_path = path;

			_path.TreeProcessCommand += OnTreeProcessCommand;
			_path.TreeUpdateCommand += OnTreeUpdateCommand;
			_path.TreeExpand += OnTreeExpand;
		}

		private void OnTreeExpand(object sender, EventArgs e)
		{
			if (!isLocked)
			{
				ProcessSelectionChange();
				if (_changed != null)
				{
					_changed(this, EventArgs.Empty);
				}	
			}
		}

		private void OnTreeUpdateCommand(object sender, UpdateUICommandEventArgs e)
		{
			if (_treeUpdateCommand != null)
				_treeUpdateCommand(this, e);
		}

		private void OnTreeProcessCommand(object sender, ProcessUICommandEventArgs e)
		{
			if (_treeProcessCommand != null)
				_treeProcessCommand(this, e);
		}

		private void ProcessSelectionChange()
		{
			if (_listMode != GridViewMode.Tree)
			{
				// Starting from the extremes, selected rows 7, 3 and 5 give firstRow 3 and lastRow
				// 7, so rows 3 through 7 all get selected; with no selection the loop never runs
				// and the firstRow <= lastRow test skips the rest.
				int firstRow = int.MaxValue;
				int lastRow = int.MinValue;

				foreach (int id in _path.GridView.GetSelectedRows())
				{
					firstRow = Math.Min(id, firstRow);
					lastRow = Math.Max(id, lastRow);
				}

				if (firstRow <= lastRow)
				{
					// The finally block clears isLocked and ends the selection batch even if
					// SelectRow throws.
					_path.GridView.BeginSelection();
					isLocked = true;
					try
					{
						for (int j = firstRow; j <= lastRow; j++)
							_path.GridView.SelectRow(j);
					}
					finally
					{
						isLocked = false;
						_path.GridView.EndSelection();
					}
				}
			}
		}

		public event EventHandler ViewChanged
		{
			add { _changed += value; }
			remove { _changed -= value; }
		}

		public GridViewMode ListMode
		{
			get { return _listMode; }
			set
			{
				if (value != _listMode)
				{
					switch (value)
					{
						case GridViewMode.Tree:
							_path.IsFlat = false;
							break;

						case GridViewMode.Flat:
							_path.IsFlat = true;
							_path.GridView.OptionsSelection.MultiSelectMode =
								GridMultiSelectMode.CellSelect;
							break;

						default:
							// Any value other than Tree or Flat throws before _listMode changes.
							throw new ArgumentException("Invalid value", "value");
					}

					_listMode = value;

					// After a mode change the selection is widened at once and ViewChanged is
					// raised even though no expand occurred.
					ProcessSelectionChange();

					if (_changed != null)
					{
						_changed(this, EventArgs.Empty);
					}
				}
			}
		}

		public override void SetData(RootPathViewItem<T>[] rootItems)
		{
			_path.DataSource = rootItems;
		}

		public RootPathViewItem<T> CurrentRoot
		{
			// Null when the path's current root is not a RootPathViewItem<T>.
			get { return _path.CurrentRoot as RootPathViewItem<T>; }
		}

		public RootPathViewItem<T>[] GetData()
		{
			object[] untypedArray = _path.GetDataSource();

			// Unlike CurrentRoot, this cast throws InvalidCastException if any element is not a
			// RootPathViewItem<T>.
			return Array.ConvertAll<object, RootPathViewItem<T>>(untypedArray, item => (RootPathViewItem<T>)item);
		}

		public override event ProcessUICommandEventHandler ProcessCommand
		{
			add { _treeProcessCommand += value; }
			remove { _treeProcessCommand -= value; }
		}

		public override event UpdateUICommandEventHandler UpdateCommand
		{
			add { _treeUpdateCommand += value; }
			remove { _treeUpdateCommand -= value; }
		}
	}

	#endregion

}
