/*
 * Base for settings flyouts: closing the flyout raises Closed, and setting any non-null
 * DialogResult clears StaysOpen and closes it, which in turn raises Closed.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Mvvm;

using System;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
	public abstract class FlyoutSettingsViewModel : ObservableBaseWithError, IFlyoutViewModel
    {
        protected FlyoutSettingsViewModel() { }

		public event EventHandler Closed;

		public virtual bool StaysOpen { get; protected internal set; }

		public virtual bool IsOpen { get; set; }

		public virtual bool? DialogResult { get; set; }

		protected void OnIsOpenChanged()
		{
			// Only a change to closed raises Closed; opening raises nothing.
			if (!IsOpen)
				Closed?.Invoke(this, EventArgs.Empty);
		}

		protected void OnDialogResultChanged()
		{
			// A null DialogResult leaves the flyout open.
			if(DialogResult != null)
			{
				StaysOpen = false;
				IsOpen = false;
			}
		}
	}
}
