/*
 * Convenience overloads that forward every call to the four-argument
 * IAsyncOpWaiter.WaitForOperations. Any argument left out gets a default: WaitBehavior.Default for
 * the behavior, TimeSpan.MaxValue for the timeout and null for the continue event. The
 * single-operation forms wrap their operation in a one-element array, so single and multiple waits
 * go through the same interface method.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace GaltaVan.Threading
{
    public static class AsyncOpWaiterExtensions
    {
        public static void WaitForOperation(this IAsyncOpWaiter waiter, AsyncOp operation)
        {
            // The one-element array adapts the single operation to the enumerable parameter. How
            // TimeSpan.MaxValue as a timeout is handled depends on the waiter implementation.
            waiter.WaitForOperations(new AsyncOp[] { operation }, WaitBehavior.Default, TimeSpan.MaxValue, null);
        }

        public static void WaitForOperation(this IAsyncOpWaiter waiter, AsyncOp operation, WaitBehavior cancelBehavior)
        {
            waiter.WaitForOperations(new AsyncOp[] { operation }, cancelBehavior, TimeSpan.MaxValue, null);
        }

        public static void WaitForOperation(this IAsyncOpWaiter waiter, AsyncOp operation, WaitBehavior cancelBehavior, System.TimeSpan timeout)
        {
            waiter.WaitForOperations(new AsyncOp[] { operation }, cancelBehavior, timeout, null);
        }

        /// <summary>
        /// Only the continue event differs from the plain overload; the behavior and timeout keep
        /// their defaults.
        /// </summary>
        public static void WaitForOperation(this IAsyncOpWaiter waiter, AsyncOp operation, ManualResetEvent continueEvent)
        {
            waiter.WaitForOperations(new AsyncOp[] { operation }, WaitBehavior.Default, TimeSpan.MaxValue, continueEvent);
        }

        /// <summary>
        /// The sequence is passed on unchanged; it is neither copied nor null-checked here.
        /// </summary>
        public static void WaitForOperations(this IAsyncOpWaiter waiter, IEnumerable<AsyncOp> operations)
        {
            waiter.WaitForOperations(operations, WaitBehavior.Default, TimeSpan.MaxValue, null);
        }

        public static void WaitForOperations(this IAsyncOpWaiter waiter, IEnumerable<AsyncOp> operations, WaitBehavior cancelBehavior)
        {
            waiter.WaitForOperations(operations, cancelBehavior, TimeSpan.MaxValue, null);
        }

        public static void WaitForOperations(this IAsyncOpWaiter waiter, IEnumerable<AsyncOp> operations, WaitBehavior cancelBehavior, TimeSpan timeout)
        {
            waiter.WaitForOperations(operations, cancelBehavior, timeout, null);
        }

        public static void WaitForOperations(this IAsyncOpWaiter waiter, IEnumerable<AsyncOp> operations, ManualResetEvent continueEvent)
        {
            waiter.WaitForOperations(operations, WaitBehavior.Default, TimeSpan.MaxValue, continueEvent);
        }

        /// <summary>
        /// No overload here takes both a timeout and a continue event, so callers needing both must
        /// call the interface method directly.
        /// </summary>
        public static void WaitForOperations(this IAsyncOpWaiter waiter, IEnumerable<AsyncOp> operations, WaitBehavior cancelBehavior, ManualResetEvent continueEvent)
        {
            waiter.WaitForOperations(operations, cancelBehavior, TimeSpan.MaxValue, continueEvent);
        }
    }
}
