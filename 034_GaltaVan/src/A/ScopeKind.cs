/*
 * Three sequential values, Value0 to Value2.
 */
namespace A {
    internal enum ScopeKind : int {
        Value0,
        Value1,
        Value2,
    }
}
