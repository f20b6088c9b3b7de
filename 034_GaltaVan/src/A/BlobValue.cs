/*
 * Wraps one byte array so it can be passed as a value-type record.
 */
namespace A {
    internal struct BlobValue {
        internal byte[] Data;
    }
}
