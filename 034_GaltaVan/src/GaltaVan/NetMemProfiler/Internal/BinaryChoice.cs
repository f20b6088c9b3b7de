/*
 * Two-valued enum used to pick between a first and a second option.
 */
namespace GaltaVan.NetMemProfiler.Internal;

internal enum BinaryChoice
{
	First,
	Second
}
