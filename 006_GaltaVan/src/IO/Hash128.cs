using System;

namespace GaltaVan.IO
{
    /// <summary>
    /// A 128-bit hash code, as built by <see cref="HashBuilder"/>.
    /// </summary>
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        private readonly ulong value1;
        private readonly ulong value2;

        public Hash128(ulong value1, ulong value2)
        {
            this.value1 = value1;
            this.value2 = value2;
        }

        public ulong Value1
        {
            get { return value1; }
        }

        public ulong Value2
        {
            get { return value2; }
        }

        public bool Equals(Hash128 other)
        {
            return value1 == other.value1 && value2 == other.value2;
        }

        public override bool Equals(object obj)
        {
            return obj is Hash128 && Equals((Hash128)obj);
        }

        public override int GetHashCode()
        {
            return (int)value1 ^ (int)(value1 >> 32) ^ (int)value2 ^ (int)(value2 >> 32);
        }

        public static bool operator ==(Hash128 x, Hash128 y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(Hash128 x, Hash128 y)
        {
            return !x.Equals(y);
        }

        public override string ToString()
        {
            return value1.ToString("x16") + value2.ToString("x16");
        }
    }
}
