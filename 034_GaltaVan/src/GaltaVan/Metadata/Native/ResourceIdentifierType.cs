/*
 * Integer types a native resource identifier can take, IntPtr 0 to Byte 4.
 */
namespace GaltaVan.Metadata.Native
{
    public enum ResourceIdentifierType
    {
        IntPtr,

        Int64,

        Int32,

        Short,

        Byte,
    }
}
