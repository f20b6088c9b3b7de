/*
 * Eight sequential int values, Value0 to Value7, starting at zero.
 */
namespace A {
    internal enum CategoryKind : int {
        Value0,
        Value1,
        Value2,
        Value3,
        Value4,
        Value5,
        Value6,
        Value7,
    }
}
