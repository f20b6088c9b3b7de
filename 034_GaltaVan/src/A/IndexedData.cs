/*
 * Associates a uint index with a raw byte array of data.
 */
namespace A
{
    internal struct IndexedData
    {
        internal uint Index;
        internal byte[] Data;
    }
}
