/*
 * Declares two ways to queue an action for asynchronous invocation.
 */
using System;

namespace GaltaVan.Threading
{
    public interface ISyncContextEx
    {
        void BeginInvokeAlways(Action action);

        void BeginInvokeIfRequired(Action action);
    }

}
