/*
 * Element types starting with Char at 3, running to Int64 at 10; Single jumps to 12 and Double is
 * 13.
 */
namespace A
{
    #region Using Directives

    using System;

    #endregion

    internal enum PrimitiveElementType
    {
        Char = 3, SByte, Byte, Int16, UInt16, Int32, UInt32, Int64, Single = 12, Double
    }
}
