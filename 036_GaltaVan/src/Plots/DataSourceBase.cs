/*
 * Keeps, for a row-based data source, a compact list of the rows whose checked value columns hold
 * no NaN, so callers can walk only defined rows. Subclasses supply the row count, row contents and
 * column kinds. MarkShapeChanged and MarkValuesChanged flag changes and bump version counters, and
 * the rescan is deferred until the outermost BeginUpdate. A value-only change rescans just the
 * rows added since the last pass, while a shape change or a lock transition rescans from row 0.
 */
using System;


using GaltaVan.Util;

namespace Plots {
    public abstract class DataSourceBase {
        #region Private Fields

        /// <summary>
        /// Nesting depth of Lock calls; IsLocked is true while it is above zero.
        /// </summary>
        private int lockCount;
        /// <summary>
        /// Version counters bumped by MarkValuesChanged and MarkShapeChanged; readers can compare
        /// them between calls to detect a change.
        /// </summary>
        private int valueVersion;
        private int shapeVersion;
        /// <summary>
        /// indices[k] is the source row of the k-th kept row; only the first validCount entries are
        /// meaningful, and the array can be longer.
        /// </summary>
        private int[] indices;
        /// <summary>
        /// Scratch row reused by UpdateIndices, sized to the column count on first use.
        /// </summary>
        private SlotList rowBuffer;
        private bool valuesChanged;
        /// <summary>
        /// Source rows already scanned; a value-only rescan resumes from here.
        /// </summary>
        private int processedCount;
        private int validCount;
        /// <summary>
        /// Starts true, so the first BeginUpdate performs a full scan.
        /// </summary>
        private bool shapeChanged = true;
        private int updateDepth;

        #endregion
        #region Public Methods

        public virtual int MapIndex(int i) {
            return indices[i];
        }
        #endregion
        #region Protected Methods

        protected DataSourceBase() {}

        public int GetValidCount() {
            return validCount;
        }

        /// <summary>
        /// Fills v from the source row behind kept position i, but returns false when that row does
        /// not directly follow the previous kept row, even though v is still filled. With indices
        /// [0, 1, 3], i = 2 maps to row 3, which is more than one past row 1, so the call returns
        /// false; i = 0 returns false whenever row 0 itself was skipped.
        /// </summary>
        public bool TryGetRow(int i, SlotList v) {
            if (i < 0 || i >= validCount) {
                throw new IndexOutOfRangeException("Tried to get data at index: " + i);
            }
            int j = indices[i];
            bool result = FillRow(j, v);
            if (i > 0) {
                if (j > indices[i - 1] + 1) {
                    return false;
                }
            } else if (j > 0) {
                return false;
            }

            return result;
        }
        #endregion

        #region Protected Events

        #region ItemsChanged

        protected void MarkShapeChanged() {
            shapeVersion++;
            shapeChanged = true;
        }

        protected void MarkValuesChanged() {
            valueVersion++;
            valuesChanged = true;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Scans rows and drops any row where a column of one of the listed kinds is NaN. With only
        /// values changed, scanning resumes at processedCount and keeps the existing entries; a
        /// shape change resets both counters and scans from row 0.
        /// </summary>
        private void UpdateIndices() {
            // Recalculate the indices of data items that shouldn't be skipped because of undefined values!
            if (!valuesChanged && !shapeChanged) {
                return;
            }

            ColumnKind[] v = GetColumns();

            if (rowBuffer == null) {
                rowBuffer = new SlotList(v.Length);
            }

            int c = CountSource();
            // After a value-only change the array grows to twice the row count, keeping the
            // processed entries; otherwise it is sized exactly to the row count. For example, 6
            // processed rows in an 8-entry array and 10 rows now give a 20-entry array. indices is
            // null only while shapeChanged is set, so the copy branch has an array to copy from.
            if (indices == null || c > indices.Length) {
                if (valuesChanged && !shapeChanged) {
                    int[] newIndexSubset = new int[c * 2];
                    System.Array.Copy(indices, 0, newIndexSubset, 0, processedCount);
                    indices = newIndexSubset;
                } else {
                    indices = new int[c];
                }
            }

            int prevCount = processedCount;
            if (shapeChanged) {
                prevCount = 0;
                validCount = 0;
            }

            for (int i = prevCount; i < c; i++) {
                FillRow(i, rowBuffer);

                bool validIndex = true;
                // Only the listed column kinds are checked; a NaN in any other column leaves the
                // row kept.
                for (int unitIndex = 0; unitIndex < rowBuffer.Slots.Length; ++unitIndex) {
                    if ((v[unitIndex] == ColumnKind.M || v[unitIndex] == ColumnKind.r
                         || v[unitIndex] == ColumnKind.p || v[unitIndex] == ColumnKind.g
                         || v[unitIndex] == ColumnKind.U || v[unitIndex] == ColumnKind.S
                         || v[unitIndex] == ColumnKind.f || v[unitIndex] == ColumnKind.n)
                        && double.IsNaN(rowBuffer.Slots[unitIndex].p)) {
                        // The value is undefined!
                        validIndex = false;
                        break;
                    }
                }

                if (validIndex) {
                    indices[validCount++] = i;
                }
            }

            processedCount = c;
            valuesChanged = false;
            shapeChanged = false;
        }

        /// <summary>
        /// Only the outermost call runs OnBeginUpdate and refreshes the index list, so nested
        /// updates see the indices from the start of the outer one.
        /// </summary>
        public void BeginUpdate() {
            if (updateDepth == 0) {
                OnBeginUpdate();
                UpdateIndices();
            }
            ++updateDepth;
        }

        /// <summary>
        /// Extra unbalanced calls are absorbed: the depth is clamped back to zero without calling
        /// OnEndUpdate again.
        /// </summary>
        public void EndUpdate() {
            --updateDepth;
            if (updateDepth == 0) {
                OnEndUpdate();
            }
            else if (updateDepth < 0) {
                updateDepth = 0;
            }
        }

        /// <summary>
        /// Called when the first call to BeginUpdate() is made
        /// </summary>
        protected virtual void OnBeginUpdate() {}

        /// <summary>
        /// Called when the call to EndUpdate() results in the counter
        /// falling down to zero.
        /// </summary>
        protected virtual void OnEndUpdate() {}
        #endregion
        #endregion
        #region Internal Methods
        public int GetShapeVersion() {
            return shapeVersion;
        }

        public int GetValueVersion() {
            return valueVersion;
        }
        #endregion

        #region Protected Properties

        protected bool IsLocked {
            get { return lockCount > 0; }
        }
        #endregion

        #region Protected Events

        protected virtual void OnChanged(EventArgs arg) {}

        /// <summary>
        /// OnChanged fires only on the transition from unlocked to locked.
        /// </summary>
        public void Lock() {
            ++lockCount;
            // The first Lock forces a full rescan. The final Unlock drops the index array and
            // forces one too, so the array is reallocated and refilled.
            if (lockCount == 1) {
                shapeChanged = true;
                OnChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// OnChanged fires only when the count returns to zero.
        /// </summary>
        public void Unlock() {
            --lockCount;
            if (lockCount == 0) {
                indices = null;
                shapeChanged = true;
                OnChanged(EventArgs.Empty);
            }
        }

        #endregion

        #region Abstract Methods

        public abstract int CountSource();
        public abstract bool FillRow(int index, SlotList values);
        public abstract ColumnKind[] GetColumns();
        #endregion

        /// <summary>
        /// By default no column kind has an absolute time.
        /// </summary>
        public virtual AbsTime GetAbsTime(ColumnKind t) {
            return AbsTime.Undefined;
        }
    }
}
