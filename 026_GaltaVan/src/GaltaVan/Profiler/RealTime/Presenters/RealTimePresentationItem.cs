using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using GaltaVan.ComponentModel;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    /// <summary>
    /// Base of the parts of a real-time presentation layout. A changed value of an item raises
    /// ItemChanged on the item and on every item above it, and a changed child list raises
    /// ItemsChanged the same way, so the layout tells of any edit below it.
    /// </summary>
    public abstract class RealTimePresentationItem : ObservableBase
    {
        private RealTimePresentationItem parent;

        public event EventHandler ItemChanged;

        public event EventHandler ItemsChanged;

        /// <summary>
        /// The values that make up this item, without its child items.
        /// </summary>
        protected abstract IEnumerable<object> Values { get; }

        /// <summary>
        /// The child items, in order.
        /// </summary>
        protected virtual IEnumerable<RealTimePresentationItem> Children => Enumerable.Empty<RealTimePresentationItem>();

        /// <summary>
        /// True when both items are null, or are of the same type with equal values and matching
        /// children.
        /// </summary>
        public static bool Matches(RealTimePresentationItem x, RealTimePresentationItem y)
        {
            if (x == null || y == null)
                return x == null && y == null;
            if (x.GetType() != y.GetType() || !x.Values.SequenceEqual(y.Values))
                return false;

            var xChildren = x.Children.ToList();
            var yChildren = y.Children.ToList();
            if (xChildren.Count != yChildren.Count)
                return false;
            for (int i = 0; i < xChildren.Count; i++)
            {
                if (!Matches(xChildren[i], yChildren[i]))
                    return false;
            }
            return true;
        }

        protected void SetValue<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                if (field is RealTimePresentationItem oldItem)
                    oldItem.parent = null;
                field = value;
                if (value is RealTimePresentationItem newItem)
                    newItem.parent = this;
                this.RaisePropertyChanged(propertyName);
                this.OnItemChanged();
            }
        }

        /// <summary>
        /// Creates a child list whose added items report their changes to this item.
        /// </summary>
        protected ObservableCollection<T> CreateChildren<T>(IEnumerable<T> items) where T : RealTimePresentationItem
        {
            var children = new ObservableCollection<T>(items);
            foreach (var child in children)
                child.parent = this;
            children.CollectionChanged += this.Children_CollectionChanged;
            return children;
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (RealTimePresentationItem item in e.OldItems)
                    item.parent = null;
            }
            if (e.NewItems != null)
            {
                foreach (RealTimePresentationItem item in e.NewItems)
                    item.parent = this;
            }

            for (var item = this; item != null; item = item.parent)
                item.ItemsChanged?.Invoke(item, EventArgs.Empty);
        }

        protected void OnItemChanged()
        {
            for (var item = this; item != null; item = item.parent)
                item.ItemChanged?.Invoke(item, EventArgs.Empty);
        }

        private protected void AttachChild(RealTimePresentationItem child)
        {
            child.parent = this;
        }
    }
}
