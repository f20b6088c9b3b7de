/*
 * View models for browsing the root paths that keep managed objects alive in a memory profile.
 * Each displayed row wraps one of three kinds of content: a path entry, a root referrer, or a
 * truncation placeholder. Each row exposes its display texts and a navigation value. A row list
 * view model holds the current rows plus a selection collection, and the browser view model
 * creates one such list holder for its lifetime. The managed-type subclass adds toggles and
 * message texts whose setters raise change notification only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GaltaVan.ComponentModel;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Presenters;
using System.Collections.ObjectModel;
using GaltaVan.NetMemProfiler.Properties;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The constructor chosen sets ItemType and decides which payload is filled. Entry rows leave
    /// RootReferer null, root rows leave Entry null, and truncated rows leave both null.
    /// </summary>
    public class RootPathViewItem<T> 
    {
        private RootPathViewItemType m_itemType;
        private RootPathItemNavigation m_itemNavigation;
        private RootPathEntry<T> m_entry;
        private RootReferrer m_rootReferer;
        private RootPathItemTexts m_fieldTexts;

        internal RootPathViewItem( RootPathEntry<T> entry, RootPathItemTexts fieldTexts, RootPathItemNavigation navigation )
        {
            this.m_itemType = RootPathViewItemType.RootPathEntry;
            this.m_entry = entry;
            this.m_fieldTexts = fieldTexts;
            this.m_itemNavigation = navigation;
        }

        /// <summary>
        /// Entry rows built without a navigation value get RootPathItemNavigation.None.
        /// </summary>
        internal RootPathViewItem( RootPathEntry<T> entry, RootPathItemTexts fieldTexts  )
            : this( entry, fieldTexts, RootPathItemNavigation.None )
        {
        }

        internal RootPathViewItem( RootReferrer rootReferer, RootPathItemTexts fieldTexts, RootPathItemNavigation navigation )
        {
            this.m_itemType = RootPathViewItemType.Root;
            this.m_rootReferer = rootReferer;
            this.m_fieldTexts = fieldTexts;
            this.m_itemNavigation = navigation;
        }

        internal RootPathViewItem( RootReferrer rootReferer, RootPathItemTexts fieldTexts )
            : this( rootReferer, fieldTexts, RootPathItemNavigation.None )
        {
        }

        /// <summary>
        /// Builds the truncation placeholder row. Its texts are one resource string and two empty
        /// strings. Navigation is not assigned here, so it keeps the field's default value.
        /// </summary>
        internal RootPathViewItem()
        {
            this.m_itemType = RootPathViewItemType.Truncated;
            this.m_fieldTexts = new RootPathItemTexts( Properties.Resources.TruncatedRootPathItem,
                    "", "" );
        }

        public RootPathItemNavigation Navigation
        {
            get { return this.m_itemNavigation; }
        }

        public RootPathViewItemType ItemType
        {
            get { return this.m_itemType; }
        }

        /// <summary>
        /// Non-null only for rows whose ItemType is RootPathEntry.
        /// </summary>
        public RootPathEntry<T> Entry
        {
            get { return this.m_entry; }
        }

        /// <summary>
        /// Non-null only for rows whose ItemType is Root.
        /// </summary>
        public RootReferrer RootReferer
        {
            get { return this.m_rootReferer; }
        }

        public String Namespace
        {
            get { return m_fieldTexts.Namespace; }
        }

        public String Name
        {
            get { return m_fieldTexts.Name; }
        }

        public String Field
        {
            get { return this.m_fieldTexts.FieldName; }
        }
    }

    public class RootPathItemViewModel<T> : ObservableBase
    {
        private IList<RootPathViewItem<T>> rootPathItems;

        public RootPathItemViewModel()
        {
            // The selection collection is created once and its setter is private. Bindings can
            // therefore hold on to this one instance for the view model's lifetime.
            this.SelectedItems = new ObservableCollection<RootPathViewItem<T>>();
        }

        public IList<RootPathViewItem<T>> RootPathItems
        {
            get { return this.rootPathItems; }
            set
            {
                // This is a reference comparison. Assigning the same list instance again raises
                // nothing, so edits made inside an existing list do not notify bindings; assign a
                // new list to refresh the view.
                if( !object.ReferenceEquals( rootPathItems, value ) )
                {  
                    this.rootPathItems = value;
                    RaisePropertyChanged(nameof(RootPathItems));
                }
            }
        }

        public ConsecutiveSelectionStyle SelectionStyle { get; set; }

        public ObservableCollection<RootPathViewItem<T>> SelectedItems { get; private set; }
    }

    public class RootPathsBrowserViewModel<T> : SortableProfilerBrowserViewModel
    {
        public RootPathsBrowserViewModel()
        {
            // Each browser gets its own item view, and the private setter keeps it fixed after
            // construction.
            this.ItemView = new RootPathItemViewModel<T>();
        }

        public RootPathItemViewModel<T> ItemView { get; private set; }
    }

    public class TypeRootPathsBrowserViewModel : RootPathsBrowserViewModel<Metadata.Managed.ManagedType>
    {
        private string rootPathUnavailableMessage;
        private bool enableIdentifiedRoots;
        private bool enableRootPathDepth;

        public bool EnableIdentifiedRoots
        {
            get { return this.enableIdentifiedRoots; }
            set
            {
                if( this.enableIdentifiedRoots != value )
                {
                    this.enableIdentifiedRoots = value;
                    this.RaisePropertyChanged( nameof( EnableIdentifiedRoots ) );
                }
            }
        }

        public bool EnableRootPathDepth
        {
            get { return this.enableRootPathDepth; }
            set
            {
                if( this.enableRootPathDepth != value )
                {
                    this.enableRootPathDepth = value;
                    this.RaisePropertyChanged( nameof( EnableRootPathDepth ) );
                }
            }
        }

        private string rootPathsMessage;

        public string RootPathsMessage
        {
            get { return this.rootPathsMessage; }
            set
            {
                // The ordinal string comparison also treats null and "" as different. Changing
                // null to "" therefore raises both notifications, although RootPathsMessageVisible
                // stays false.
                if( this.rootPathsMessage != value )
                {
                    this.rootPathsMessage = value;
                    this.RaisePropertyChanged(nameof(RootPathsMessage));
                    // RootPathsMessageVisible is computed from the message and has no notification
                    // of its own, so it must be raised here. For example, changing "x" to "" flips
                    // it from true to false.
                    this.RaisePropertyChanged( nameof( RootPathsMessageVisible ) );
                }
            }
        }

        public bool RootPathsMessageVisible
        {
            // Visible whenever the message is neither null nor empty.
            get { return !string.IsNullOrEmpty( this.RootPathsMessage ); }
        }
        
        public string RootPathUnavailableMessage
        {
            get { return this.rootPathUnavailableMessage; }
            set
            {
                if( this.rootPathUnavailableMessage != value )
                {
                    this.rootPathUnavailableMessage = value;
                    RaisePropertyChanged(nameof(RootPathUnavailableMessage));
                }
            }
        }

        public RootPathsSettings Settings { get; set; }

        public RootPathTrunc[] RootPathTruncItems { get; private set; }

        public ICommand ActivatedCommand { get; internal set; }
    }
}
