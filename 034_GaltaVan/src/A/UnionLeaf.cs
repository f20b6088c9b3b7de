/*
 * Union type with a member count, properties, field list index, size stored as bytes, and a name.
 */
namespace A
{
    #region Using Directives


    #endregion

    internal struct UnionLeaf
    {
        internal ushort Count;
        internal ushort Properties;
        internal uint FieldList;
        internal byte[] Size;
        internal string Name;
    }
}
