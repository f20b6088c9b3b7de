/*
 * Switches for what a reference node name includes, plus hex display.
 */
namespace GaltaVan.Profiler.Memory
{
    public struct ReferenceNodeNameOptions
    {
        public bool IncludeId;

        public bool IncludeValueType;

        public bool IncludeType;

        public bool ShowHex;
    }
}
