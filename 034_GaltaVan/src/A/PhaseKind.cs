/*
 * Seven sequential values, Value0 to Value6.
 */
namespace A {
    internal enum PhaseKind : int {
        Value0,
        Value1,
        Value2,
        Value3,
        Value4,
        Value5,
        Value6,
    }
}
