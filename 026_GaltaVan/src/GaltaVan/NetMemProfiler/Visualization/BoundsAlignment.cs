/*
 * Flags for alignment within bounds: bits 0 to 2 pick the vertical place, bits 4 to 6 the
 * horizontal one, and the combined names OR one of each.
 */
using System;

namespace GaltaVan.NetMemProfiler.Visualization
{
    [Flags]
    public enum BoundsAlignment
    {
        None = 0,
        Top = 1,
        Middle = 1 << 1,
        Bottom = 1 << 2,
        Left = 1 << 4,
        Center = 1 << 5,
        Right = 1 << 6,
        /// <summary>
        /// TopLeft is 1 | 16 = 17; bit 3 (value 8) is not used.
        /// </summary>
        TopLeft = Top | Left,
        TopCenter = Top | Center,
        TopRight = Top | Right,
        MiddleLeft = Middle | Left,
        MiddleCenter = Middle | Center,
        MiddleRight = Middle | Right,
        BottomLeft = Bottom | Left,
        BottomCenter = Bottom | Center,
        BottomRight = Bottom | Right,
    }
}
