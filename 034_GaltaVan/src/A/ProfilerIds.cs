/*
 * Fixed ids 100, 200, 300 and 400 plus a negative error code; the first two ids are unsigned.
 */
namespace A
{
    using GaltaVan.Metadata.Managed;

    internal static class ProfilerIds
    {
        internal const int ErrorResult = -2147481646;
        internal const uint FirstId = 100;
        internal const uint SecondId = 200;
        internal const int ThirdId = 300;
        internal const int FourthId = 400;
    }
}
