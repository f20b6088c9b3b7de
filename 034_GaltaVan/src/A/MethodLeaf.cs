/*
 * Overload count, method list index and name for a group of methods.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct MethodLeaf
    {
        internal ushort Count;
        internal uint MethodList;
        internal string Name;
    }
}
