/*
 * Extends the DevExpress grid view with two events, one raised after the base class clears the
 * column filters and one after the active filter's enabled state changes. It also replaces the
 * column customization window with a nested form. When the grid has no containing form, that form
 * makes the application's top-level window its owner before it is shown.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using GaltaVan.Collections;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.Utils;
using DevExpress.XtraGrid.Filter;
using DevExpress.Data.Filtering;
using DevExpress.XtraGrid.Views.Grid.Customization;
using DevExpress.Utils.Menu;
using GaltaVan.WinInterop.User;
using System.Runtime.InteropServices;

namespace GaltaVan.NetMemProfiler.Controls
{
	/// <summary>
	/// An extension of the DevExpress GridView, that supports filter changed events.
	/// </summary>
	internal class GridViewEx : GridView
	{
		public GridViewEx() : base()
		{ }

		public event EventHandler ColumnsFilterCleared;

		public event EventHandler FilterEnabledChanged;

		protected override DevExpress.XtraGrid.Views.Grid.Customization.CustomizationForm CreateCustomizationForm()
		{
			// Each time the view builds its customization window it gets this subclass, so the
			// owner handling below always applies.
			return new GridViewEx.CustomizationForm(this);
		}

		public override void ClearColumnsFilter()
		{
			base.ClearColumnsFilter();
			// The event is raised only after the base clear finishes, so handlers see the emptied
			// filter.
			if (this.ColumnsFilterCleared != null)
				this.ColumnsFilterCleared(this, EventArgs.Empty);
		}

		protected override void OnActiveFilterEnabledChanged()
		{
			base.OnActiveFilterEnabledChanged();
			if (this.FilterEnabledChanged != null)
				this.FilterEnabledChanged(this, EventArgs.Empty);
		}

		private class CustomizationForm : DevExpress.XtraGrid.Views.Grid.Customization.CustomizationForm
		{
			internal CustomizationForm(GridViewEx view)
				: base(view)
			{ }

			public override void ShowCustomization(Point location)
			{
				// A grid with no containing form leaves the customization window without an owner;
				// setting GWL_HWNDPARENT on its handle makes the main window its Win32 owner so it
				// stays above that window.
				if (this.ControlOwner.FindForm() == null)
				{
					IWin32Window mainWin = ProfilerApplication.Current.TopLevelWindow;
					UnsafeNativeMethods.SetWindowLongPtr(new HandleRef(this, this.Handle),
						UnsafeNativeMethods.GWL_HWNDPARENT,
						new HandleRef(mainWin, mainWin.Handle));
				}

				base.ShowCustomization(location);
			}
		}
	}
}
