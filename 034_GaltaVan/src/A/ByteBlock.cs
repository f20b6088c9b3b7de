/*
 * Ten separate byte fields, Byte0 through Byte9, held together as one value type with no layout
 * attribute.
 */
namespace A {
    internal struct ByteBlock {
        internal byte Byte0;
        internal byte Byte1;
        internal byte Byte2;
        internal byte Byte3;
        internal byte Byte4;
        internal byte Byte5;
        internal byte Byte6;
        internal byte Byte7;
        internal byte Byte8;
        internal byte Byte9;
    }
}
