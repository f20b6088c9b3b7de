/*
 * Names where native memory data comes from: one snapshot, a snapshot comparison, or the selected
 * process. Each value has its own resource metadata key.
 */
using GaltaVan.NetMemProfiler.Properties;
using PropertyGridSettings.Metadata;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public enum NativeMemorySource
    {
        [MetadataType("NativeMemorySourceSnapshot", typeof(Resources))]
        Snapshot,
        [MetadataType("NativeMemorySourceSnapshotComparison", typeof(Resources))]
        SnapshotComparison,
        [MetadataType("NativeMemorySourceSelectedProcess", typeof(Resources))]
        SelectedProcess
    }
}
