// Stand-in for DevExpress WPF Core server mode: a data source for a grid over an enumerable (read directly, not in the
// background); Refresh tells the bound grid to read it again.
using System;
using System.Collections;
using System.Collections.Specialized;

namespace DevExpress.Xpf.Core.ServerMode
{
    public class PLinqInstantFeedbackDataSource : IEnumerable, INotifyCollectionChanged, IDisposable
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IEnumerable ItemsSource { get; set; }

        public IEnumerator GetEnumerator()
        {
            return (ItemsSource ?? new object[0]).GetEnumerator();
        }

        public void Refresh()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Dispose()
        {
            ItemsSource = null;
            Refresh();
        }
    }
}
