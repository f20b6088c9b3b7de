/*
 * ComImport class for a fixed CLSID, so new creates the COM object; State lists bit values.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime;

namespace A {
    [ComImport, Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C")]
    internal class NativeComObject {
        internal enum State : int {
            None = 0,
            Bit0 = 1,
            Bit1 = 2,
            Bit2 = 4
        }
    }
}
