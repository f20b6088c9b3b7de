/*
 * Keeps a WPF element collection in step with a view-model list. Each ItemsSource item gets a
 * TElement made from the TemplateSelector, the Template or the item itself, and when
 * keepInitialElements is set these go after the elements captured as initial. UpdateElementsImpl
 * does the sync: it moves, inserts and removes in place when the collection is an
 * ObservableCollection of TElement, and rebuilds the generated tail otherwise. The source's
 * CollectionChanged is subscribed only while the container is loaded, so Loaded subscribes and
 * resyncs and Unloaded unsubscribes. ElementsUpdated fires after each completed sync.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.Charts
{
    public class MvvmItemsSourceHelper<TElement> where TElement : class
    {
        private readonly FrameworkElement container;
        private IList elementCollection;
        private readonly bool useObservableCollection;
        /// <summary>
        /// Tracked only with keepInitialElements; initialElementsInitialized marks that the set has
        /// been captured, which happens once.
        /// </summary>
        private HashSet<object> initialElements;
        private bool initialElementsInitialized;
        private IList itemsSource;
        private Style style;
        private DataTemplate template;
        private DataTemplateSelector templateSelector;
        /// <summary>
        /// True while source_CollectionChanged is attached to the current ItemsSource, so the
        /// handler is never attached twice or detached from a source it was not attached to.
        /// </summary>
        private bool changeHandlerAdded;

        public event EventHandler ElementsUpdated;

        public MvvmItemsSourceHelper(FrameworkElement container, IList elementCollection, bool useObservableCollection, bool keepInitialElements = false)
        {
            this.container = container;
            this.elementCollection = elementCollection;
            this.useObservableCollection = useObservableCollection;
            if (keepInitialElements)
            {
                this.initialElements = new HashSet<object>();
                this.TryInitializeInitialElements();
            }

            this.container.Loaded += this.Container_Loaded;
            this.container.Unloaded += this.Container_Unloaded;
        }

        public IList ElementCollection
        {
            get { return this.elementCollection; }
        }

        /// <summary>
        /// The selector's template is tried first, then Template. With neither, the item itself is
        /// used only if it already is a TElement; otherwise null is returned and UpdateElementsImpl
        /// throws. If the template's content is not a TElement, the item itself is again the
        /// fallback. A generated element gets the item as DataContext, which IndexOfElement later
        /// matches on, and gets the current Style.
        /// </summary>
        private TElement CreateElement(object item)
        {
            var templ = this.style;
            DataTemplate dt = null;
            var ts = this.templateSelector;

            if (ts != null)
            {
                dt = ts.SelectTemplate(item, this.container);
            }

            if (dt == null)
            {
                dt = this.template;
            }

            if (dt == null && !(item is TElement))
            {
                return null;
            }

            TElement element = dt != null ? dt.LoadContent() as TElement : null;
            if (element == null)
            {
                element = item as TElement;
            }

            if (element is FrameworkElement fe)
            {
                if (element != item)
                {
                    fe.DataContext = item;
                }

                if (templ != null)
                {
                    fe.Style = templ;
                }
            }

            return element;
        }

        /// <summary>
        /// The setter detaches from the old source before the swap and attaches to the new one only
        /// when the container is loaded; otherwise Container_Loaded attaches later. It calls
        /// UpdateElementsImpl directly rather than UpdateElements, so setting null still removes
        /// the generated elements.
        /// </summary>
        public IList ItemsSource
        {
            get { return this.itemsSource; }
            set
            {
                if (this.itemsSource != value)
                {
                    var oldValue = this.itemsSource;
                    if (this.changeHandlerAdded)
                    {
                        if (oldValue is INotifyCollectionChanged ncc)
                        {
                            ncc.CollectionChanged -= this.source_CollectionChanged;
                        }

                        this.changeHandlerAdded = false;
                    }

                    this.itemsSource = value;

                    if (this.container.IsLoaded)
                    {
                        if (this.itemsSource is INotifyCollectionChanged ncc)
                        {
                            ncc.CollectionChanged += this.source_CollectionChanged;
                            this.changeHandlerAdded = true;
                        }
                    }

                    this.UpdateElementsImpl(false);
                }
            }
        }

        /// <summary>
        /// Returns the first TElement whose DataContext is the item by reference, or -1 if there is
        /// none or the collection is null.
        /// </summary>
        private int IndexOfElement(object item)
        {
            var elemColl = this.elementCollection;
            if (elemColl != null)
            {
                for (int i = 0; i < elemColl.Count; i++)
                {
                    if (elemColl[i] is FrameworkElement fe && fe.DataContext == item
                        && fe is TElement)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        private void source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateElements(false);
        }

        /// <summary>
        /// Returns true straight away when initial elements are not kept. Otherwise the set is
        /// captured the first time the container is loaded or the collection holds something, so
        /// elements present before loading are recorded instead of an empty set. Until then it
        /// returns false.
        /// </summary>
        private bool TryInitializeInitialElements()
        {
            if (this.initialElements == null)
            {
                return true;
            }

            if (!this.initialElementsInitialized)
            {
                if (this.container.IsLoaded || this.elementCollection.Count > 0)
                {
                    foreach (object element in this.elementCollection)
                    {
                        if (element != null)
                        {
                            this.initialElements.Add(element);
                        }
                    }

                    this.initialElementsInitialized = true;
                }
            }

            return this.initialElementsInitialized;
        }

        private void UpdateElements(bool reset)
        {
            if (this.itemsSource != null)
            {
                this.UpdateElementsImpl(reset);
            }
        }


        private void UpdateElementsImpl(bool reset)
        {
            if (!this.TryInitializeInitialElements())
            {
                // Cannot add or remove elements until the initial elements has been determined.
                return;
            }

            var obsCollection = this.useObservableCollection ? this.elementCollection as System.Collections.ObjectModel.ObservableCollection<TElement> : null;

            var rebuiltElements = obsCollection == null ? new List<TElement>() : null;

            // iSkip counts initial elements still in the collection. Generated elements start at
            // that index, so item i belongs at i + iSkip.
            int iSkip = 0;
            if (this.initialElements != null)
            {
                foreach (object element in this.elementCollection)
                {
                    if (element != null && this.initialElements.Contains(element))
                    {
                        iSkip++;
                    }
                }
            }

            if (this.itemsSource != null)
            {
                for (int i = 0; i < this.itemsSource.Count; i++)
                {
                    object item = this.itemsSource[i];
                    if (item == null)
                    {
                        throw new NotSupportedException("null items are not supported by MvvmItemsSourceHelper.");
                    }

                    // An existing element is reused only when it sits at or after the target slot,
                    // because earlier slots hold elements already placed for previous items. With
                    // initial element A, collection [A, e(y), e(x)] and items [x, y], iSkip is 1:
                    // x is found at 2 and moved to 1, then y is found at 2 and stays. For items
                    // [x, x], the second x matches the first copy's earlier slot, so a new element
                    // is created. With reset, every item gets a fresh element.
                    int iExisting = reset ? -1 : this.IndexOfElement(item);
                    int iCollection = i + iSkip;
                    if (iExisting >= iCollection)
                    {
                        if (obsCollection != null)
                        {
                            if (iCollection != iExisting)
                            {
                                obsCollection.Move(iExisting, iCollection);
                            }
                        }
                        else
                        {
                            // In rebuild mode the reused element is copied into the new list in
                            // item order, and the old collection is cut back after the loop.
                            rebuiltElements.Add((TElement)this.elementCollection[iExisting]);
                        }
                    }
                    else
                    {
                        var newSeries = this.CreateElement(item);
                        if (newSeries != null)
                        {
                            if (obsCollection != null)
                            {
                                obsCollection.Insert(iCollection, newSeries);
                            }
                            else
                            {
                                rebuiltElements.Add(newSeries);
                            }
                        }
                        else
                        {
                            throw new InvalidOperationException("Failed to create RenderableSeries.");
                        }
                    }
                }
            }


            // Elements past the generated range belonged to removed items and are dropped. For
            // example, one initial element, two items and five elements removes indexes 4 and then
            // 3.
            if (obsCollection != null)
            {
                // Remove any remaining extra elements
                for (int i = this.elementCollection.Count - 1; i >= (this.itemsSource?.Count ?? 0) + iSkip; i--)
                {
                    obsCollection.RemoveAt(i);
                }
            }
            else
            {
                // Rebuild mode cuts the collection back to its first iSkip entries, which are
                // taken as the initial elements, then appends the rebuilt elements. A
                // List<TElement> uses RemoveRange and AddRange; any other IList is trimmed and
                // filled one element at a time.
                var elementList = this.elementCollection as List<TElement>;
                // With no initial elements, everything is cleared. The reused elements are already
                // kept in rebuiltElements.
                if (iSkip == 0)
                {
                    this.elementCollection.Clear();
                }
                else if (elementList != null)
                {
                    elementList.RemoveRange(iSkip, elementList.Count - iSkip);
                }
                else
                {
                    // Remove any remaining extra elements
                    for (int i = this.elementCollection.Count - 1; i >= iSkip; i--)
                    {
                        this.elementCollection.RemoveAt(i);
                    }
                }

                if (elementList != null)
                {
                    elementList.AddRange(rebuiltElements);
                }
                else if (rebuiltElements != null)
                {
                    foreach (var elem in rebuiltElements)
                    {
                        this.elementCollection.Add(elem);
                    }
                }
            }

            // Not raised when the update returned early because the initial elements were not yet
            // captured.
            this.ElementsUpdated?.Invoke(this, EventArgs.Empty);
        }

        public Style Style
        {
            get { return this.style; }
            set
            {
                if (this.style != value)
                {
                    this.style = value;
                    this.UpdateElementsStyle();
                }
            }
        }

        /// <summary>
        /// Applies the Style to every FrameworkElement in the collection, initial elements
        /// included, but only while an ItemsSource is set.
        /// </summary>
        private void UpdateElementsStyle()
        {
            if (this.itemsSource != null && this.elementCollection != null)
            {
                foreach (var elem in this.elementCollection)
                {
                    if (elem is FrameworkElement fel)
                    {
                        fel.Style = this.style;
                    }
                }
            }
        }

        public DataTemplate Template
        {
            get { return this.template; }
            set
            {
                if (this.template != value)
                {
                    this.template = value;
                    // With the reset flag, elements that already exist are recreated, so the new
                    // template applies to them.
                    this.UpdateElements(true);
                }
            }
        }

        public DataTemplateSelector TemplateSelector
        {
            get { return this.templateSelector; }
            set
            {
                if (this.templateSelector != value)
                {
                    this.templateSelector = value;
                    // As with Template, the reset recreates every generated element so that the
                    // new selector is used.
                    this.UpdateElements(true);
                }
            }
        }

        /// <summary>
        /// Attaches to the source if needed and resyncs, catching up on changes the source made
        /// while the container was unloaded and not subscribed.
        /// </summary>
        private void Container_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.changeHandlerAdded)
            {
                if (this.container.IsLoaded)
                {
                    if (this.itemsSource is INotifyCollectionChanged ncc)
                    {
                        ncc.CollectionChanged += this.source_CollectionChanged;
                        this.changeHandlerAdded = true;
                    }
                }
            }

            this.UpdateElements(false);
        }

        /// <summary>
        /// Only detaches the handler; the generated elements stay in the collection until the next
        /// sync.
        /// </summary>
        private void Container_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.changeHandlerAdded)
            {
                if (!this.container.IsLoaded)
                {
                    if (this.itemsSource is INotifyCollectionChanged ncc)
                    {
                        ncc.CollectionChanged -= this.source_CollectionChanged;
                        this.changeHandlerAdded = false;
                    }
                }
            }
        }
    }
}
