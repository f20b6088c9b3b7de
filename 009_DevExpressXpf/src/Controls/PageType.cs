/*
 * Enum with two values, Even and Odd, that tells the two kinds of page apart.
 */
namespace DevExpress.Xpf.Controls {
    public enum PageType {
        Even,
        Odd
    }
}
