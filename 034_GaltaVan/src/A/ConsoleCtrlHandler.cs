/*
 * Callback taking a console control event and returning a Boolean result.
 */
using System;

namespace A {
    internal delegate Boolean ConsoleCtrlHandler(ConsoleCtrlType CtrlType);
}
