/*
 * Wraps an ObservableCollection<T> read-only and makes its change notifications public, so it can
 * satisfy IReadOnlyObservableList<T>.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace GaltaVan.Collections {
    public class ReadOnlyObservableCollectionEx<T> : ReadOnlyObservableCollection<T>, IReadOnlyObservableList<T> {
        public ReadOnlyObservableCollectionEx( ObservableCollection<T> list ) : base( list ) { }

        /// <summary>
        /// The base event is protected; this public event forwards each handler to it.
        /// </summary>
        public new event NotifyCollectionChangedEventHandler CollectionChanged {
            add {
                base.CollectionChanged += value;
            }

            remove {
                base.CollectionChanged -= value;
            }
        }
    }
}
