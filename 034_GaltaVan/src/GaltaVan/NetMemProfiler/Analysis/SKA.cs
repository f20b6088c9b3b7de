/*
 * Pairs an object reference with a flag as a struct key; two keys are equal only for the same
 * reference and flag.
 */
using System;

namespace GaltaVan.NetMemProfiler.Analysis
{
    struct SKA:IEquatable<SKA>
    {
        internal readonly object Obj;
        internal readonly bool IsMale;

        internal SKA(object obj, bool isMale)
        {
            this.Obj = obj;
            this.IsMale = isMale;
        }

        public bool Equals(SKA other)
        {
            // == on object compares references, not overridden Equals.
            return other.Obj==this.Obj && other.IsMale==this.IsMale;
        }

        public override bool Equals(object obj)
        {            
            return obj is SKA && Equals((SKA)obj);
        }

        public override int GetHashCode()
        {
            // Throws if Obj is null.
            return this.Obj.GetHashCode() + this.IsMale.GetHashCode();
        }
    }
}
