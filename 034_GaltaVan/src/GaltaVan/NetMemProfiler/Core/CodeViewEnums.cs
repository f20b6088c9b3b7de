/*
 * Defines the numeric codes used to read CodeView debug data: kinds for leaf, symbol, subsection
 * and thunk records, pointer, member and method attributes, compile flags and checksum kinds, and
 * a catalogue of built-in primitive type indices. Several [Flags] enums are bit-field masks, not
 * independent flags. A field is taken out by ANDing with the mask and shifting right to the mask's
 * lowest set bit. The resulting number then matches a plain enum here, such as PointerType,
 * PointerMode, MemberAccess or MethodProperty.
 */
using System;

namespace GaltaVan.NetMemProfiler.Core
{
    /// <summary>
    /// Values for the low five bits of PointerAttributes (mask 31); the largest, 13, fits in that
    /// field.
    /// </summary>
    internal enum PointerType : int
    {
        BaseSegment = 3,
        BaseValue = 4,
        BaseSegmentValue = 5,
        BaseAddress = 6,
        BaseSegmentAddress = 7,
        BaseType = 8,
        BaseSelf = 9,
        Near32 = 10,
        Pointer64 = 12,
        Unused = 13,
    }

    [Flags]
    internal enum CodeViewFieldAttributes : int
    {
        /// <summary>
        /// Two-bit mask (bits 0 and 1). The MemberAccess values 0 to 3 fill it exactly, so
        /// attributes &amp; 3 == 3 reads as Public.
        /// </summary>
        Access = 3,
        /// <summary>
        /// Mask for bits 2 to 4: (attributes &amp; 28) &gt;&gt; 2 gives 0 to 7, which covers
        /// MethodProperty 0 to 6. For example, 20 &amp; 28 = 20, and 20 &gt;&gt; 2 = 5,
        /// PureVirtual.
        /// </summary>
        MemberProperty = 28,
        Pseudo = 32,
        NoInherit = 64,
        NoConstruct = 128,
        CompilerGenerated = 256,
    }

    internal enum MemberAccess : int
    {
        None = 0,
        Private = 1,
        Protected = 2,
        Public = 3,
    }

    /// <summary>
    /// Values for bits 5 to 7 of PointerAttributes, read as (attributes &amp; 224) &gt;&gt; 5.
    /// </summary>
    internal enum PointerMode : int
    {
        Pointer = 0,
        Reference = 1,
        PointerToDataMember = 2,
        PointerToMethod = 3,
        Reserved = 4,
    }

    [Flags]
    internal enum PointerAttributes : uint
    {
        /// <summary>
        /// A mask, not a flag. For 44: 44 &amp; 31 = 12 is PointerType.Pointer64, and (44 &amp;
        /// 224) &gt;&gt; 5 = 1 is PointerMode.Reference.
        /// </summary>
        PointerType = 31u,
        PointerMode = 224u,
        /// <summary>
        /// From bit 8 upward each member is a single independent flag.
        /// </summary>
        IsFlat32 = 256u,
        IsVolatile = 512u,
        IsConst = 1024u,
        IsUnaligned = 2048u,
        IsRestrict = 4096u,
    }

    /// <summary>
    /// Values for bits 8 to 10 of a primitive type index. BuiltinTypeIndex.Pointer32Char (1040)
    /// holds 4 there, and Pointer64Char (1552) holds 6.
    /// </summary>
    internal enum PrimitiveMode : int
    {
        Direct = 0,
        Near32Pointer = 4,
        Near64Pointer = 6,
        Near128Pointer = 7,
    }

    internal enum CodeViewSignature : int
    {
        C6 = 0,
        C13 = 4,
    }

    /// <summary>
    /// Packs six fields into twelve bits: IsSet is bit 0, Kind bits 1–2, Scope bits 3–4, Size bits
    /// 5–7, Mode bits 8–10 and Reserved bit 11. Each multi-bit member is a mask, so Kind alone is
    /// (value &amp; 6) &gt;&gt; 1. Mode uses the same mask, 1792, as PrimitiveTypeMasks.ModeMask.
    /// </summary>
    [Flags]
    internal enum EncodedAttributes : ushort
    {
        IsSet = 1,
        Kind = 6,
        Scope = 24,
        Size = 224,
        Mode = 1792,
        Reserved = 2048,
    }

    /// <summary>
    /// Not marked [Flags]. HasColumns is bit 0, so a flags word is tested with (flags &amp; 1) !=
    /// 0; a value with other bits set prints as a bare number.
    /// </summary>
    internal enum LineFlags : ushort
    {
        HasColumns = 1,
    }

    [Flags]
    internal enum ModifierFlags : ushort
    {
        Const = 1,
        Volatile = 2,
        Unaligned = 4,
    }

    /// <summary>
    /// Values 0 to 4 equal BuiltinTypeIndex NoType through Currency. These are indices with mode
    /// and kind both zero, with the number held in the size bits.
    /// </summary>
    internal enum SpecialPrimitiveType : int
    {
        NoType = 0,
        Absolute = 1,
        Segment = 2,
        Void = 3,
        Currency = 4,
    }

    [Flags]
    internal enum GenericFlags : ushort
    {
        CStyle = 1,
        CalleeCleanup = 2,
    }

    internal enum PointerToMemberType : int
    {
        Undefined = 0,
        DataSingle = 1,
        DataMultiple = 2,
        DataVirtual = 3,
        DataGeneral = 4,
        FunctionSingle = 5,
        FunctionMultiple = 6,
        FunctionVirtual = 7,
        FunctionGeneral = 8,
    }

    internal enum DiscardedKind : uint
    {
        Unknown = 0u,
        NotSelected = 1u,
        NotReferenced = 2u,
    }

    internal enum MethodProperty : int
    {
        Vanilla = 0,
        Virtual = 1,
        Static = 2,
        Friend = 3,
        Introducing = 4,
        PureVirtual = 5,
        PureIntroducing = 6,
    }

    internal enum VtableShapeDescriptor : int
    {
        Near = 0,
        Far = 1,
        Thin = 2,
        Outer = 3,
        Meta = 4,
        Near32 = 5,
        Far32 = 6,
        Unused = 7,
    }

    internal enum DebugSubsectionKind : int
    {
        Symbols = 241,
        Lines = 242,
        StringTable = 243,
        FileChecksums = 244,
        FrameData = 245,
    }

    internal enum ThunkOrdinal : int
    {
        NoType = 0,
        Adjustor = 1,
        VirtualCall = 2,
        PCode = 3,
        Load = 4,
        TrampolineIncremental = 5,
        TrampolineBranchIsland = 6,
    }

    /// <summary>
    /// Values for bits 4 to 7 of a primitive type index, read as (index &amp; 240) &gt;&gt; 4. For
    /// example, Real64 (65) gives 64 &gt;&gt; 4 = 4, Real, and 15 is the most four bits hold.
    /// </summary>
    internal enum PrimitiveKind : int
    {
        Special = 0,
        Signed = 1,
        Unsigned = 2,
        Boolean = 3,
        Real = 4,
        Complex = 5,
        Special2 = 6,
        Int = 7,
        Reserved = 15,
    }

    [Flags]
    internal enum TypeProperties : ushort
    {
        Packed = 1,
        HasConstructor = 2,
        HasOverloadedOperators = 4,
        IsNested = 8,
        ContainsNested = 16,
        HasOverloadedAssignment = 32,
        HasCastOperator = 64,
        ForwardReference = 128,
        Scoped = 256,
    }

    [Flags]
    internal enum CompileFlags : uint
    {
        /// <summary>
        /// Mask for the low byte; the named flags start at bit 8, so flags &amp; 255 never includes
        /// them.
        /// </summary>
        Language = 255u,
        EditAndContinue = 256u,
        NoDebugInfo = 512u,
        LinkTimeCodeGeneration = 1024u,
        NoDataAlign = 2048u,
        Managed = 4096u,
        SecurityChecks = 8192u,
        HotPatch = 16384u,
        ConvertedCil = 32768u,
        MsilModule = 65536u,
    }

    internal enum ChecksumKind : int
    {
        None = 0,
        Md5 = 1,
        Sha1 = 2,
        Sha256 = 3,
    }

    [Flags]
    internal enum LocalVariableFlags : ushort
    {
        IsParameter = 1,
        AddressTaken = 2,
        CompilerGenerated = 4,
        IsAggregate = 8,
        IsAggregated = 16,
        IsAliased = 32,
    }

    /// <summary>
    /// Splits a primitive type index into mode (bits 8–10), kind (bits 4–7) and size (bits 0–3).
    /// Worked for 1652: (1652 &amp; 1792) &gt;&gt; 8 = 6 (Near64Pointer), (1652 &amp; 240) &gt;&gt;
    /// 4 = 7 (Int), 1652 &amp; 15 = 4. That is BuiltinTypeIndex.Pointer64Int4, and its low byte
    /// equals Int4 (116).
    /// </summary>
    internal struct PrimitiveTypeMasks
    {
        private const uint ModeMask = 1792u;
        private const uint TypeMask = 240u;
        private const uint SizeMask = 15u;
        private const int ModeShift = 8;
        private const int TypeShift = 4;
        private const int SizeShift = 0;
        /// <summary>
        /// Indices from here up lie above bit 10, outside every bit the three masks cover (together
        /// they reach 2047). The value equals LeafKind.TypeIndex16Max.
        /// </summary>
        private const uint FirstNonPrimitive = 4096u;
    }

    /// <summary>
    /// Each ShortString member has an unsuffixed twin with its own code above ShortStringMax
    /// (5376), for example ClassShortString 4100 and Class 5380. Numeric and Char share 32768, so
    /// Enum.GetName on 32768 may return either name; compare numbers, not names.
    /// </summary>
    internal enum LeafKind : int
    {
        VtableShape = 10,
        Cobol1 = 12,
        Label = 14,
        Null = 15,
        NotTranslated = 16,
        EndPrecompiled = 20,
        TypeServerShortString = 22,
        List = 515,
        ReferenceSymbol = 524,
        EnumerateShortString = 1027,
        TypeIndex16Max = 4096,
        Modifier = 4097,
        Pointer = 4098,
        ArrayShortString = 4099,
        ClassShortString = 4100,
        StructureShortString = 4101,
        UnionShortString = 4102,
        EnumShortString = 4103,
        Procedure = 4104,
        MemberFunction = 4105,
        Cobol0 = 4106,
        BitArray = 4107,
        DimensionedArrayShortString = 4108,
        VirtualFunctionTablePath = 4109,
        PrecompiledShortString = 4110,
        Oem = 4111,
        AliasShortString = 4112,
        Oem2 = 4113,
        Skip = 4608,
        ArgumentList = 4609,
        DefaultArgumentShortString = 4610,
        FieldList = 4611,
        Derived = 4612,
        Bitfield = 4613,
        MethodList = 4614,
        DimensionConstantUpper = 4615,
        DimensionConstantLowerUpper = 4616,
        DimensionVariableUpper = 4617,
        DimensionVariableLowerUpper = 4618,
        BaseClass = 5120,
        VirtualBaseClass = 5121,
        IndirectVirtualBaseClass = 5122,
        FriendFunctionShortString = 5123,
        Index = 5124,
        MemberShortString = 5125,
        StaticMemberShortString = 5126,
        MethodShortString = 5127,
        NestedTypeShortString = 5128,
        VirtualFunctionTable = 5129,
        FriendClass = 5130,
        OneMethodShortString = 5131,
        VirtualFunctionOffset = 5132,
        NestedTypeExShortString = 5133,
        MemberModifyShortString = 5134,
        ManagedShortString = 5135,
        ShortStringMax = 5376,
        TypeServer = 5377,
        Enumerate = 5378,
        Array = 5379,
        Class = 5380,
        Structure = 5381,
        Union = 5382,
        Enum = 5383,
        DimensionedArray = 5384,
        Precompiled = 5385,
        Alias = 5386,
        DefaultArgument = 5387,
        FriendFunction = 5388,
        Member = 5389,
        StaticMember = 5390,
        Method = 5391,
        NestedType = 5392,
        OneMethod = 5393,
        NestedTypeEx = 5394,
        MemberModify = 5395,
        Managed = 5396,
        TypeServer2 = 5397,
        Numeric = 32768,
        Char = 32768,
        Short = 32769,
        UShort = 32770,
        Long = 32771,
        ULong = 32772,
        Real32 = 32773,
        Real64 = 32774,
        Real80 = 32775,
        Real128 = 32776,
        QuadWord = 32777,
        UQuadWord = 32778,
        Complex32 = 32780,
        Complex64 = 32781,
        Complex80 = 32782,
        Complex128 = 32783,
        VarString = 32784,
        OctWord = 32791,
        UOctWord = 32792,
        Decimal = 32793,
        Date = 32794,
        Utf8String = 32795,
        /// <summary>
        /// Pad codes run 240 to 255, so Pad n is 240 + n.
        /// </summary>
        Pad0 = 240,
        Pad1 = 241,
        Pad2 = 242,
        Pad3 = 243,
        Pad4 = 244,
        Pad5 = 245,
        Pad6 = 246,
        Pad7 = 247,
        Pad8 = 248,
        Pad9 = 249,
        Pad10 = 250,
        Pad11 = 251,
        Pad12 = 252,
        Pad13 = 253,
        Pad14 = 254,
        Pad15 = 255,
    }

    /// <summary>
    /// Every value splits under PrimitiveTypeMasks. The 32-bit and 64-bit pointer forms add 1024
    /// (mode 4) and 1536 (mode 6) to the base type: Real32 64, Pointer32Real32 1088,
    /// Pointer64Real32 1600.
    /// </summary>
    internal enum BuiltinTypeIndex : int
    {
        NoType = 0,
        Absolute = 1,
        Segment = 2,
        Void = 3,
        HResult = 8,
        Pointer32HResult = 1032,
        Pointer64HResult = 1544,
        /// <summary>
        /// These three carry modes 1, 2 and 3 over Void: 259 = 3 + 256, 515 = 3 + 512, 771 = 3 +
        /// 768.
        /// </summary>
        PointerVoid = 259,
        FarPointerVoid = 515,
        HugePointerVoid = 771,
        Pointer32Void = 1027,
        Pointer64Void = 1539,
        Currency = 4,
        NotTranslated = 7,
        /// <summary>
        /// 96 and 97 give kind (96 &gt;&gt; 4) = 6, PrimitiveKind.Special2, with sizes 0 and 1.
        /// </summary>
        Bit = 96,
        PascalChar = 97,
        Char = 16,
        Pointer32Char = 1040,
        Pointer64Char = 1552,
        UChar = 32,
        Pointer32UChar = 1056,
        Pointer64UChar = 1568,
        RealChar = 112,
        Pointer32RealChar = 1136,
        Pointer64RealChar = 1648,
        WideChar = 113,
        Pointer32WideChar = 1137,
        Pointer64WideChar = 1649,
        Int1 = 104,
        Pointer32Int1 = 1128,
        Pointer64Int1 = 1640,
        UInt1 = 105,
        Pointer32UInt1 = 1129,
        Pointer64UInt1 = 1641,
        Short = 17,
        Pointer32Short = 1041,
        Pointer64Short = 1553,
        UShort = 33,
        Pointer32UShort = 1057,
        Pointer64UShort = 1569,
        Int2 = 114,
        Pointer32Int2 = 1138,
        Pointer64Int2 = 1650,
        UInt2 = 115,
        Pointer32UInt2 = 1139,
        Pointer64UInt2 = 1651,
        Long = 18,
        ULong = 34,
        Pointer32Long = 1042,
        Pointer32ULong = 1058,
        Pointer64Long = 1554,
        Pointer64ULong = 1570,
        Int4 = 116,
        Pointer32Int4 = 1140,
        Pointer64Int4 = 1652,
        UInt4 = 117,
        Pointer32UInt4 = 1141,
        Pointer64UInt4 = 1653,
        Quad = 19,
        Pointer32Quad = 1043,
        Pointer64Quad = 1555,
        UQuad = 35,
        Pointer32UQuad = 1059,
        Pointer64UQuad = 1571,
        Int8 = 118,
        Pointer32Int8 = 1142,
        Pointer64Int8 = 1654,
        UInt8 = 119,
        Pointer32UInt8 = 1143,
        Pointer64UInt8 = 1655,
        Oct = 20,
        Pointer32Oct = 1044,
        Pointer64Oct = 1556,
        UOct = 36,
        Pointer32UOct = 1060,
        Pointer64UOct = 1572,
        Int16 = 120,
        Pointer32Int16 = 1144,
        Pointer64Int16 = 1656,
        UInt16 = 121,
        Pointer32UInt16 = 1145,
        Pointer64UInt16 = 1657,
        Real32 = 64,
        Pointer32Real32 = 1088,
        Pointer64Real32 = 1600,
        Real64 = 65,
        Pointer32Real64 = 1089,
        Pointer64Real64 = 1601,
        Real80 = 66,
        Pointer32Real80 = 1090,
        Pointer64Real80 = 1602,
        Real128 = 67,
        Pointer32Real128 = 1091,
        Pointer64Real128 = 1603,
        Complex32 = 80,
        Pointer32Complex32 = 1104,
        Pointer64Complex32 = 1616,
        Complex64 = 81,
        Pointer32Complex64 = 1105,
        Pointer64Complex64 = 1617,
        Complex80 = 82,
        Pointer32Complex80 = 1106,
        Pointer64Complex80 = 1618,
        Complex128 = 83,
        Pointer32Complex128 = 1107,
        Pointer64Complex128 = 1619,
        /// <summary>
        /// Kind 3 is Boolean. The size bits run 0 to 3 from Bool08 to Bool64, so they rank widths
        /// rather than count bytes; Real32 (64) and Real64 (65) do the same.
        /// </summary>
        Bool08 = 48,
        Pointer32Bool08 = 1072,
        Pointer64Bool08 = 1584,
        Bool16 = 49,
        Pointer32Bool16 = 1073,
        Pointer64Bool16 = 1585,
        Bool32 = 50,
        Pointer32Bool32 = 1074,
        Pointer64Bool32 = 1586,
        Bool64 = 51,
        Pointer32Bool64 = 1075,
        Pointer64Bool64 = 1587,
    }
}
