/*
 * UInt16 enum with one member, Marker, equal to 1.
 */
using System;

namespace A {
    internal enum WordMarker : UInt16 {
        Marker = 1,
    }
}
