/*
 * Single member Value1 = 1; zero names no member.
 */
namespace A {
    internal enum QueryOption : int {
        Value1 = 1,
    }
}
