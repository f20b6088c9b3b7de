/*
 * Integer constants; ResultCode needs unchecked because 0x800007D2 exceeds int.MaxValue and
 * becomes negative.
 */
namespace A
{
    internal static class HookValues
    {
        internal const int ResultCode = unchecked((int)0x800007D2);
        internal const uint FirstValue = 100u;
        internal const uint SecondValue = 200u;
        internal const int ThirdValue = 300;
        internal const int FourthValue = 400;
    }
}
