/*
 * Enum with one member, Value0, equal to zero.
 */
namespace A {
    internal enum SingleKind : int {
        Value0,
    }
}
