using System;

namespace GaltaVan.UI.RichTexts
{
    /// <summary>
    /// Represents a list of tabs for a paragraph.
    /// </summary>
    public struct Tabs
    {
        /// <summary>
        /// Null for default(Tabs). TabCount treats null as empty, but the indexer does not.
        /// </summary>
        private Tab[] tabs;

        /// <summary>
        /// Initialises a new instance of the <see cref="Tabs"/> class from an array of
        /// <see cref="Tab"/>.
        /// </summary>
        /// <param name="tabs">The array of tabs.</param>
        public Tabs( Tab[] tabs )
        {
            // A defensive copy, so later changes to the caller's array cannot change this tab
            // list. A null array throws here.
            this.tabs = (Tab[])tabs.Clone();
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="Tabs"/> class from an array of
        /// <see cref="Tab"/> and a specified number of tabs.
        /// </summary>
        /// <param name="tabs">An array of tabs.</param>
        /// <param name="count">The number of tabs in <paramref name="tabs"/> that should be included in the
        /// new instance.</param>
        public Tabs( Tab[] tabs, int count )
        {
            // Copies only the first count items; a count larger than the source array throws
            // ArgumentException from Array.Copy.
            this.tabs = new Tab[count];
            Array.Copy( tabs, 0, this.tabs, 0, count );
        }

        /// <summary>
        /// Gets the number of tabs.
        /// </summary>
        public int TabCount
        {
            get
            {
                if ( tabs == null )
                    return 0;
                return tabs.Length;
            }
        }

        /// <summary>
        /// Gets the specified tab.
        /// </summary>
        /// <param name="index">The zero-based index of the <see name="value"/> to get.</param>
        public Tab this[int index]
        {
            // No null check, so indexing default(Tabs) throws NullReferenceException instead of an
            // index error.
            get { return tabs[index]; }
        }
    }
}
