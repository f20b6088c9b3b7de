/*
 * A uint name offset followed by a byte-sized checksum length and a byte-sized kind.
 */
namespace A
{
    internal struct FileChecksumHeader
    {
        internal uint NameOffset;
        internal byte Length;
        internal byte Kind;
    }
}
