/*
 * Names three numeric message identifiers, 1950 through 1952, as enum members.
 */
namespace GaltaVan.NetMemProfiler.Core
{
    internal enum MessageId
    {
        Id1950 = 1950,
        Id1951 = 1951,
        Id1952 = 1952
    }
}
