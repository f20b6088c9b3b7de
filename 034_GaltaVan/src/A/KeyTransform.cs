/*
 * A delegate that maps a key to another key of the same type T.
 */
namespace A
{
    internal delegate T KeyTransform<T>(T workKey);
}
