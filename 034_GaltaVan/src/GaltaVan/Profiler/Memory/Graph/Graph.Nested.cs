/*
 * Declares two enums: a border node's side, entry or exit, and a collapse direction.
 */
using System;
using GaltaVan.Metadata.Managed;
using GaltaVan.Diagnostics;
namespace GaltaVan.Profiler.Memory.Graph
{
    public enum BorderNodeType
    {
        Entry,
        Exit
    }

    public enum CollapseDirection
    {
        None = 0, 

        Horizontal = 1, 

        Vertical = 2, 

        /// <summary>
        /// Both is the bitwise combination of the Horizontal and Vertical bits (1 | 2 = 3).
        /// </summary>
        Both = Horizontal | Vertical
    }
}
