/*
 * Console control event codes as Windows numbers them; values 3 and 4 have no member.
 */
namespace A {
    internal enum ConsoleCtrlType : int {
        CtrlC = 0,
        CtrlBreak = 1,
        Close = 2,
        Logoff = 5,
        Shutdown = 6,
    }
}
