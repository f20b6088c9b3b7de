/*
 * Major and minor version numbers, each stored as a ushort.
 */
namespace A
{
    internal struct VersionPair
    {
        internal ushort Major;
        internal ushort Minor;
    }
}
