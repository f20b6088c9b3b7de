/*
 * Two queueing choices; Normal is 0 and is therefore the default value.
 */
namespace A
{
    internal enum QueueMode
    {
        Normal = 0,
        Alternate = 1
    } ;
}
