using System;

namespace GaltaVan.Threading
{
    /// <summary>
    /// Identifies an operation, e.g. a child operation of an OpInfoToken. An OpId created without a
    /// key is only equal to itself; one created with a key equals every OpId with an equal key (and
    /// equal parent).
    /// </summary>
    [Serializable]
    public sealed class OpId : IEquatable<OpId>
    {
        private readonly OpId parent;

        private readonly object key;

        public OpId()
        {
        }

        public OpId(object key)
        {
            this.key = key;
        }

        public OpId(OpId parent, object key)
        {
            this.parent = parent;
            this.key = key;
        }

        public bool Equals(OpId other)
        {
            if (ReferenceEquals(this, other))
                return true;
            if (other == null || this.key == null)
                return false;
            return Equals(this.key, other.key) && Equals(this.parent, other.parent);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as OpId);
        }

        public override int GetHashCode()
        {
            if (this.key == null)
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
            return this.key.GetHashCode() ^ (this.parent != null ? this.parent.GetHashCode() : 0);
        }

        public override string ToString()
        {
            string text = this.key != null ? this.key.ToString() : "#" + GetHashCode();
            return this.parent != null ? this.parent + "/" + text : text;
        }
    }
}
