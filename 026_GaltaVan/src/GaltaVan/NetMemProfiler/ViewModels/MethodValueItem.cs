/*
 * Wraps a MethodValueFlag so a selector can list it: ToString gives the item's label and ToolTip
 * its description. Both switch over the same three flags, Inclusive, Exclusive and Combined, so a
 * new flag value needs a case in each.
 */
using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Presenters;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public sealed class MethodValueItem
    {
        public MethodValueItem( MethodValueFlag methodValues )
        {
            MethodValues = methodValues;
        }

        public override string ToString()
        {
            switch ( MethodValues )
            {
                case MethodValueFlag.Inclusive:
                    return "Inclusive";
                case MethodValueFlag.Exclusive:
                    return "Exclusive";
                case MethodValueFlag.Combined:
                    return "Inclusive (Exclusive)";
                // Any flag value not listed above shows as an empty label.
                default:
                    return "";
            }
        }

        public string ToolTip
        {
            get
            {
                switch ( MethodValues )
                {
                    case MethodValueFlag.Inclusive:
                        return "Only show direct allocations";
                    case MethodValueFlag.Exclusive:
                        return "Show allocations by selected method and called methods";
                    case MethodValueFlag.Combined:
                        return "Show allocations by selected method and called methods (and direct allocations)";
                    // Unlisted values get an empty tooltip, matching the empty label from
                    // ToString.
                    default:
                        return "";
                }
            }
        }


        /// <summary>
        /// Getter-only and fixed by the constructor, so an item never changes which flag it shows.
        /// </summary>
        public MethodValueFlag MethodValues { get; }
    }
}
