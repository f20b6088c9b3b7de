/*
 * Five sequential values, Value0 to Value4.
 */
namespace A {
    internal enum StatusKind : int {
        Value0,
        Value1,
        Value2,
        Value3, 
        Value4,
    }
}
