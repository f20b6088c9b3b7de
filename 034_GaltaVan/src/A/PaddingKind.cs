namespace A {
    /// <summary>
    /// Only 0 and 4 are named.
    /// </summary>
    internal enum PaddingKind : int {
        Value0,
        Value4 = 4,
    }
}
