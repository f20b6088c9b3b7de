/*
 * Wraps an IncludeAllocations value so a list or combo box can show it, with ToString supplying
 * the display text from PresentersCommon.
 */
using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Presenters;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public sealed class IncludeAllocationsItem
    {
        public IncludeAllocationsItem( IncludeAllocations includeAllocations )
        {
            IncludeAllocations = includeAllocations;
        }

        public override string ToString()
        {
            return PresentersCommon.GetIncludeAllocationsText( IncludeAllocations );
        }

        /// <summary>
        /// Set once by the constructor and read-only from outside.
        /// </summary>
        public IncludeAllocations IncludeAllocations { get; private set; }
    }
}
