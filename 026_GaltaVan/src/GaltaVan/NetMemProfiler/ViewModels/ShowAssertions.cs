/*
 * Chooses whether all assertions or only the selected ones are shown. Each value has an editor
 * label, and only All adds a stamp icon to its metadata.
 */
using System.Runtime.CompilerServices;
using GaltaVan.NetMemProfiler.Properties;
using PropertyGridSettings.Metadata;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public enum ShowAssertions
    {
        [EditorLabel("ShowAssertionsItemAll", typeof(Resources))]
        [MetadataType("ShowAssertionsItemAll", typeof(Resources), Icons.StampImage)]
        All,

        [EditorLabel("ShowAssertionsItemSelected", typeof(Resources))]
        [MetadataType("ShowAssertionsItemSelected", typeof(Resources))]
        Selected
    }
}
