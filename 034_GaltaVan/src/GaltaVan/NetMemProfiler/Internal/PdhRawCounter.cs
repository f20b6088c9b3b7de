/*
 * Managed mirror of the raw counter sample that PdhGetRawCounterValue writes into.
 */
namespace GaltaVan.NetMemProfiler.Internal;

internal struct PdhRawCounter
{
	/// <summary>
	/// Field order matters for marshaling and must match the native struct.
	/// </summary>
	internal uint Status;

	internal uint TimeStampLow;

	internal uint TimeStampHigh;

	internal long FirstValue;

	internal long SecondValue;

	internal uint MultiCount;
}
