/*
 * Generic browser view model over an equatable type T. It builds its RootGraphPathItemViewModel<T>
 * ItemView once in the constructor, and only code in the same assembly can set its
 * ActivatedCommand.
 */
using System;
using System.Windows.Input;
using DevExpress.Mvvm;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class RootGraphListViewModel<T> : ProfilerBrowserViewModel where T : IEquatable<T>
    {
        public RootGraphListViewModel()
        {
            this.ItemView = new RootGraphPathItemViewModel<T>();
        }

        public RootGraphPathItemViewModel<T> ItemView { get; private set; }

        public ICommand ActivatedCommand { get; internal set; }
    }
}
