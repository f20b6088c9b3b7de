/*
 * Where field names appear in a graph: not at all, inside the node, or at the edge. Each value has
 * a resource metadata key.
 */
using GaltaVan.NetMemProfiler.UI.Properties;
using PropertyGridSettings.Metadata;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public enum GraphFieldNames
    {
        [MetadataType("GraphFieldNamesNone", typeof(Resources))]
        None,

        [MetadataType("GraphFieldNamesInNode", typeof(Resources))]
        InNode,

        [MetadataType("GraphFieldNamesAtEdge", typeof(Resources))]
        AtEdge
    }
}
