/*
 * Tracks a range of positions as a sorted linked list of markers, each starting a run of Available
 * or Unavailable type that lasts until the next marker. Set and SetUnavailable find the first
 * marker at or after a span's start, drop the markers the span covers, and add markers so the
 * neighbouring runs keep their type. FindSpaceOfSize looks for an Unavailable run that is long
 * enough.
 */
using System;
using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler.Core
{
    internal class IntervalSet
    {
        private enum IntervalType { Available = 0, Unavailable = 1 }

        /// <summary>
        /// Sorted by Position, and it always holds at least one node; the last node's position is
        /// where the tracked range ends.
        /// </summary>
        private readonly LinkedList<Interval> _intervals = new LinkedList<Interval>();

        internal IntervalSet()
        { _intervals.AddLast(new Interval { Position = 0, Type = IntervalType.Unavailable }); }

        internal void SetUnavailable(long start, long count)
        {
            // Spans that start at or past the last marker are ignored, and the end is clipped to
            // that marker, so this never extends the range; with the last marker at 100,
            // SetUnavailable(90, 20) uses an end of 100.
            long maxPos = _intervals.Last.Value.Position;
            if (maxPos <= start) return;
            long end = Math.Min(maxPos, start + count);
            LinkedListNode<Interval> node = IntervalNodeFor(start);
            if (node.Value.Type == IntervalType.Unavailable || start == 0)
                _intervals.AddBefore(node, new Interval { Position = start, Type = IntervalType.Unavailable });
            for (; node != null; )
            {
                var next = node.Next;
                if (node.Value.Position > end) break;
                _intervals.Remove(node);
                node = next;
            }
            if (node != null && node.Value.Type == IntervalType.Unavailable)
                _intervals.AddBefore(node, new Interval { Position = end, Type = IntervalType.Available });
        }

        internal void Set(long start, long count)
        {
            long end = start + count;
            var lastNode = _intervals.Last;
            long previousPos = lastNode.Value.Position;
            var newInterval = new Interval { Position = start, Type = IntervalType.Available };
            var endInterval = new Interval { Position = end, Type = IntervalType.Unavailable };
            if (previousPos <= start)
            {
                // A start past the end leaves the gap under the old Unavailable last marker and
                // appends an Available run; with the last marker at 10, Set(15, 5) adds markers at
                // 15 and 20.
                if (previousPos < start)
                { _intervals.AddLast(newInterval); _intervals.AddLast(endInterval); return; }
                // A start exactly at the end moves the last marker to the new end, which lengthens
                // the run before it; with only the initial marker, an Available marker is added at
                // 0 first, so Set(0, 10) gives 0 Available and 10 Unavailable.
                var prevBefore = lastNode.Previous;
                if (prevBefore == null) _intervals.AddBefore(lastNode, newInterval);
                lastNode.Value = endInterval; return;
            }
            var newNode = IntervalNodeFor(start);
            if (newNode.Value.Type == IntervalType.Available || start == 0)
                _intervals.AddBefore(newNode, newInterval);
            for (; newNode != null; )
            {
                var next = newNode.Next;
                if (newNode.Value.Position > end) break;
                _intervals.Remove(newNode);
                newNode = next;
            }
            if (newNode != null)
            { if (newNode.Value.Type == IntervalType.Available) _intervals.AddBefore(newNode, endInterval); }
            else _intervals.AddLast(endInterval);
        }

        private LinkedListNode<Interval> IntervalNodeFor(long start)
        {
            for (var node = _intervals.First; node != null; node = node.Next)
                if (node.Value.Position >= start) return node;
            return null;
        }

        internal long FindSpaceOfSize(long minSize)
        {
            var node = _intervals.First;
            // The walk begins on an Unavailable marker.
            if (node.Value.Type != IntervalType.Unavailable) node = node.Next;
            while (true)
            {
                var nextNode = node.Next; var currentInterval = node.Value;
                // The last marker has no successor, so its position is returned as space with no
                // upper bound.
                if (nextNode == null) return node.Value.Position;
                if (nextNode.Value.Position - currentInterval.Position >= minSize)
                    return currentInterval.Position;
                // Skips the following Available run to reach the next Unavailable marker.
                node = nextNode.Next;
            }
        }

        internal long AvailableSpace => _intervals.Last.Value.Position;

        private struct Interval
        {
            internal long Position;
            internal IntervalType Type;
        }
    }
}
