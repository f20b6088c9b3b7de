/*
 * Four sequential values, Value0 to Value3.
 */
namespace A {
    internal enum OrderKind : int {
        Value0,
        Value1,
        Value2,
        Value3,
    }
}
