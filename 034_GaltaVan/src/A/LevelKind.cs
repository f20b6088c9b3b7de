/*
 * Five sequential values, Value0 to Value4.
 */
namespace A {
    internal enum LevelKind : int {
        Value0,
        Value1,
        Value2,
        Value3,
        Value4,
    }
}
