/*
 * Codes 241 to 245; Code241 is set to 0xf1 and the rest count up by one.
 */
namespace A {
    internal enum CodeKind : int {
        Code241 = 0xf1,
        Code242,
        Code243,
        Code244,
        Code245
    }
}
