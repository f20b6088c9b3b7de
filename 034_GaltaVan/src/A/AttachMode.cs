/*
 * Two attach choices; Normal is 0, so a default AttachMode value is Normal.
 */
namespace A
{
    internal enum AttachMode
    {
        Normal = 0,
        Alternate = 1
    }
}
