/*
 * Wraps one byte array as its only field.
 */
namespace A {
    internal struct RawBytes {
        internal byte[] Data;
    }
}
