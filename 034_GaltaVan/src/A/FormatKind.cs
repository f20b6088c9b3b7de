/*
 * Three values numbered 1 to 3; zero names no member.
 */
namespace A{
    internal enum FormatKind : int {
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
    }
}
