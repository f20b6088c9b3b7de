using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Mvvm;
using GaltaVan.Profiler.RealTime.Series;
using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    /// <summary>
    /// The item (series or group) displayed by the <see cref="RealTimeSeriesGridControl"/>.
    /// </summary>
    /// <seealso cref="GaltaVan.ComponentModel.ObservableBase" />
    public class RealTimeItemDescriptionItem : RealTimeIconAndTextItem
    {
        /// <summary>
        /// Children are only added through AddChild, which also sets their GroupItem, so every
        /// child can find its group again.
        /// </summary>
        private readonly List<RealTimeItemDescriptionItem> childItems = new List<RealTimeItemDescriptionItem>();

        private bool isExpanded;

        /// <summary>
        /// Called with false for the short Text and with true for FullText and ToString, so both
        /// name forms come from one place.
        /// </summary>
        private Func<RealTimeItemDescription, bool, string> nameGetter;

        /// <summary>
        /// Initializes a new instance of the <see cref="RealTimeItemDescriptionItem"/> class.
        /// </summary>
        /// <param name="iconInfo">The icon for the series.</param>
        /// <param name="value">The value.</param>
        /// <param name="nameGetter">The name getter; used to consistently format the name of the items.</param>
        public RealTimeItemDescriptionItem(RealTimeSeriesIconInfo iconInfo,
            RealTimeItemDescription value,
            Func<RealTimeItemDescription, bool, string> nameGetter)
        {
            this.IconInfo = iconInfo;
            this.Value = value;
            this.nameGetter = nameGetter;
        }

        /// <summary>
        /// Gets or sets the group item.
        /// </summary>
        /// <value>
        /// The group item.
        /// </value>
        public RealTimeItemDescriptionItem GroupItem { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether this instance is expanded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is expanded; otherwise, <c>false</c>.
        /// </value>
        public bool IsExpanded
        {
            get => this.isExpanded;
            set
            {
                // Only a real change raises notifications, so setting the same value does not make
                // every child re-evaluate its visibility.
                if (this.isExpanded != value)
                {
                    this.isExpanded = value;
                    this.RaisePropertyChanged(nameof(IsExpanded));
                    this.RaisePropertyChanged(nameof(this.IsCollapsed));
                    // A child's IsVisible depends on this group's IsExpanded, so each child must
                    // be told once the flag has changed.
                    foreach (var childItem in this.childItems)
                    {
                        childItem.NotifyGroupExpandChange();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <returns>
        /// The text.
        /// </returns>
        public override string Text
        {
            get
            {
                return this.nameGetter(this.Value, false);
            }
        }

        /// <summary>
        /// Gets the full text, including series or group name.
        /// </summary>
        /// <value>
        /// The full text of the value.
        /// </value>
        public string FullText
        {
            get
            {
                return this.nameGetter(this.Value, true);
            }
        }

        /// <summary>
        /// Gets the child items.
        /// </summary>
        /// <value>
        /// The child items.
        /// </value>
        public IList<RealTimeItemDescriptionItem> ChildItems => this.childItems;

        /// <summary>
        /// Gets a value indicating whether this instance is the default series.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is the default; otherwise, <c>false</c>.
        /// </value>
        public bool IsDefault { get; internal set; }

        /// <summary>
        /// Gets the name of the group.
        /// </summary>
        /// <value>
        /// The name of the group.
        /// </value>
        public string GroupItemKey => this.GroupItem?.ItemKey ?? "";

        /// <summary>
        /// Gets a value indicating whether this instance is a group.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is a group; otherwise, <c>false</c>.
        /// </value>
        public bool IsGroup => this.Value is RealTimeGroupDescription;

        /// <summary>
        /// Gets a value indicating whether this instance is a grouped item.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is a grouped item; otherwise, <c>false</c>.
        /// </value>
        public bool IsGroupedItem => this.GroupItem != null;

        /// <summary>
        /// Gets the unique item key.
        /// </summary>
        /// <value>
        /// The item key.
        /// </value>
        public string ItemKey => this.Value.ItemKey;

        /// <summary>
        /// Gets a value indicating whether this instance is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsVisible => this.GroupItem == null || this.GroupItem.IsExpanded;

        /// <summary>
        /// Gets a value indicating whether this instance is collapsed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is collapsed; otherwise, <c>false</c>.
        /// </value>
        public bool IsCollapsed => !this.isExpanded;

        /// <summary>
        /// Gets an item value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public RealTimeItemDescription Value { get; }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return this.nameGetter(this.Value, true);
        }

        internal void AddChild(RealTimeItemDescriptionItem seriesItem)
        {
            // GroupItem is set before the add, so the child already reports IsGroupedItem and
            // IsVisible correctly when it joins the list.
            seriesItem.GroupItem = this;
            this.childItems.Add(seriesItem);
        }

        internal void NotifyGroupExpandChange()
        {
            // Only IsVisible depends on the group's expanded state, so it is the only property
            // raised here.
            this.RaisePropertyChanged(nameof(this.IsVisible));
        }
    }
}
