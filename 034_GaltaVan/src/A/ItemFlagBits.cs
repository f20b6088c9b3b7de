/*
 * Bit-field layout for an int flag word: read a field as flags & Mask and compare the result with
 * its values; for example, 0x10000A00 gives Level2 (0x200), Mode2 (0x800) and Kind1.
 */
namespace A
{
    internal static class ItemFlagBits
    {
        internal const int LevelNone = 0;
        /// <summary>
        /// Level uses bits 8 and 9 and Mode uses bits 10 and 11; in each group the third value
        /// equals the group's mask.
        /// </summary>
        internal const int Level1 = 0x100;
        internal const int Level2 = 0x200;
        internal const int Level3 = 0x300;
        internal const int LevelMask = 0x300;
        internal const int ModeNone = 0;
        internal const int Mode1 = 0x400;
        internal const int Mode2 = 0x800;
        internal const int Mode3 = 0xc00;
        internal const int ModeMask = 0xc00;
        internal const int ScopeNone = 0;
        /// <summary>
        /// The Scope, Category and State masks all include bit 16, so these groups share bits 16 to
        /// 18; Category3 (0x30000) equals Scope1 | Scope2.
        /// </summary>
        internal const int Scope1 = 0x10000;
        internal const int Scope2 = 0x20000;
        internal const int ScopeMask = 0x30000;
        internal const int CategoryNone = 0;
        internal const int Category1 = 0x10000;
        internal const int Category2 = 0x20000;
        internal const int Category3 = 0x30000;
        internal const int Category4 = 0x40000;
        internal const int Category5 = 0x50000;
        internal const int Category6 = 0x60000;
        internal const int Category7 = 0x70000;
        internal const int CategoryMask = 0x70000;
        internal const int StateNone = 0;
        internal const int State1 = 0x10000;
        internal const int StateMask = 0x10000;
        internal const int OptionNone = 0;
        /// <summary>
        /// Option1 to Option3 sit in bits 20 and 21, outside OptionFlagsMask, which covers bits 22
        /// to 25.
        /// </summary>
        internal const int Option1 = 0x100000;
        internal const int Option2 = 0x200000;
        internal const int Option3 = 0x300000;
        internal const int OptionFlagA = 0x400000;
        internal const int OptionFlagB = 0x800000;
        internal const int OptionFlagC = 0x1000000;
        internal const int OptionFlagD = 0x2000000;
        internal const int OptionFlagsMask = 0x3c00000;
        internal const int KindNone = 0;
        /// <summary>
        /// Kind uses bits 28 to 30, and its mask leaves the sign bit clear.
        /// </summary>
        internal const int Kind1 = 0x10000000;
        internal const int Kind2 = 0x20000000;
        internal const int Kind3 = 0x30000000;
        internal const int Kind4 = 0x40000000;
        internal const int KindMask = 0x70000000;
    }
}
