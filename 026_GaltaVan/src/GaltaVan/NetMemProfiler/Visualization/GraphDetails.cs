/*
 * Flags for how much graph detail to draw, each paired with a resource metadata key.
 */
using System;
using GaltaVan.NetMemProfiler.UI.Properties;
using PropertyGridSettings.Metadata;

namespace GaltaVan.NetMemProfiler.Visualization
{
    [Flags]
    public enum GraphDetails
    {
        [MetadataType("GraphDetailsNone", typeof(Resources))]
        None = 0,

        [MetadataType("GraphDetailsMinimum", typeof(Resources))]
        Minimum = 1,
        [MetadataType("GraphDetailsFullText", typeof(Resources))]
        FullText = 1 << 2,
        /// <summary>
        /// BoxText is bit 1 (value 2) and FullText is bit 2 (value 4), so declaration order does
        /// not follow bit order.
        /// </summary>
        [MetadataType("GraphDetailsBoxText", typeof(Resources))]
        BoxText = 1 << 1,

        [MetadataType("GraphDetailsCollapsedNodes", typeof(Resources))]
        CollapsedNodes = 1 << 3,

        [MetadataType("GraphDetailsArrows", typeof(Resources))]
        Arrows = 1 << 4,

        [MetadataType("GraphDetailsComplexFills", typeof(Resources))]
        ComplexFill = 1 << 5,

        /// <summary>
        /// All sums 4 + 8 + 16 + 32 = 60, which leaves out Minimum (1) and BoxText (2).
        /// </summary>
        [MetadataType("GraphDetailsAll", typeof(Resources))]
        All=FullText + CollapsedNodes + Arrows + ComplexFill
    }
}
