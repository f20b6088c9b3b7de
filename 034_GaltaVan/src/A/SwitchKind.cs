/*
 * Two values, Value0 = 0 and Value1 = 1.
 */
namespace A {
    internal enum SwitchKind : int {
        Value0,
        Value1,
    }
}
