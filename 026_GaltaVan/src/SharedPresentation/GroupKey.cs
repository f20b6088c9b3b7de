/*
 * An immutable key that pairs a snapshot view mode with a label and compares by value on both
 * fields, so two keys with the same mode and label are equal; ToString returns only the label.
 */
using System;

namespace SharedPresentation {
    internal sealed class GroupKey : IEquatable<GroupKey> {
        internal readonly SnapshotViewMode Source;
        internal readonly String Label;

        internal GroupKey(SnapshotViewMode source, String label) {
            this.Source = source;
            this.Label = label;
        }

        public override String ToString() {
            return this.Label;
        }

        #region IEquatable<GroupKey> Members

        /// <summary>
        /// A null other is never equal, and the label is compared by ordinal string value.
        /// </summary>
        public bool Equals(GroupKey other) {
            return other != null && other.Label == this.Label && other.Source == this.Source;
        }

        #endregion

        public override bool Equals(object obj) {
            return this.Equals(obj as GroupKey);
        }

        public override int GetHashCode() {
            // Adds the label and mode hashes, so any two keys equal under Equals hash alike.
            return this.Label.GetHashCode() + ((object)this.Source).GetHashCode();
        }
    }
}
