/*
 * Tracks registered workers in a list guarded by a lock on the list itself. It can cancel all of
 * them, those matching a group key, or those matching a group key and a work key. Each cancel
 * method first moves the matching workers out of the list while holding the lock, then calls
 * Cancel on their active operations after releasing it. Cancellation therefore runs without the
 * lock held, and cancelled workers are no longer tracked.
 */
using System;
using System.Collections.Generic;

namespace GaltaVan.Threading
{
    public class AsyncWorkerCollection
    {
        /// <summary>
        /// This list is also the lock object; every access goes through lock (this.workers).
        /// </summary>
        private List<AsyncWorkerBase> workers = new List<AsyncWorkerBase>();

        public AsyncWorkerCollection()
        {
        }

        internal void Add(AsyncWorkerBase worker)
        {
            lock (this.workers)
            {
                this.workers.Add(worker);
            }
        }

        internal void Remove(AsyncWorkerBase worker)
        {
            lock (this.workers)
            {
                // List.Remove drops only the first occurrence and ignores a worker that isn't
                // present.
                this.workers.Remove(worker);
            }
        }

        internal void CancelAllWorkers()
        {
            // Snapshot of the workers to cancel once the lock is released.
            List<AsyncWorkerBase> stopWorkers = new List<AsyncWorkerBase>();
            lock (this.workers)
            {
                stopWorkers.AddRange(this.workers);
                this.workers.Clear();
            }

            foreach (AsyncWorkerBase worker in stopWorkers)
            {
                worker.ActiveOperation.Cancel();
            }
        }

        internal void CancelGroupWorkers(object groupKey)
        {
            var stopWorkers = new List<AsyncWorkerBase>();
            lock (this.workers)
            {
                var i = this.workers.Count;
                // Walking backwards keeps RemoveAt from shifting entries not yet visited; with 3
                // workers i goes 2, 1, 0, and removing index 2 leaves indexes 0 and 1 in place.
                while (--i >= 0)
                {
                    var worker = this.workers[i];

                    // Object.Equals compares by value and treats two nulls as equal, so a null
                    // groupKey matches workers whose ContinuationArgument is null.
                    if (Object.Equals(worker.ContinuationArgument,groupKey))
                    {
                        stopWorkers.Add(worker);
                        this.workers.RemoveAt(i);
                    }
                }
            }

            foreach (AsyncWorkerBase worker in stopWorkers)
            {
                worker.ActiveOperation.Cancel();
            }
        }

        /// <summary>
        /// A worker is cancelled only when both keys match; a null key matches only null.
        /// </summary>
        internal void CancelExclusiveGroupWorkers(object groupKey, object workKey)
        {
            List<AsyncWorkerBase> stopWorkers = new List<AsyncWorkerBase>();
            lock (this.workers)
            {
                int i = this.workers.Count;
                while (--i >= 0)
                {
                    var worker = this.workers[i];

                    // The group is the worker's user state and the work key its worker id, as in
                    // CancelGroupWorkers.
                    if (Object.Equals(worker.ContinuationArgument, groupKey) && Object.Equals(worker.ContinuationKey, workKey))
                    {
                        stopWorkers.Add(worker);
                        this.workers.RemoveAt(i);
                    }
                }
            }

            foreach (AsyncWorkerBase worker in stopWorkers)
            {
                worker.ActiveOperation.Cancel();
            }
        }
    }
}
