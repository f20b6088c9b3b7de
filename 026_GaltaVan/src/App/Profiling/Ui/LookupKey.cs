/*
 * Immutable key that pairs a SummaryOwner with text, with value equality so both parts together
 * can key a dictionary or set.
 */
using System;

namespace App.Profiling.Ui {
    internal sealed class LookupKey : IEquatable<LookupKey> {

        internal readonly SummaryOwner Owner;

        internal readonly string Text;

        internal LookupKey(SummaryOwner owner, string text) {
            this.Owner = owner;
            this.Text = text;
        }

        public override string ToString() {
            return this.Text;
        }

        public bool Equals(LookupKey other) {
            return other != null && other.Text == this.Text && other.Owner == this.Owner;
        }

        public override bool Equals(object obj) {
            return this.Equals(obj as LookupKey);
        }

        public override int GetHashCode() {
            // Summing both hashes keeps equal keys hashing equal; a null Text or Owner throws
            // here, although Equals accepts them.
            return this.Text.GetHashCode() + this.Owner.GetHashCode();
        }
    }
}
