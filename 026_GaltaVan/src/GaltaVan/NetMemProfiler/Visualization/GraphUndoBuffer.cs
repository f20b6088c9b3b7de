/*
 * Keeps a bounded linear history of revertable graph change sets, with undoIndex as a cursor:
 * entries below it can be undone, and entries at or above it can be redone. Add discards the
 * redoable tail before appending, so making a new change after an undo forfeits redo. Undo and
 * Redo only move the cursor and return the entry, and the caller applies or reverts it. The oldest
 * entries are dropped once the count exceeds MaxEntries.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory.Graph;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaltaVan.NetMemProfiler.Visualization
{
    internal class GraphUndoBuffer<T>
         where T : IEquatable<T>
    {
        int undoIndex;
        private List<RevertableGraphChanges<T>> entries = new List<RevertableGraphChanges<T>>();
        private int maxEntries = 25;

        internal bool CanRedo => this.undoIndex < this.entries.Count;

        internal bool CanUndo => this.undoIndex > 0;

        /// <summary>
        /// The maximum number of entries in the Undo buffer.
        /// </summary>
        internal int MaxEntries
        {
            get =>
                this.maxEntries;
            set
            {
                ArgumentChecker.OutOfRange( value < 1, nameof( value ) );
                this.maxEntries = value;

                this.TrimMaxEntries();
            }
        }

        internal void Add( RevertableGraphChanges<T> entry )
        {
            if( this.undoIndex < this.entries.Count )
            {
                this.entries.RemoveRange( this.undoIndex, this.entries.Count - this.undoIndex );
            }

            this.entries.Add( entry );
            this.undoIndex = this.entries.Count;

            this.TrimMaxEntries();
        }

        internal void Clear()
        {
            this.entries.Clear();
            this.undoIndex = 0;
        }

        internal RevertableGraphChanges<T> Redo()
        {
            if( !this.CanRedo )
                throw new InvalidOperationException( "No entries to redo" );

            var result = this.entries[this.undoIndex];
            this.undoIndex++;
            return result;
        }

        internal RevertableGraphChanges<T> Undo()
        {
            if( !this.CanUndo )
                throw new InvalidOperationException( "No entries to undo" );

            --this.undoIndex;

            var result = this.entries[this.undoIndex];

            return result;
        }

        private void TrimMaxEntries()
        {
            if( this.entries.Count > this.maxEntries )
            {
                // For example, with 26 entries and a maximum of 25, one entry is removed from the
                // front and the cursor shifts down by one, so it still separates the same entries.
                int trimCount = this.entries.Count - this.maxEntries;
                this.entries.RemoveRange( 0, trimCount );
                this.undoIndex -= trimCount;

                // If the cursor drops below zero, all remaining entries are discarded, not just
                // the trimmed ones.
                if ( this.undoIndex < 0)
                {
                    this.Clear();
                }
            }
        }
    }
}
