/*
 * Two values, Value0 and Value1.
 */
namespace A {
    internal enum TwoStateKind : int {
        Value0,
        Value1,
    }
}
