/*
 * Pairs a display string with a MergedTextType tag. Equality and hashing use both parts, while
 * ordering and ToString use only the text.
 */
using System;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class MergedText : IEquatable<MergedText>, IComparable<MergedText>, IComparable
    {
        internal readonly MergedTextType m_type;
        internal readonly string m_text;

        internal MergedText(MergedTextType type, string text)
        {
            this.m_type = type;
            this.m_text = text;
        }

        public override string ToString()
        {
            return this.m_text;
        }

        public bool Equals(MergedText other)
        {
            return other != null && other.m_text == this.m_text && other.m_type == this.m_type;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as MergedText);
        }

        public override int GetHashCode()
        {
            // Adds the two hashes. Equal instances match on both parts, so their hashes always
            // agree.
            return this.m_text.GetHashCode() + this.m_type.GetHashCode();
        }

        public int CompareTo(MergedText other)
        {
            // Ordering ignores the type, so two unequal instances can still compare as 0. A null
            // other throws, because its text is read.
            return this.m_text.CompareTo(other.m_text);
        }

        int IComparable.CompareTo(object obj)
        {
            // A non-MergedText argument makes the cast throw InvalidCastException.
            return this.CompareTo((MergedText)obj);
        }
    }
}
