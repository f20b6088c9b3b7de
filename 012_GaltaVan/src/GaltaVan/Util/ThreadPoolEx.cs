/*
 * Queues callbacks on the .NET ThreadPool inside a Wrapper whose Executor catches any exception
 * the callback throws and passes it to ExceptionManager.UnexpectedException, so the failure does
 * not escape the pool thread. WrapCallback makes a Wrapper that can be queued many times through
 * the Wrapper overloads, while the WaitCallback overloads wrap afresh on each call. The Unsafe
 * variants use ThreadPool.UnsafeQueueUserWorkItem, which does not carry the caller's execution
 * context to the work item.
 */
using System;
using GaltaVan.Diagnostics;
using System.Threading;

namespace GaltaVan.Util
{
    public class ThreadPoolEx
    {
        public class Wrapper
        {
            private WaitCallback callback;
            internal readonly WaitCallback WrappedCallback;

            internal Wrapper(WaitCallback callback)
            {
                this.callback = callback;
                // Bound once here, so every queueing of the same Wrapper hands the pool the same
                // delegate.
                this.WrappedCallback = Executor;
            }

            private void Executor(Object state)
            {
                try
                {
                    this.callback(state);
                }
                catch (Exception x)
                {
                    ExceptionManager.UnexpectedException(x);
                }
            }
        }

        public static Wrapper WrapCallback(WaitCallback waitCallback)
        {
            return new Wrapper(waitCallback);
        }

        public static void QueueUserWorkItem(WaitCallback waitCallback)
        {
            ThreadPool.QueueUserWorkItem(WrapCallback(waitCallback).WrappedCallback);
        }

        public static void QueueUserWorkItem(WaitCallback waitCallback, object state)
        {
            ThreadPool.QueueUserWorkItem(WrapCallback(waitCallback).WrappedCallback, state);
        }

        public static void QueueUserWorkItem(Wrapper waitCallback)
        {
            ThreadPool.QueueUserWorkItem(waitCallback.WrappedCallback);
        }

        public static void QueueUserWorkItem(Wrapper waitCallback, object state)
        {
            ThreadPool.QueueUserWorkItem(waitCallback.WrappedCallback, state);
        }
        public static void UnsafeQueueUserWorkItem(WaitCallback waitCallback)
        {
            // With no state argument the callback receives null, as in the safe one-argument form.
            ThreadPool.UnsafeQueueUserWorkItem(WrapCallback(waitCallback).WrappedCallback, null);
        }
        
        public static void UnsafeQueueUserWorkItem(WaitCallback waitCallback, object state)
        {
            ThreadPool.UnsafeQueueUserWorkItem(WrapCallback(waitCallback).WrappedCallback, state);
        }

        public static void UnsafeQueueUserWorkItem(Wrapper waitCallback)
        {
            ThreadPool.UnsafeQueueUserWorkItem(waitCallback.WrappedCallback, null);
        }

        public static void UnsafeQueueUserWorkItem(Wrapper waitCallback, object state)
        {
            ThreadPool.UnsafeQueueUserWorkItem(waitCallback.WrappedCallback, state);
        }
    }
}
