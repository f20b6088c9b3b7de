/*
 * Name offset, checksum kind byte, checksum bytes and a name string.
 */
namespace A
{
    internal struct FileChecksum
    {
        internal uint NameOffset;
        internal byte Kind;
        internal byte[] Checksum;
        internal string Name;
    }
}
