/*
 * Three consecutive reserved message identifiers, 0x79E through 0x7A0.
 */
namespace GaltaVan.NetMemProfiler.Internal;

internal enum ReservedMessageId
{
	First = 0x79E,
	Second = 0x79F,
	Third = 0x7A0
}
