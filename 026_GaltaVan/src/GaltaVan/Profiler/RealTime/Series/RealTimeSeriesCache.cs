/*
 * Keeps weak references to created series so that a matching live series is reused instead of
 * rebuilt. AddRefBuffers and ReleaseBuffers add or drop one reference on every cached series and
 * track how many such calls are outstanding. AddBuffer gives each newly created series that many
 * references so it matches the rest. Every walk also drops entries whose target was collected or
 * has no references left.
 */
using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.RealTime.Series
{
	public class RealTimeSeriesCache
	{
        /// <summary>
        /// Number of AddRefBuffers calls not yet matched by ReleaseBuffers; Clear refuses to run
        /// while it is above zero.
        /// </summary>
        private int refCount;

        private readonly List<WeakReference<RealTimeSeries>> cachedSeries = new List<WeakReference<RealTimeSeries>>();

        public RealTimeSeriesCache()
        {
        }

        internal T LookupBuffer<T>(Predicate<T> matchPredicate, Func<T> createFunc) where T : RealTimeSeries
        {
            T result = null;
            // Walks backwards so RemoveAt does not shift entries still to be visited.
            for (int i = cachedSeries.Count - 1; i >= 0; i--)
            {
                bool remove = false;
                if (cachedSeries[i].TryGetTarget(out var tmp))
                {
                    var typedBuffer = tmp as T;
                    if (typedBuffer != null && result == null)
                    {
                        // Taking a reference before the predicate keeps the series alive while it
                        // is tested. A failed TryAddRef means it is already released, so the entry
                        // is dropped.
                        if (typedBuffer.TryAddRef())
                        {
                            if (matchPredicate(typedBuffer))
                            {
                                result = typedBuffer;
                            }
                            else
                            {
                                // A non-matching series gives back the reference just taken; a
                                // match keeps it, and the caller owns that reference.
                                typedBuffer.Release();
                            }
                        }
                        else
                        {
                            remove = true;
                        }
                    }
                    else
                    {
                        // Other entries, including further matches once one is found, are only
                        // pruned when they are unreferenced.
                        if (!tmp.HasReference)
                            remove = true;
                    }
                }
                else
                {
                    remove = true;
                }

                if (remove)
                {
                    cachedSeries.RemoveAt(i);
                }
            }

            if (result != null)
                return result;

            T newBuffer = createFunc();
            AddBuffer(newBuffer);
            return newBuffer;
        }

        internal void AddRefBuffers()
        {
            refCount++;
            for (int i = cachedSeries.Count - 1; i >= 0; i--)
            {
                bool remove = false;
                if (cachedSeries[i].TryGetTarget(out var buffer))
                {
                    if (!buffer.TryAddRef())
                    {
                        remove = true;
                    }
                }
                else
                {
                    remove = true;
                }

                if (remove)
                {
                    cachedSeries.RemoveAt(i);
                }
            }
        }

        internal void ReleaseBuffers()
        {
            for (int i = cachedSeries.Count - 1; i >= 0; i--)
            {
                if (cachedSeries[i].TryGetTarget(out var buffer))
                {
                    buffer.Release();
                    if (!buffer.HasReference)
                    {
                        cachedSeries.RemoveAt(i);
                    }
                }
                else
                    cachedSeries.RemoveAt(i);
            }

            refCount--;
        }

        void AddBuffer<T>(T newBuffer) where T : RealTimeSeries
        {
            // Example: with two outstanding AddRefBuffers calls, a new series gets two AddRef
            // calls here.
            for (int i = 0; i < refCount; i++)
            {
                newBuffer.AddRef();
            }

            cachedSeries.Add(new WeakReference<RealTimeSeries>(newBuffer));
        }
        

        internal void Clear()
        {
            if (refCount > 0)
            {
                throw new InvalidOperationException("Cannot clear cache while it has active AddRefs.");
            }

            this.cachedSeries.Clear();
        }
    }
}
