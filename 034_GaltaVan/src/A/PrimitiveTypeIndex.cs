/*
 * Primitive type indices packed as a mode digit, a type nibble and a size nibble, split by
 * PrimitiveTypeLayout's masks; each Ptr32 or Ptr64 variant adds 0x400 or 0x600 to its base value.
 */
namespace A
{
    #region Using Directives

    using System;

    #endregion

    internal enum PrimitiveTypeIndex
    {
        NoType = 0,
        Absolute = 0x1,
        Segment = 0x2,
        Void = 0x3,
        HResult = 0x8,
        /// <summary>
        /// Ptr32HResult 0x408 is HResult 0x8 with mode 4, the mode PrimitiveMode names
        /// Near32Pointer.
        /// </summary>
        Ptr32HResult = 0x408,
        Ptr64HResult = 0x608,
        /// <summary>
        /// PtrVoid, FarPtrVoid and HugePtrVoid differ only in the mode digit: 0x103, 0x203 and
        /// 0x303 give modes 1, 2 and 3.
        /// </summary>
        PtrVoid = 0x103,
        FarPtrVoid = 0x203,
        HugePtrVoid = 0x303,
        Ptr32Void = 0x403,
        Ptr64Void = 0x603,
        Currency = 0x4,
        NotTranslated = 0x7,
        /// <summary>
        /// Bit and PascalChar use type nibble 6, so Bit 0x60 splits into mode 0, type 6, size 0.
        /// </summary>
        Bit = 0x60,
        PascalChar = 0x61,
        /// <summary>
        /// Char 0x10 and UChar 0x20 differ only in the type nibble, the same 1-versus-2 pattern as
        /// Short and UShort or Quad and UQuad.
        /// </summary>
        Char = 0x10,
        Ptr32Char = 0x410,
        Ptr64Char = 0x610,
        UChar = 0x20,
        Ptr32UChar = 0x420,
        Ptr64UChar = 0x620,
        RealChar = 0x70,
        Ptr32RealChar = 0x470,
        Ptr64RealChar = 0x670,
        WideChar = 0x71,
        Ptr32WideChar = 0x471,
        Ptr64WideChar = 0x671,
        Int1 = 0x68,
        Ptr32Int1 = 0x468,
        Ptr64Int1 = 0x668,
        UInt1 = 0x69,
        Ptr32UInt1 = 0x469,
        Ptr64UInt1 = 0x669,
        Short = 0x11,
        Ptr32Short = 0x411,
        Ptr64Short = 0x611,
        UShort = 0x21,
        Ptr32UShort = 0x421, Ptr64UShort = 0x621,
        Int2 = 0x72, Ptr32Int2 = 0x472, Ptr64Int2 = 0x672,
        UInt2 = 0x73, Ptr32UInt2 = 0x473, Ptr64UInt2 = 0x673,
        Long = 0x12, ULong = 0x22, Ptr32Long = 0x412, Ptr32ULong = 0x422, Ptr64Long = 0x612,
        Ptr64ULong = 0x622, Int4 = 0x74, Ptr32Int4 = 0x474,
        /// <summary>
        /// Ptr64Int4 0x674 splits into mode (0x674 &amp; 0x700) &gt;&gt; 8 = 6, type (0x674 &amp;
        /// 0xF0) &gt;&gt; 4 = 7, and size 4.
        /// </summary>
        Ptr64Int4 = 0x674,
        UInt4 = 0x75, Ptr32UInt4 = 0x475, Ptr64UInt4 = 0x675,
        Quad = 0x13, Ptr32Quad = 0x413, Ptr64Quad = 0x613,
        UQuad = 0x23, Ptr32UQuad = 0x423, Ptr64UQuad = 0x623,
        Int8 = 0x76, Ptr32Int8 = 0x476, Ptr64Int8 = 0x676,
        UInt8 = 0x77, Ptr32UInt8 = 0x477, Ptr64UInt8 = 0x677,
        Oct = 0x14, Ptr32Oct = 0x414, Ptr64Oct = 0x614,
        UOct = 0x24, Ptr32UOct = 0x424, Ptr64UOct = 0x624,
        Int16 = 0x78, Ptr32Int16 = 0x478, Ptr64Int16 = 0x678,
        UInt16 = 0x79,
        Ptr32UInt16 = 0x479, Ptr64UInt16 = 0x679,
        /// <summary>
        /// Real kinds use type nibble 4, with sizes 0 through 3 for Real32 through Real128.
        /// </summary>
        Real32 = 0x40, Ptr32Real32 = 0x440, Ptr64Real32 = 0x640,
        Real64 = 0x41, Ptr32Real64 = 0x441, Ptr64Real64 = 0x641,
        Real80 = 0x42, Ptr32Real80 = 0x442, Ptr64Real80 = 0x642,
        Real128 = 0x43, Ptr32Real128 = 0x443, Ptr64Real128 = 0x643,
        Complex32 = 0x50, Ptr32Complex32 = 0x450, Ptr64Complex32 = 0x650,
        Complex64 = 0x51, Ptr32Complex64 = 0x451, Ptr64Complex64 = 0x651,
        Complex80 = 0x52, Ptr32Complex80 = 0x452, Ptr64Complex80 = 0x652,
        Complex128 = 0x53, Ptr32Complex128 = 0x453, Ptr64Complex128 = 0x653,
        /// <summary>
        /// Bool kinds use type nibble 3, with sizes 0 through 3 for Bool08 through Bool64.
        /// </summary>
        Bool08 = 0x30, Ptr32Bool08 = 0x430, Ptr64Bool08 = 0x630,
        Bool16 = 0x31, Ptr32Bool16 = 0x431, Ptr64Bool16 = 0x631,
        Bool32 = 0x32, Ptr32Bool32 = 0x432, Ptr64Bool32 = 0x632,
        Bool64 = 0x33, Ptr32Bool64 = 0x433, Ptr64Bool64 = 0x633
    }
}
