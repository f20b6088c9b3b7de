/*
 * Records which parts of an offset space from zero upward are used, as a sorted list of boundaries
 * where each one opens a used or free run lasting until the next. MarkUsed and MarkFree splice
 * boundaries in and merge neighbouring runs of the same kind. FindFreeOffset does a first-fit walk
 * over the runs. The last boundary is a free start whose offset End reports.
 */
using System;
using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler.Core
{
    /// <summary>
    /// Keeps track of used and free ranges in a linear offset space
    /// </summary>
    internal class RangeAllocator
    {

        enum BoundaryKind { UsedStart, FreeStart }

        struct Boundary
        {
            internal long Offset;
            internal BoundaryKind Kind;
        }

        readonly LinkedList<Boundary> boundaries = new LinkedList<Boundary>();


        internal RangeAllocator()
        {

            // Starts with the whole space free and End at zero.
            boundaries.AddLast(new Boundary() { Offset = 0, Kind = BoundaryKind.FreeStart });
        }

        internal void MarkFree(long offset, long length)
        {

            long end = this.boundaries.Last.Value.Offset;

            // Space from End onward already counts as free, so nothing changes.
            if (end <= offset)
                return;

            // When freeEnd reaches End, the loop below also removes the last boundary, so End
            // shrinks to offset: [Used 0, Free 30] with MarkFree(20, 10) becomes [Used 0, Free
            // 20].
            long freeEnd = Math.Min(end, offset + length);

            var first = FindAtOrAfter(offset);

            // A free start as the next boundary means offset lies inside a used run, so a free run
            // must open here; at zero there is no earlier run to extend.
            if (first.Value.Kind == BoundaryKind.FreeStart || offset == 0)
                this.boundaries.AddBefore(first, new Boundary() { Offset = offset, Kind = BoundaryKind.FreeStart });

            LinkedListNode<Boundary> current = first;

            while (current != null)
            {
                var next = current.Next;

                if (current.Value.Offset > freeEnd)
                    break;

                // Boundaries inside the span, and one exactly at its end, are dropped so adjacent
                // free runs merge.
                this.boundaries.Remove(current);

                current = next;
            }

            // The space between freeEnd and a following free start stays used and needs its own
            // used start.
            if (current != null && current.Value.Kind == BoundaryKind.FreeStart)
                this.boundaries.AddBefore(current, new Boundary() { Offset = freeEnd, Kind = BoundaryKind.UsedStart });
        }

        internal void MarkUsed(long offset, long length)
        {

            long usedEnd = offset + length;

            var last = this.boundaries.Last;

            long end = last.Value.Offset;

            var usedStart = new Boundary() { Offset = offset, Kind = BoundaryKind.UsedStart };
            var freeStart = new Boundary() { Offset = usedEnd, Kind = BoundaryKind.FreeStart };

            // A gap between End and offset stays covered by the old last free start.
            if (end <= offset)
            {
                if (end < offset)
                {
                    this.boundaries.AddLast(usedStart);
                    this.boundaries.AddLast(freeStart);

                    return;
                }
                else
                {
                    if (last.Previous == null)
                        this.boundaries.AddBefore(last, usedStart);

                    // Moving the tail free start to usedEnd extends the used run ending at End.
                    last.Value = freeStart;
                }

                return;
            }

            var first = FindAtOrAfter(offset);

            // Example: on [Used 0, Free 10, Used 20, Free 30], MarkUsed(12, 3) inserts Used 12
            // here and Free 15 below, giving [Used 0, Free 10, Used 12, Free 15, Used 20, Free
            // 30].
            if (first.Value.Kind == BoundaryKind.UsedStart || offset == 0)
                this.boundaries.AddBefore(first, usedStart);

            LinkedListNode<Boundary> current = first;

            while (current != null)
            {
                LinkedListNode<Boundary> next = current.Next;

                if (current.Value.Offset > usedEnd)
                    break;

                this.boundaries.Remove(current);

                current = next;
            }

            // A following free start already closes the used run; with none left, the run passes
            // End and a tail free start is appended.
            if (current != null)
            {
                if (current.Value.Kind == BoundaryKind.UsedStart)
                    this.boundaries.AddBefore(current, freeStart);
            }
            else
                this.boundaries.AddLast(freeStart);
        }

        /// <summary>
        /// Linear scan; null when every boundary lies before offset.
        /// </summary>
        LinkedListNode<Boundary> FindAtOrAfter(long offset)
        {

            for (LinkedListNode<Boundary> node = this.boundaries.First; node != null; node = node.Next)
                if (node.Value.Offset >= offset)
                    return node;

            return null;
        }

        internal long FindFreeOffset(long size)
        {

            LinkedListNode<Boundary> freeNode = this.boundaries.First;

            // Skips a leading used start so the walk steps through free/used pairs.
            if (freeNode.Value.Kind != BoundaryKind.FreeStart)
                freeNode = freeNode.Next;

            while (true)
            {
                var usedNode = freeNode.Next;
                Boundary free = freeNode.Value;

                // The tail free run has no upper bound, so any size fits.
                if (usedNode == null)
                    return freeNode.Value.Offset;

                if (usedNode.Value.Offset - free.Offset >= size)
                    return free.Offset;

                freeNode = usedNode.Next;
            }
        }

        internal long End { get { return boundaries.Last.Value.Offset; } }

    }
}
