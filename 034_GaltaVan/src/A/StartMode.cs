/*
 * Two start choices; Normal is 0 and is therefore the default value.
 */
namespace A
{
    internal enum StartMode
    {
        Normal = 0,
        Alternate = 1
    }
}
