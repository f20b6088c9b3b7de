/*
 * Asked per call stack whether to include it; Finish takes no arguments and returns nothing.
 */
using System;

namespace A {
    internal interface ICallStackFilter {
        Boolean Include(GaltaVan.Profiler.CallStack callStack);
        void Finish();
    }
}
