/*
 * Named numeric constants for a stream header, with None as zero.
 */
namespace A
{
    internal enum StreamSignature
    {
        Start = 0xF090,
        Version = 0x10,
        Tag = 0x5453,
        None = 0
    }
}
