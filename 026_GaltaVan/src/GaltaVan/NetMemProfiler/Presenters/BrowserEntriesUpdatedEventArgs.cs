using System;
using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Raised by a browser after its active entries have been rebuilt. A handler that selects an
    /// entry itself sets Handled, so the browser keeps its selection as set.
    /// </summary>
    public class BrowserEntriesUpdatedEventArgs<T> : EventArgs
    {
        public BrowserEntriesUpdatedEventArgs(IList<T> entries)
        {
            this.Entries = entries;
        }

        public IList<T> Entries { get; private set; }

        public bool Handled { get; set; }
    }
}
