/*
 * Numeric kind codes for type-table leaves, grouped into ranges that each start from an explicit
 * value.
 */
namespace A
{
    internal enum LeafKind
    {
        VtShape = 0xA,
        Cobol1 = 0xC,
        Label = 0xE,
        /// <summary>
        /// Null takes 0xF because it follows Label without an initializer.
        /// </summary>
        Null, NotTranslated = 0x10,
        EndPrecompiled = 0x14,
        TypeServerSt = 0x16, List = 0x203, ReferenceSymbol = 0x20C, EnumerateSt = 0x403,
        /// <summary>
        /// Ti16Max is 0x1000 and the members after it count up, so Modifier is 0x1001 and Pointer
        /// is 0x1002; inserting a member here shifts every later value.
        /// </summary>
        Ti16Max = 0x1000, Modifier, Pointer, ArraySt, ClassSt, StructureSt, UnionSt, EnumSt,
        Procedure, MemberFunction, Cobol0St, BasicArray, DimensionedArraySt, VirtualFunctionTablePath, PrecompiledSt, Oem, AliasSt, Oem2,
        Skip = 0x1200, ArgumentList, DefaultArgumentSt, FieldList, Derived, Bitfield, MethodList, DimensionConstantUpper, DimensionConstantLowerUpper, DimensionVariableUpper, DimensionVariableLowerUpper,
        BaseClass = 0x1400, VirtualBaseClass, IndirectVirtualBaseClass, FriendFunctionSt, Index, MemberSt, StaticMemberSt, MethodSt, NestedTypeSt, VirtualFunctionTable,
        FriendClass, OneMethodSt, VirtualFunctionOffset, NestedTypeExSt, MemberModifySt, ManagedSt,
        /// <summary>
        /// The second run restarts at StMax 0x1500, so TypeServer is 0x1501 and Class is 0x1504.
        /// </summary>
        StMax = 0x1500, TypeServer, Enumerate, Array, Class, Structure, Union, Enum, DimensionedArray, Precompiled,
        Alias, DefaultArgument, FriendFunction, Member, StaticMember, Method, NestedType, OneMethod, NestedTypeEx, MemberModify,
        Managed, TypeServer2,
        /// <summary>
        /// Numeric and Char share 0x8000; Complex32 restarts at 0x800C and Octword at 0x8017.
        /// </summary>
        Numeric = 0x8000, Char = 0x8000, Short, UShort, Long, ULong, Real32, Real64,
        Real80, Real128, Quadword, UQuadword, Complex32 = 0x800C, Complex64, Complex80, Complex128, VarString, Octword = 0x8017, UOctword, Decimal, Date, Utf8String,
        /// <summary>
        /// Pad0 through Pad15 cover 0xF0 through 0xFF.
        /// </summary>
        Pad0 = 0xF0, Pad1, Pad2, Pad3, Pad4, Pad5, Pad6, Pad7, Pad8, Pad9, Pad10, Pad11, Pad12, Pad13, Pad14, Pad15,
    }
}
