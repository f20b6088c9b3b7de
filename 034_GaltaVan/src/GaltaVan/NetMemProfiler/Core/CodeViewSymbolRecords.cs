/*
 * Plain value types, one per CodeView symbol record shape, holding decoded fields for procedures
 * and thunks with Parent, End and Next values, data, registers, labels, constants, compile
 * details, frame layout, definition ranges and annotations. No type here has methods, constructors
 * or checks. Fields are internal and mutable, so whoever fills a struct must keep paired fields
 * such as Count and the array beside it in step. Assigning one of these structs copies its fields,
 * but arrays stay shared, so changing Registers or Gaps through a copy changes the original's
 * array as well.
 */
using System;

namespace GaltaVan.NetMemProfiler.Core
{
    internal struct BlockSymbol
    {
        internal uint Parent;
        internal uint End;
        internal uint Length;
        internal uint Offset;
        internal ushort Segment;
        /// <summary>
        /// Null in a default instance, like every string and array field in these records; readers
        /// must allow for null.
        /// </summary>
        internal string Name;
    }

    internal struct WithSymbol
    {
        internal uint Parent;
        internal uint End;
        internal uint Length;
        internal uint Offset;
        internal ushort Segment;
        internal string Expression;
    }

    internal struct UdtSymbol
    {
        internal uint TypeIndex;
        internal string Name;
    }

    internal struct CallSiteInfo
    {
        /// <summary>
        /// Signed, unlike the uint offsets elsewhere, so stored values from 2^31 up read as
        /// negative.
        /// </summary>
        internal int Offset;
        internal ushort Section;
        internal ushort Padding;
        internal uint TypeIndex;
    }

    internal struct TrampolineSymbol
    {
        /// <summary>
        /// A raw ushort rather than an enum, so any code is stored without conversion.
        /// </summary>
        internal ushort TrampolineType;
        internal ushort ThunkSize;
        internal uint ThunkOffset;
        internal uint TargetOffset;
        internal ushort ThunkSection;
        internal ushort TargetSection;
    }

    internal struct AttributedManyRegister2Symbol
    {
        internal uint TypeIndex;
        internal uint CodeOffset;
        internal ushort CodeSegment;
        internal ushort Flags;
        /// <summary>
        /// Nothing ties Count to Registers.Length. A default instance has Count 0 and Registers
        /// null, so loops should check the array itself.
        /// </summary>
        internal ushort Count;
        internal ushort[] Registers;
        internal string Name;
    }

    internal struct AttributedManyRegisterSymbol
    {
        internal uint TypeIndex;
        internal uint CodeOffset;
        internal ushort CodeSegment;
        internal ushort Flags;
        /// <summary>
        /// One byte here, capping Count and each register at 255; the "2" variants widen both to
        /// ushort.
        /// </summary>
        internal byte Count;
        internal byte[] Registers;
        internal string Name;
    }

    internal struct ManyRegisterSymbol
    {
        internal uint TypeIndex;
        internal byte Count;
        internal byte[] Registers;
        internal string Name;
    }

    internal struct ManyRegister2Symbol
    {
        internal uint TypeIndex;
        internal ushort Count;
        internal ushort[] Registers;
        internal string Name;
    }

    internal struct StaticLinkSymbol
    {
        internal uint FrameSize;
        internal int Offset;
        internal ushort Register;
    }

    /// <summary>
    /// Each version part is its own ushort, ranging 0 to 65535; VersionArguments is an array shared
    /// between copies.
    /// </summary>
    internal struct CompileSymbol
    {
        internal uint Flags;
        internal ushort Machine;
        internal ushort FrontEndMajor;
        internal ushort FrontEndMinor;
        internal ushort FrontEndBuild;
        internal ushort BackEndMajor;
        internal ushort BackEndMinor;
        internal ushort BackEndBuild;
        internal string Version;
        internal string[] VersionArguments;
    }

    internal struct CompileFlagsSymbol
    {
        internal byte Machine;
        internal byte Language;
        /// <summary>
        /// Only 16 bits wide, against the 32-bit Flags in CompileSymbol, so CompileFlags members
        /// above bit 15 do not fit.
        /// </summary>
        internal ushort Flags;
        internal string Version;
    }

    internal struct OemSymbol
    {
        internal Guid OemId;
        internal uint TypeIndex;
        /// <summary>
        /// Holds the bytes after TypeIndex as one array, null by default.
        /// </summary>
        internal byte[] Data;
    }

    internal struct AttributedBasePointerRelativeSymbol
    {
        internal int Offset;
        internal uint TypeIndex;
        internal uint CodeOffset;
        internal ushort CodeSegment;
        internal ushort Flags;
        internal string Name;
    }

    internal struct AttributedSlotSymbol
    {
        internal uint Index;
        internal uint TypeIndex;
        internal uint CodeOffset;
        internal ushort CodeSegment;
        internal ushort Flags;
        internal string Name;
    }

    internal struct AttributedRegisterRelativeSymbol
    {
        internal uint Offset;
        internal uint TypeIndex;
        internal ushort Register;
        internal uint CodeOffset;
        internal ushort CodeSegment;
        internal ushort Flags;
        internal string Name;
    }

    internal struct LabelSymbol
    {
        internal uint Offset;
        internal ushort Segment;
        internal byte Flags;
        internal string Name;
    }

    internal struct RegisterSymbol
    {
        internal uint TypeIndex;
        internal ushort Register;
        internal string Name;
    }

    internal struct ConstantSymbol
    {
        internal uint TypeIndex;
        /// <summary>
        /// Holds only 16 bits, so values are limited to 0 to 65535.
        /// </summary>
        internal ushort Value;
        internal string Name;
    }

    /// <summary>
    /// Start + Length computed in uint wraps silently past 4294967295 in an unchecked context.
    /// </summary>
    internal struct AddressRange
    {
        internal uint Start;
        internal ushort Section;
        internal uint Length;
    }

    internal struct DefinitionRangeSymbol
    {
        internal uint Program;
        internal uint Offset;
        internal AddressRange Range;
    }

    internal struct DefinitionRangeGapsSymbol
    {
        internal uint Program;
        internal uint Offset;
        internal ushort Register;
        /// <summary>
        /// Any number of ranges, with no count field beside them; Gaps.Length is the only count.
        /// </summary>
        internal AddressRange[] Gaps;
    }

    internal struct FrameProcedureSymbol
    {
        internal uint FrameSize;
        internal uint PaddingSize;
        internal uint PaddingOffset;
        internal uint SavedRegistersSize;
        internal uint ExceptionHandlerOffset;
        internal ushort ExceptionHandlerSection;
        internal uint Flags;
    }

    internal struct PublicSymbol
    {
        internal uint Flags;
        internal uint Offset;
        internal ushort Segment;
        internal string Name;
    }

    internal struct DataSymbol
    {
        internal uint TypeIndex;
        internal uint Offset;
        internal ushort Segment;
        internal string Name;
    }

    internal struct ThreadStorageSymbol
    {
        internal uint TypeIndex;
        internal uint Offset;
        internal ushort Segment;
        internal string Name;
    }

    internal struct ManagedDataSymbol
    {
        internal uint Token;
        internal uint Offset;
        internal ushort Segment;
        internal string Name;
    }

    internal struct RegisterRelativeSymbol
    {
        internal uint Offset;
        internal uint TypeIndex;
        internal ushort Register;
        internal string Name;
    }

    internal struct ReturnSymbol
    {
        /// <summary>
        /// Both GenericFlags bits may be set together, giving 3.
        /// </summary>
        internal GenericFlags Flags;
        internal byte Style;
    }

    internal struct EntryThisSymbol
    {
        internal byte ThisSymbol;
    }

    internal struct ProcedureSymbol
    {
        internal uint Parent;
        internal uint End;
        internal uint Next;
        internal uint Length;
        internal uint DebugStart;
        internal uint DebugEnd;
        internal uint TypeIndex;
        internal uint Offset;
        internal ushort Segment;
        internal byte Flags;
        internal string Name;
    }

    /// <summary>
    /// The same fields as ProcedureSymbol, with ReturnRegister added before Flags.
    /// </summary>
    internal struct ProcedureSymbolIa64
    {
        internal uint Parent;
        internal uint End;
        internal uint Next;
        internal uint Length;
        internal uint DebugStart;
        internal uint DebugEnd;
        internal uint TypeIndex;
        internal uint Offset;
        internal ushort Segment;
        internal ushort ReturnRegister;
        internal byte Flags;
        internal string Name;
    }

    /// <summary>
    /// Token takes the place of TypeIndex, and the return and frame registers are single bytes.
    /// </summary>
    internal struct ManagedProcedureSymbolMips
    {
        internal uint Parent;
        internal uint End;
        internal uint Next;
        internal uint Length;
        internal uint DebugStart;
        internal uint DebugEnd;
        internal uint RegisterSave;
        internal uint FloatingPointSave;
        internal uint IntegerOffset;
        internal uint FloatingPointOffset;
        internal uint Token;
        internal uint Offset;
        internal ushort Segment;
        internal byte ReturnRegister;
        internal byte FrameRegister;
        internal string Name;
    }

    internal struct ThunkSymbol
    {
        internal uint Parent;
        internal uint End;
        internal uint Next;
        internal uint Offset;
        internal ushort Segment;
        internal ushort Length;
        /// <summary>
        /// Casting to ThunkOrdinal gives a named value only for 0 to 6; other bytes stay unnamed
        /// numbers.
        /// </summary>
        internal byte Ordinal;
        internal string Name;
        internal byte[] Variant;
    }

    /// <summary>
    /// Two separate locations: Offset and Section for this code, and ParentOffset and ParentSection
    /// for its parent.
    /// </summary>
    internal struct SeparatedCodeSymbol
    {
        internal uint Parent;
        internal uint End;
        internal uint Length;
        internal uint Flags;
        internal uint Offset;
        internal uint ParentOffset;
        internal ushort Section;
        internal ushort ParentSection;
    }

    internal struct ExportSymbol
    {
        internal ushort Ordinal;
        internal ushort Flags;
        internal string Name;
    }

    internal struct CoffGroupSymbol
    {
        internal uint Size;
        internal uint Characteristics;
        internal uint Offset;
        internal ushort Segment;
        internal string Name;
    }

    internal struct VirtualPathSymbol
    {
        internal uint Root;
        internal uint Path;
        internal uint Offset;
        internal ushort Segment;
    }

    internal struct DiscardedSymbol
    {
        /// <summary>
        /// Because enums accept any value of their underlying uint, Kind can hold numbers other
        /// than 0, 1 or 2.
        /// </summary>
        internal DiscardedKind Kind;
        internal uint FileId;
        internal uint LineNumber;
        internal byte[] Data;
    }

    internal struct AnnotationSymbol
    {
        internal uint Offset;
        internal ushort Segment;
        /// <summary>
        /// A ushort count beside the Strings array; nothing keeps them equal.
        /// </summary>
        internal ushort Count;
        internal string[] Strings;
    }

    internal struct FunctionListSymbol
    {
        /// <summary>
        /// A uint count beside Functions; the array's own Length is what bounds indexing.
        /// </summary>
        internal uint Count;
        internal uint[] Functions;
    }

    internal struct UsingNamespaceSymbol
    {
        internal string Name;
    }
}
