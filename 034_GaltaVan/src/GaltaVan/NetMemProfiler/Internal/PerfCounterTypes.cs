/*
 * Bit-field encoding of Windows performance counter types, with each group of values paired with a
 * mask that isolates its bits.
 */
namespace GaltaVan.NetMemProfiler.Internal;

internal static class PerfCounterTypes
{
	/// <summary>
	/// Size group, bits 8–9 (mask 0x300).
	/// </summary>
	internal const int SizeDword = 0;

	internal const int SizeLarge = 256;

	internal const int SizeZero = 512;

	internal const int SizeVariableLength = 768;

	internal const int SizeMask = 768;

	/// <summary>
	/// Type group, bits 10–11 (mask 0xC00).
	/// </summary>
	internal const int TypeNumber = 0;

	internal const int TypeCounter = 1024;

	internal const int TypeText = 2048;

	internal const int TypeZero = 3072;

	internal const int TypeMask = 3072;

	/// <summary>
	/// Bits 16–18 are read as a number, counter or text subtype, depending on the type group.
	/// </summary>
	internal const int NumberHex = 0;

	internal const int NumberDecimal = 65536;

	internal const int NumberDecimal1000 = 131072;

	internal const int NumberMask = 196608;

	internal const int CounterValue = 0;

	internal const int CounterRate = 65536;

	internal const int CounterFraction = 131072;

	internal const int CounterBase = 196608;

	internal const int CounterElapsed = 262144;

	internal const int CounterQueueLength = 327680;

	internal const int CounterHistogram = 393216;

	internal const int CounterPrecision = 458752;

	internal const int CounterMask = 458752;

	internal const int TextUnicode = 0;

	internal const int TextAscii = 65536;

	internal const int TextMask = 65536;

	/// <summary>
	/// Timer base uses bits 20–21; the calculation modifiers use bits 22–25.
	/// </summary>
	internal const int TimerTick = 0;

	internal const int Timer100Ns = 1048576;

	internal const int ObjectTimer = 2097152;

	internal const int TimerMask = 3145728;

	internal const int DeltaCounter = 4194304;

	internal const int DeltaBase = 8388608;

	internal const int InverseCounter = 16777216;

	internal const int MultiCounter = 33554432;

	internal const int CalculationModifierMask = 62914560;

	/// <summary>
	/// Display group, bits 28–30. For example, DisplayPerSecond | DeltaCounter | CounterRate |
	/// TypeCounter | SizeDword gives 0x10410400.
	/// </summary>
	internal const int DisplayNoSuffix = 0;

	internal const int DisplayPerSecond = 268435456;

	internal const int DisplayPercent = 536870912;

	internal const int DisplaySeconds = 805306368;

	internal const int DisplayNoShow = 1073741824;

	internal const int DisplayMask = 1879048192;
}
