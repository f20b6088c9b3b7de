/*
 * A TextBlock whose Inlines mirror a bindable collection of Inline objects. When InlinesSource
 * changes, the change callback moves the collection-changed subscription from the old collection
 * to the new one and rebuilds Inlines. Later changes inside the collection rebuild Inlines again
 * from the collection that raised them.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GaltaVan.WpfControls
{
    /// <summary>
    /// Bindable textblock.
    /// </summary>
    public class BindableTextBlock : TextBlock
    {
        #region Fields

        public static readonly DependencyProperty InlinesSourceProperty =
            DependencyProperty.Register(
                "InlinesSource",
                typeof(ICollection<Inline>),
                typeof(BindableTextBlock),
                new PropertyMetadata(null, OnInlinesSourceChanged));
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets InlinesSource.
        /// </summary>
        public ICollection<Inline> InlinesSource
        {
            get
            {
                return (ICollection<Inline>)this.GetValue(InlinesSourceProperty);
            }

            set
            {
                this.SetValue(InlinesSourceProperty, value);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Unsubscribing from the old collection stops a replaced collection from rebuilding this
        /// control. A collection that raises no change notifications is copied once but not tracked
        /// afterwards.
        /// </summary>
        private static void OnInlinesSourceChanged(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            BindableTextBlock @this = sender as BindableTextBlock;
            if (@this != null)
            {
                INotifyCollectionChanged oldList = e.OldValue as INotifyCollectionChanged;
                if (oldList != null)
                    oldList.CollectionChanged -= new NotifyCollectionChangedEventHandler(@this.InlineCollectionChanged);

                INotifyCollectionChanged newList = e.NewValue as INotifyCollectionChanged;
                if (newList != null)
                    newList.CollectionChanged += new NotifyCollectionChangedEventHandler(@this.InlineCollectionChanged);

                @this.InitInlines((ICollection<Inline>)e.NewValue);
            }
        }

        /// <summary>
        /// Inlines is rebuilt from scratch rather than by applying each individual change, and a
        /// null collection leaves the block empty.
        /// </summary>
        private void InitInlines(ICollection<Inline> collection)
        {
            Inlines.Clear();
            if (collection != null)
                Inlines.AddRange(collection);
        }

        /// <summary>
        /// The sender is the collection that raised the event; it is cast back to
        /// ICollection&lt;Inline&gt; and copied in full.
        /// </summary>
        private void InlineCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            InitInlines((ICollection<Inline>)sender);
        }

        #endregion
    }
}
