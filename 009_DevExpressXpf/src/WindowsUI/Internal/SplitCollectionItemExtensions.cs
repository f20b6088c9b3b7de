/*
 * Records, for each item container, which collection splitter owns it and its index in the
 * collection. Items implementing ISplitCollectionItem store both themselves; any other
 * DependencyObject gets private attached properties; anything else throws. A change to the
 * attached index is reported to the current splitter, and a weak link from a container to its item
 * is kept alongside. Assigning a splitter computes the index before storing the splitter, which
 * keeps that first calculation from notifying anyone.
 */
using System;
using System.Windows;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core.Native;

namespace DevExpress.Xpf.WindowsUI.Internal {
    public static class SplitCollectionItemExtensions {
        [IgnoreDependencyPropertiesConsistencyChecker]
        static readonly DependencyProperty SplitterProperty;
        [IgnoreDependencyPropertiesConsistencyChecker]
        static readonly DependencyProperty CollectionIndexProperty;
        [IgnoreDependencyPropertiesConsistencyChecker]
        static readonly DependencyProperty ContainerItemProperty;

        static SplitCollectionItemExtensions() {
            SplitterProperty = DependencyProperty.RegisterAttached("Splitter", typeof(ICollectionSplitter), typeof(SplitCollectionItemExtensions));
            // Defaults to 0; each change is forwarded to the splitter through
            // OnCollectionIndexChanged.
            CollectionIndexProperty = DependencyProperty.RegisterAttached("CollectionIndex", typeof(int), typeof(SplitCollectionItemExtensions), new PropertyMetadata(0, OnCollectionIndexChanged));
            // Stores a WeakReference rather than the item itself.
            ContainerItemProperty = DependencyProperty.RegisterAttached("ContainerItem", typeof(WeakReference), typeof(SplitCollectionItemExtensions), new PropertyMetadata(null));
        }
        public static ICollectionSplitter GetSplitter(DependencyObject obj) {
            return (ICollectionSplitter)obj.GetValue(SplitterProperty);
        }
        public static int GetCollectionIndex(DependencyObject obj) {
            return (int)obj.GetValue(CollectionIndexProperty);
        }
        internal static void SetContainerItem(this object container, object item) {
            container.SetWeakRefObject(ContainerItemProperty, item);
        }
        internal static object GetContainerItem(this object container) {
            return container.GetWeakRefObject<object>(ContainerItemProperty);
        }
        static void SetSplitter(DependencyObject obj, ICollectionSplitter splitter) {
            if(splitter == null) {
                // The splitter is cleared first, so resetting the index to 0 finds no splitter and
                // sends no notification.
                obj.ClearValue(SplitterProperty);
                obj.ClearValue(CollectionIndexProperty);
                return;
            }
            // Only the first assignment computes an index, and it runs before the splitter is
            // stored, so that change stays silent. Replacing one splitter with another keeps the
            // old index.
            if(GetSplitter(obj) == null) {
                GetItemCollectionIndex(obj, splitter);
            }
            obj.SetValue(SplitterProperty, splitter);
        }
        static void SetCollectionIndex(DependencyObject obj, int index) {
            obj.SetValue(CollectionIndexProperty, index);
        }

        /// <summary>
        /// Sends both new and old values; does nothing while no splitter is set.
        /// </summary>
        static void OnCollectionIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            var splitter = GetSplitter(obj);
            splitter.Do(x => x.OnCollectionIndexChanged(obj, (int)e.NewValue, (int)e.OldValue));
        }
        public static void UpdateCollectionIndex(DependencyObject item) {
            var splitter = GetSplitter(item);
            if(splitter != null) {
                var itemCollectionIndex = splitter.CalculateActualItemCollectionIndex(item);
                // A result of -1 leaves the stored index unchanged.
                if(itemCollectionIndex > -1) {
                    SetCollectionIndex(item, itemCollectionIndex);
                }
            }
        }

        internal static void AssignItemSplitter(this object item, ICollectionSplitter splitter) {
            // ISplitCollectionItem wins even when the item is also a DependencyObject.
            if(item is ISplitCollectionItem) {
                ((ISplitCollectionItem)item).Splitter = splitter;
                return;
            }
            if(item is DependencyObject) {
                SetSplitter((DependencyObject)item, splitter);
                return;
            }
            throw new InvalidOperationException("Invalid item container");
        }
        internal static int GetItemCollectionIndex(this object item) {
            if(item is ISplitCollectionItem) {
                return ((ISplitCollectionItem)item).CollectionIndex;
            }
            if(item is DependencyObject) {
                return GetCollectionIndex((DependencyObject)item);
            }
            throw new InvalidOperationException("Invalid item container");
        }
        internal static int GetItemCollectionIndex(this object item, ICollectionSplitter splitter) {
            if(item is ISplitCollectionItem) {
                return ((ISplitCollectionItem)item).CollectionIndex;
            }
            if(item is DependencyObject) {
                var dependencyObject = (DependencyObject)item;
                // Calculates only when no index was set locally and no splitter is assigned. If
                // the calculation returns 3, it is stored and 3 is returned; if it returns -1, the
                // default 0 is returned.
                if(dependencyObject.ReadLocalValue(CollectionIndexProperty) == DependencyProperty.UnsetValue && GetSplitter(dependencyObject) == null) {
                    var index = splitter.CalculateActualItemCollectionIndex(dependencyObject);
                    if(index > -1) {
                        SetCollectionIndex(dependencyObject, index);
                    }
                }
                return GetCollectionIndex((DependencyObject)item);
            }
            throw new InvalidOperationException("Invalid item container");
        }
    }
}
