/*
 * Three consecutive integer codes, 1950 to 1952, each named for an error case.
 */
namespace A
{
    internal enum HookErrorCode
    {
        E_STACK_OVERFLOW = 1950,
        E_FIRST_CHANCE_FOR_STACK_OVERFLOW = 1951,
        E_JIT_COMPILE = 1952
    }
}
