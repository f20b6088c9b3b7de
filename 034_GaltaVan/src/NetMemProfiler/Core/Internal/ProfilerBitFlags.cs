/*
 * Bit-layout constants for one packed int: two-bit Category and Mode fields at bits 8 and 10, a
 * Kind field at bit 16, Level values from bit 20, single flag bits 23 to 25, and State bits from
 * 28. Each mask isolates its field: Category2 | Mode1 is 0x200 | 0x400 = 0x600, and 0x600 &
 * CategoryMask gives 0x200, which is Category2.
 */
using System.ServiceModel;

namespace NetMemProfiler.Core.Internal
{
    internal static class ProfilerBitFlags
    {
        internal const int CategoryNone = 0;
        internal const int Category1 = (1 << 8);
        internal const int Category2 = (2 << 8);
        /// <summary>
        /// Category3 sets both field bits, so it equals CategoryMask (0x300).
        /// </summary>
        internal const int Category3 = 3 << 8;
        internal const int CategoryMask = 3 << 8;
        internal const int ModeNone = 0;
        internal const int Mode1 = (1 << 10);
        internal const int Mode2 = (2 << 10);
        internal const int Mode3 = (3 << 10);
        /// <summary>
        /// ModeMask is 0xC00, bits 10 and 11; Mode3 equals it.
        /// </summary>
        internal const int ModeMask = (3 << 10);
        /// <summary>
        /// Scope values use bits 16 and 17, the same bits as Kind1 to Kind3, so the two are not
        /// told apart by bits alone.
        /// </summary>
        internal const int ScopeNone = (0 << 16);
        internal const int Scope1 = (1 << 16);
        internal const int Scope2 = (2 << 16);
        internal const int Scope3 = (3 << 16);
        internal const int KindNone = (0 << 16);
        internal const int Kind1 = (1 << 16);
        internal const int Kind2 = (2 << 16);
        internal const int Kind3 = (3 << 16);
        internal const int Kind4 = (4 << 16);
        internal const int Kind5 = (5 << 16);
        internal const int Kind6 = (6 << 16);
        internal const int Kind7 = (7 << 16);
        /// <summary>
        /// KindMask is 0x70000, bits 16 to 18, wide enough for Kind1 to Kind7.
        /// </summary>
        internal const int KindMask = (7 << 16);
        internal const int OptionsNone = (0 << 28);
        internal const int OptionDefault = 1 << 16;
        internal const int OptionDefaultAlias = OptionDefault;
        /// <summary>
        /// Level values are counts shifted to bit 20: Level3 is 0x300000 and Level4 sets bit 22.
        /// </summary>
        internal const int LevelNone = (0 << 20);
        internal const int Level1 = (1 << 20);
        internal const int Level2 = (2 << 20);
        internal const int Level3 = (3 << 20);
        internal const int Level4 = (4 << 20);
        internal const int FlagBit23 = (1 << 23);
        internal const int FlagBit24 = (1 << 24);
        internal const int FlagBit25 = (1 << 25);
        /// <summary>
        /// 15 &lt;&lt; 22 covers bits 22 to 25.
        /// </summary>
        internal const int FlagBitsMask = (15 << 22);
        internal const int StateNone = (0 << 28);
        /// <summary>
        /// State1 and State2 are single bits 28 and 29, not counted values.
        /// </summary>
        internal const int State1 = (1 << 28);
        internal const int State2 = (1 << 29);
        /// <summary>
        /// StateMask covers bits 28 and 29 only; StateFullMask also takes State3 at bit 30.
        /// </summary>
        internal const int StateMask = (3 << 28);
        internal const int State3 = (1 << 30);
        internal const int StateFullMask = (7 << 28);
    }
}
