/*
 * Type index plus raw data bytes, with a separate ushort length field.
 */
namespace A
{
    internal struct ConstantValue
    {
        internal uint TypeIndex;
        internal ushort Length;
        internal byte[] Data;
    }
}
