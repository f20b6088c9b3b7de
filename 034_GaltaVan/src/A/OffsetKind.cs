/*
 * Runs from -7 to 5; Zero becomes 0 after Minus1, and Alias shares One's value 1.
 */
namespace A {
    internal enum OffsetKind : int {
        Minus7 = -7,
        Minus6,
        Minus5,
        Minus4,
        Minus3,
        Minus2,
        Minus1,
        Zero,
        One = 1,
        Alias = One,
        Two,
        Three,
        Four,
        Five,
    }
}
