/*
 * Flags for kinds of layout data; All is 1 + 2 + 4 = 7.
 */
using System;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    [Flags]
    public enum LayoutDataKind
    {
        Layout =1,
        Formatting =2,
        Filter = 4,

        All=Layout+Formatting+Filter
    }
}
