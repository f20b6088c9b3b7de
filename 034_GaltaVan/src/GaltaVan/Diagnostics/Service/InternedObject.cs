/*
 * Pairs an object with a flag to form a value key whose equality rests on object identity plus the
 * flag.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace GaltaVan.Diagnostics.Service
{
    /// <summary>
    /// Helper class used to manage interning. 
    /// </summary>
    internal struct InternedObject : IEquatable<InternedObject>
    {
        internal readonly object Obj;
        internal readonly bool KindaCaseInsensitive;

        internal InternedObject(object obj, bool kindaCaseInsensitive)
        {
            this.Obj = obj;
            this.KindaCaseInsensitive = kindaCaseInsensitive;
        }
#region Interface implementations
        public bool Equals(InternedObject other)
        {
            // Obj is typed as object, so == compares references, and two equal but distinct
            // strings give false.
            return other.Obj == this.Obj && other.KindaCaseInsensitive == this.KindaCaseInsensitive;
        }
#endregion Interface implementations
#region Overridden methods
        public override bool Equals(object obj)
        {
            // Null and boxed values of any other type give false.
            return obj is InternedObject && this.Equals((InternedObject)obj);
        }

        public override int GetHashCode()
        {
            // A bool hashes to 1 when true and 0 when false, so one object's two flag settings
            // hash one apart.
            return this.Obj.GetHashCode() + this.KindaCaseInsensitive.GetHashCode();
        }
#endregion Overridden methods
    }
}
