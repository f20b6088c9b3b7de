/*
 * Two values starting at 1, so default(DirectionKind), zero, names no member.
 */
namespace A {
    internal enum DirectionKind : int {
        Value1 = 1,
        Value2 = 2,
    }
}
