using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GaltaVan.ComponentModel;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// Holds the displayed steps and the current selection of a root graph path list. The items
    /// stay null until they are assigned.
    /// </summary>
    public class RootGraphPathItemViewModel<T> : ObservableBase where T : IEquatable<T>
    {
        private IList<RootGraphPathViewItem<T>> rootPathItems;

        public RootGraphPathItemViewModel()
        {
            // Created once, so bindings to the selection stay valid for the life of the view model.
            this.SelectedItems = new ObservableCollection<RootGraphPathViewItem<T>>();
        }

        public IList<RootGraphPathViewItem<T>> RootPathItems
        {
            get { return this.rootPathItems; }
            set
            {
                if (!object.ReferenceEquals(this.rootPathItems, value))
                {
                    this.rootPathItems = value;
                    RaisePropertyChanged(nameof(RootPathItems));
                }
            }
        }

        public RootPathItemSelectionStyle SelectionStyle { get; set; }

        public ObservableCollection<RootGraphPathViewItem<T>> SelectedItems { get; private set; }
    }
}
