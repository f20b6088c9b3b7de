/*
 * Frame layout for one procedure: start offset, sizes of the procedure, locals, prolog, saved
 * registers and parameters, attributes and a signed frame base.
 */
namespace A
{
    internal struct FrameDataRecord
    {
        internal uint StartOffset;
        internal uint ProcedureSize;
        internal uint LocalsSize;
        internal byte PrologSize;
        internal byte RegistersSize;
        internal ushort Attributes;
        internal uint ParametersSize;
        internal int FrameBase;
    }
}
