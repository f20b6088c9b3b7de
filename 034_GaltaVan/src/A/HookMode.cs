/*
 * Five modes; None is 0, the value a default-initialized field holds.
 */
namespace A
{
    internal enum HookMode
    {
        None = 0,
        Mode1 = 1,
        Mode2 = 2,
        Mode3 = 3,
        Mode4 = 4
    } ;
}
