/*
 * Console input mode bits, each a single power of two so they combine.
 */
using System;

namespace A {
    [Flags]
    internal enum ConsoleInputModes : int {
        ProcessedInput = 1,
        LineInput = 2,
        EchoInput = 4,
        WindowInput = 8,
        MouseInput = 16,
        InsertMode = 32,
    }
}
