/*
 * Byte-backed enum with a single member, Marker, equal to 1.
 */
namespace A {
    internal enum ByteMarker : byte {
        Marker = 1,
    }
}
