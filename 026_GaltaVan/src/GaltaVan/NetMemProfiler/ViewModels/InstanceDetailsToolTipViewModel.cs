/*
 * Holds the contents of a tooltip showing an instance's call stack and fields. When Init runs
 * through IDynamicToolTip, a parameter that is an InstanceEntry is passed to the initializer
 * delegate supplied at construction. Any other parameter, or a null delegate, does nothing.
 */
using GaltaVan.ComponentModel;
using GaltaVan.NetMemProfiler.Mvvm;
using GaltaVan.Profiler.Memory.Presenters;
using System;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class InstanceDetailsToolTipViewModel : ObservableBase, IDynamicToolTip
    {
        private Action<InstanceEntry> initializer;
        string title;

        internal InstanceDetailsToolTipViewModel(Action<InstanceEntry> initializer)
        {
            this.initializer = initializer;


            this.CallStack = new CallStackFramesViewModel();
            this.Fields = new FieldsViewModel();

            // The size starts at 400 by 300. Width, Height and SelectedTabIndex raise no change
            // notification.
            this.Width = 400;
            this.Height = 300;
        }

        public string Title
        {
            get { return title; }
            set
            {
                // Notifies only on an actual change, so assigning the same title again raises
                // nothing.
                if(title != value)
                {
                    title = value;
                    this.RaisePropertyChanged(nameof(Title));
                }
            }
        }
        public CallStackFramesViewModel CallStack { get; private set; }

        public FieldsViewModel Fields { get; private set; }

        public double Width { get; set; }
        public double Height { get; set; }

        public int SelectedTabIndex { get; set; }

        void IDynamicToolTip.Cleanup()
        {
        }

        void IDynamicToolTip.Init(object parameter, bool isTrimmed)
        {
            if (parameter is InstanceEntry entry)
                initializer?.Invoke(entry);
        }
    }
}
