/*
 * Wraps a long in a reference type whose equality, hash code and text all follow the wrapped
 * value.
 */
using System;

namespace GaltaVan.Util
{
    public class CLong
    {
        private long val;

        public CLong(long val) 
        {
            this.val = val;
        }

        public long longValue()
        {
            return val;
        }

        public override int GetHashCode()
        {
            // The cast keeps only the low 32 bits, so 1 and 4294967297 share a hash code while
            // Equals still tells them apart.
            return (int)val;
        }
        public override bool Equals(Object obj)
        {
            if (!(obj is CLong))
                return false;
            CLong o = ((CLong)obj);
            return val == o.val;
        }
        public override String ToString()
        {
            return val.ToString();
        }
    }
}
