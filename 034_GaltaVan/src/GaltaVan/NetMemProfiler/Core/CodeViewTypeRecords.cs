/*
 * Plain value types for CodeView type records, mostly one per LeafKind entry: classes, unions,
 * enums, procedures and member functions, arrays, lists, fields and members, and the inline
 * numeric leaves from LeafChar to LeafVarString. Each holds fields only, with no methods or
 * checks. Numeric leaves store one value of the width their name gives, and variable-length parts
 * such as Data, Offset or Indices are byte or uint arrays. As structs they copy by value, while
 * the arrays inside them stay shared between copies.
 */
using System;

namespace GaltaVan.NetMemProfiler.Core
{
    internal struct LeafModifier
    {
        internal uint Type;
        internal ushort Attributes;
    }

    /// <summary>
    /// Has no fields of its own; the record's contents live in the nested LeafPointerBody.
    /// </summary>
    internal struct LeafPointer
    {
        internal struct LeafPointerBody
        {
            internal uint UnderlyingType;
            /// <summary>
            /// Holds PointerType in bits 0–4 and PointerMode in bits 5–7, plus single-bit
            /// qualifiers from bit 8, as the PointerAttributes masks lay out.
            /// </summary>
            internal PointerAttributes Attributes;
        }
    }

    internal struct LeafClass
    {
        internal ushort Count;
        /// <summary>
        /// A raw ushort; casting it to TypeProperties exposes bits such as ForwardReference (128).
        /// </summary>
        internal ushort Properties;
        internal uint FieldList;
        internal uint Derived;
        internal uint VtableShape;
        internal byte[] Data;
        internal string Name;
    }

    internal struct LeafUnion
    {
        internal ushort Count;
        internal ushort Properties;
        internal uint FieldList;
        internal byte[] Data;
        internal string Name;
    }

    internal struct LeafEnum
    {
        internal ushort Count;
        internal ushort Properties;
        internal uint UnderlyingType;
        internal uint FieldList;
        internal string Name;
    }

    internal struct LeafProcedure
    {
        internal uint ReturnType;
        internal byte CallingConvention;
        internal byte Reserved;
        internal ushort ParameterCount;
        internal uint ArgumentList;
    }

    internal struct LeafMemberFunction
    {
        internal uint ReturnType;
        internal uint ClassType;
        internal uint ThisType;
        internal byte CallingConvention;
        internal byte Reserved;
        internal ushort ParameterCount;
        internal uint ArgumentList;
        /// <summary>
        /// Signed, so the stored adjustment may be negative.
        /// </summary>
        internal int ThisAdjust;
    }

    internal struct LeafVtableShape
    {
        /// <summary>
        /// Count and Descriptors.Length are not tied together here.
        /// </summary>
        internal ushort Count;
        internal byte[] Descriptors;
    }

    internal struct LeafCobol
    {
        internal uint Type;
        internal byte[] Data;
    }

    internal struct LeafList
    {
        internal byte[] Data;
    }

    internal struct LeafFieldList
    {
        internal byte[] Data;
    }

    internal struct LeafLabel
    {
        internal ushort Mode;
    }

    internal struct LeafEndPrecompiled
    {
        internal uint Signature;
    }

    internal struct LeafBitArray
    {
        internal uint ElementType;
    }

    internal struct LeafDimensionedArray
    {
        internal uint ElementType;
        internal uint DimensionInfo;
        internal string Name;
    }

    internal struct LeafPrecompiled
    {
        internal uint Start;
        internal uint Count;
        internal uint Signature;
        internal string Name;
    }

    internal struct LeafOem
    {
        internal ushort OemId;
        internal ushort RecordId;
        internal uint Count;
        internal uint[] Indices;
    }

    internal struct LeafTypeList
    {
        internal ushort Kind;
        internal ushort Flags;
        /// <summary>
        /// A uint count beside Indices; the array length is the real bound.
        /// </summary>
        internal uint Count;
        internal uint[] Indices;
    }

    internal struct LeafOem2
    {
        internal Guid OemId;
        internal uint Count;
        internal uint[] Indices;
    }

    internal struct LeafTypeServer2
    {
        internal Guid Signature;
        internal uint Age;
        internal string Name;
    }

    internal struct LeafArgumentList
    {
        internal uint Count;
        internal uint[] Arguments;
    }

    internal struct LeafDerived
    {
        internal uint Count;
        internal uint[] DerivedClasses;
    }

    internal struct LeafBitfield
    {
        internal uint Type;
        /// <summary>
        /// One byte each. In C#, Length + Position is promoted to int, so the sum does not wrap at
        /// 255.
        /// </summary>
        internal byte Length;
        internal byte Position;
    }

    internal struct LeafDimensionConstant
    {
        internal uint Type;
        /// <summary>
        /// A ushort rank, while Dimensions is a raw byte array whose layout these fields do not
        /// fix.
        /// </summary>
        internal ushort Rank;
        internal byte[] Dimensions;
    }

    internal struct LeafDimensionVariable
    {
        internal uint Rank;
        internal uint Type;
        internal uint[] Dimensions;
    }

    internal struct LeafChar
    {
        /// <summary>
        /// sbyte, so a Char leaf holds -128 to 127.
        /// </summary>
        internal sbyte Value;
    }

    internal struct LeafUShort
    {
        internal ushort Value;
    }

    internal struct LeafLong
    {
        internal int Value;
    }

    internal struct LeafULong
    {
        internal uint Value;
    }

    internal struct LeafQuadWord
    {
        internal long Value;
    }

    internal struct LeafUQuadWord
    {
        internal ulong Value;
    }

    /// <summary>
    /// A 128-bit value split into halves, read unsigned as High * 2^64 + Low. For example, High 1
    /// and Low 5 mean 18446744073709551621.
    /// </summary>
    internal struct LeafOctWord
    {
        internal ulong Low;
        internal ulong High;
    }

    internal struct LeafReal32
    {
        internal float Value;
    }

    internal struct LeafReal64
    {
        internal double Value;
    }

    /// <summary>
    /// Ten separate bytes, because C# has no 80-bit floating type; getting a double from them needs
    /// manual conversion.
    /// </summary>
    internal struct Float10
    {
        internal byte Data0;
        internal byte Data1;
        internal byte Data2;
        internal byte Data3;
        internal byte Data4;
        internal byte Data5;
        internal byte Data6;
        internal byte Data7;
        internal byte Data8;
        internal byte Data9;
    }

    internal struct LeafReal80
    {
        internal Float10 Value;
    }

    internal struct LeafComplex32
    {
        internal float Real;
        internal float Imaginary;
    }

    internal struct LeafComplex80
    {
        internal Float10 Real;
        internal Float10 Imaginary;
    }

    /// <summary>
    /// Each part of the complex value is split into low and high 64-bit halves.
    /// </summary>
    internal struct LeafComplex128
    {
        internal ulong RealLow;
        internal ulong RealHigh;
        internal ulong ImaginaryLow;
        internal ulong ImaginaryHigh;
    }

    internal struct LeafVarString
    {
        /// <summary>
        /// A ushort length beside the byte array; the two are not kept equal by anything here.
        /// </summary>
        internal ushort Length;
        internal byte[] Value;
    }

    internal struct LeafPad
    {
        /// <summary>
        /// Pad codes are 240 to 255 (LeafKind.Pad0 to Pad15), so one byte holds them.
        /// </summary>
        internal byte Leaf;
    }

    internal struct LeafBaseClass
    {
        internal ushort Attributes;
        internal uint Index;
        /// <summary>
        /// Raw bytes, not an integer; the value has to be interpreted separately.
        /// </summary>
        internal byte[] Offset;
    }

    internal struct LeafVirtualBaseClass
    {
        internal ushort Attributes;
        internal uint Index;
        internal uint VirtualBasePointer;
        internal byte[] Offsets;
    }

    internal struct LeafFriendClass
    {
        internal uint Index;
    }

    internal struct LeafIndex
    {
        internal ushort Padding;
        internal uint Index;
    }

    internal struct LeafMember
    {
        /// <summary>
        /// A raw ushort. Attributes &amp; 3 gives MemberAccess, and (Attributes &amp; 28) &gt;&gt;
        /// 2 gives MethodProperty.
        /// </summary>
        internal ushort Attributes;
        internal uint Index;
        internal byte[] Offset;
        internal string Name;
    }

    internal struct LeafStaticMember
    {
        internal ushort Attributes;
        internal uint Index;
        internal string Name;
    }

    internal struct LeafVirtualFunctionOffset
    {
        internal ushort Padding;
        internal uint Type;
        internal int Offset;
    }

    internal struct LeafMethod
    {
        internal ushort Count;
        internal uint MethodList;
        internal string Name;
    }

    internal struct LeafOneMethod
    {
        internal ushort Attributes;
        internal uint Index;
        internal uint[] VirtualBaseOffsets;
        internal string Name;
    }

    internal struct LeafEnumerate
    {
        internal ushort Attributes;
        /// <summary>
        /// The enumerator's value is kept as raw bytes, not as a number.
        /// </summary>
        internal byte[] Value;
        internal string Name;
    }

    internal struct LeafNestedType
    {
        internal ushort Padding;
        internal uint Index;
        internal string Name;
    }

    internal struct LeafNestedTypeEx
    {
        internal ushort Attributes;
        internal uint Index;
        internal string Name;
    }

    internal struct LeafMemberModify
    {
        internal ushort Attributes;
        internal uint Index;
        internal string Name;
    }

    internal struct LeafManaged
    {
        internal string Name;
    }
}
