/*
 * Type index, a ushort register number and a name.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct RegisterSymbol
    {
        internal uint TypeIndex;
        internal ushort Register;
        internal string Name;
    }
}
