/*
 * Flag set of graph animation kinds; All is 1 | 2 | 4 = 7.
 */
using System;

namespace GaltaVan.NetMemProfiler.Visualization
{
    [Flags]
    public enum GraphAnimation
    {
        None = 0,
        Changes = 1,
        Layout = 2,
        Transform = 4,
        All = Changes | Layout | Transform
    }
}
