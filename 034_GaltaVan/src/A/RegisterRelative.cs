/*
 * Type index, signed offset and ushort register number for a register-relative location.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct RegisterRelative
    {
        internal uint TypeIndex;
        internal int Offset;
        internal ushort Register;
    }
}
