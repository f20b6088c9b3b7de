// Stand-in for DevExpress.Data (shared by the WinForms and WPF stand-ins): sort, summary and unbound-column
// enums, selection-change arguments and the grid data controller that lists the rows of a data source.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace DevExpress.Data
{
	public enum ColumnSortOrder { None, Ascending, Descending }
	public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }
	public enum SummaryItemType { Sum, Min, Max, Count, Average, Custom, None }
	public enum CustomSummaryProcess { Start, Calculate, Finalize }

	public class CustomSummaryEventArgs : EventArgs
	{
		public CustomSummaryEventArgs() { }
		public CustomSummaryEventArgs(int rowHandle, object fieldValue, CustomSummaryProcess summaryProcess, object item)
		{
			RowHandle = rowHandle; FieldValue = fieldValue; SummaryProcess = summaryProcess; Item = item;
		}
		public int RowHandle { get; private set; }
		public object FieldValue { get; private set; }
		public CustomSummaryProcess SummaryProcess { get; private set; }
		public object Item { get; private set; }
		public object TotalValue { get; set; }
		public bool IsGroupSummary { get; set; }
		public int GroupRowHandle { get; set; }
	}
	public delegate void CustomSummaryEventHandler(object sender, CustomSummaryEventArgs e);

	public class SelectionChangedEventArgs : EventArgs
	{
		public SelectionChangedEventArgs() : this(CollectionChangeAction.Refresh, int.MinValue) { }
		public SelectionChangedEventArgs(CollectionChangeAction action, int controllerRow) { Action = action; ControllerRow = controllerRow; }
		public CollectionChangeAction Action { get; private set; }
		public int ControllerRow { get; private set; }
	}
	public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

	/// <summary>Lists the rows of a data source (IList, IListSource) and reads their values by field name.</summary>
	public class BaseGridController : IDisposable
	{
		object dataSource;
		IList list;
		PropertyDescriptorCollection properties;
		public object DataSource
		{
			get { return dataSource; }
			set
			{
				dataSource = value;
				IListSource source = value as IListSource;
				list = source != null ? source.GetList() : value as IList;
				properties = null;
				if (list is ITypedList)
					properties = ((ITypedList)list).GetItemProperties(null);
				else if (list != null && list.Count > 0 && list[0] != null)
					properties = TypeDescriptor.GetProperties(list[0]);
				DoSortRows();
			}
		}
		public IList ListSource { get { return list; } }
		public int VisibleCount { get { return list == null ? 0 : list.Count; } }
		public virtual object GetRow(int rowHandle)
		{
			return list != null && rowHandle >= 0 && rowHandle < list.Count ? list[rowHandle] : null;
		}
		public virtual object GetRowValue(int rowHandle, string fieldName)
		{
			object row = GetRow(rowHandle);
			if (row == null || string.IsNullOrEmpty(fieldName))
				return null;
			PropertyDescriptor p = (properties ?? TypeDescriptor.GetProperties(row)).Find(fieldName, false);
			if (p == null)
				p = TypeDescriptor.GetProperties(row).Find(fieldName, false);
			return p == null ? null : p.GetValue(row);
		}
		public virtual void RefreshData() { DoSortRows(); }
		protected virtual void DoSortRows() { }
		public virtual void Dispose() { }
	}

	public class GridDataController : BaseGridController
	{
	}
}
