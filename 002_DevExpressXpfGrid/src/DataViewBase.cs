/*
 * Supplies a helper on the view class that keeps an integer row limit from dropping below -1.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
namespace DevExpress.Xpf.Grid {
    public abstract partial class DataViewBase : System.Windows.Controls.Control, DevExpress.Xpf.Core.ILogicalOwner, System.Windows.IInputElement, IColumnOwnerBase, DevExpress.Xpf.Grid.Native.IConvertClonePropertyValue, DevExpress.Xpf.Printing.IPrintableControl, System.ComponentModel.INotifyPropertyChanged {
		/// <summary>
		/// Math.Max returns values of -1 or above unchanged and lifts anything lower to -1, so -5
		/// becomes -1 while 0 and 20 stay as they are.
		/// </summary>
		internal static int CoerceBestFitMaxRowCount(int baseValue) { return Math.Max(baseValue, -1); }
	}
}
