/*
 * Symbol record kind codes in two counted runs, one after 0x1000 and one after StMax 0x1100; each
 * member is one above the previous unless it is assigned.
 */
namespace A
{
    internal enum SymbolKind
    {
        /// <summary>
        /// End and Oem have fixed values that sit outside both runs.
        /// </summary>
        End = 0x0006,
        Oem = 0x0404,
        /// <summary>
        /// RegisterSt is 0x1001 and the members below count up from it, so Public32St is 0x1009 and
        /// FrameProc is 0x1012.
        /// </summary>
        RegisterSt = 0x1001,
        ConstantSt,
        UdtSt,
        CobolUdtSt,
        ManyRegisterSt,
        BpRelative32St,
        LocalData32St,
        GlobalData32St,
        Public32St,
        LocalProc32St,
        GlobalProc32St,
        VfTable32,
        RegisterRelative32St,
        LocalThread32St,
        GlobalThread32St,
        LocalProcMipsSt,
        GlobalProcMipsSt,
        FrameProc,
        Compile2St,
        ManyRegister2St,
        LocalProcIa64St,
        GlobalProcIa64St,
        LocalSlotSt,
        ParameterSlotSt,
        Annotation,
        GlobalManagedProcSt,
        LocalManagedProcSt,
        /// <summary>
        /// Reserved1 through Reserved4 hold their positions so later members of this run keep their
        /// values; removing them would shift LocalManagedDataSt and everything after it.
        /// </summary>
        Reserved1,
        Reserved2,
        Reserved3,
        Reserved4,
        LocalManagedDataSt,
        GlobalManagedDataSt,
        ManagedFrameRelativeSt,
        ManagedRegisterSt,
        ManagedSlotSt,
        ManagedManyRegisterSt,
        ManagedRegisterRelativeSt,
        ManagedManyRegister2St,
        ManagedTypeReference,
        UsingNamespaceSt,
        /// <summary>
        /// StMax resets the count at 0x1100, so ObjectName is 0x1101 and Block32 is 0x1103.
        /// </summary>
        StMax = 0x1100,
        ObjectName,
        Thunk32,
        Block32,
        With32,
        Label32,
        Register,
        Constant,
        Udt,
        CobolUdt,
        ManyRegister,
        BpRelative32,
        LocalData32,
        GlobalData32,
        Public32,
        LocalProc32,
        GlobalProc32,
        RegisterRelative32,
        LocalThread32,
        GlobalThread32,
        LocalProcMips,
        GlobalProcMips,
        Compile2,
        ManyRegister2,
        LocalProcIa64,
        GlobalProcIa64,
        LocalSlot,
        /// <summary>
        /// Slot is an alias with LocalSlot's value; ParameterSlot continues at LocalSlot plus one.
        /// </summary>
        Slot = LocalSlot,
        ParameterSlot,
        LocalManagedData,
        GlobalManagedData,
        ManagedFrameRelative,
        ManagedRegister,
        ManagedSlot,
        ManagedManyRegister,
        ManagedRegisterRelative,
        ManagedManyRegister2,
        UsingNamespace,
        ProcedureReference,
        DataReference,
        LocalProcedureReference,
        AnnotationReference,
        TokenReference,
        GlobalManagedProc,
        LocalManagedProc,
        Trampoline,
        ManagedConstant,
        AttributedFrameRelative,
        AttributedRegister,
        AttributedRegisterRelative,
        AttributedManyRegister,
        SeparatedCode,
        Local,
        DefinitionRange,
        DefinitionRange2,
        Section,
        CoffGroup,
        Export,
        CallSiteInfo,
        FrameCookie,
        Discarded,
        /// <summary>
        /// RecordTypeMax is one past Discarded and RecordTypeLast equals Discarded, so a kind added
        /// before RecordTypeMax moves both bounds up.
        /// </summary>
        RecordTypeMax,
        RecordTypeLast = RecordTypeMax - 1
    }
}
