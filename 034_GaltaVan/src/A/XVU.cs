/*
 * Delegate that maps a work key to another key of the same type.
 */
namespace A {
	internal delegate TKey WorkKeyTransform<TKey>(TKey workKey);
}
