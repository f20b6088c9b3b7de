/*
 * Holds one integer status constant; as a const it is compiled into each caller.
 */
namespace A
{
    internal static class HookStatus
    {
        internal const int StatusCode = 0x8B42;
    }
}
