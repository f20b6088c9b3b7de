/*
 * Ten sequential values, Value0 through Value9.
 */
namespace A {
    internal enum StepKind : int {
        Value0,
        Value1,
        Value2,
        Value3,
        Value4,
        Value5,
        Value6,
        Value7,
        Value8,
        Value9,
    }
}
