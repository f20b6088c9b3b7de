using System;

namespace GaltaVan.IO
{
    /// <summary>
    /// Builds a 128-bit hash code from appended values: two 64-bit FNV-1a streams over the bytes
    /// of each value, started from different seeds.
    /// </summary>
    public class HashBuilder
    {
        private const ulong Prime = 1099511628211UL;
        private const ulong Offset = 14695981039346656037UL;

        private readonly ulong seed;
        private ulong h1;
        private ulong h2;

        public HashBuilder(long seed)
        {
            this.seed = (ulong)seed;
            Clear();
        }

        public HashBuilder(ulong seed)
            : this((long)seed)
        {
        }

        public void Clear()
        {
            h1 = Offset ^ seed;
            h2 = ~Offset ^ (seed * Prime);
        }

        private void AppendByte(byte b)
        {
            h1 = (h1 ^ b) * Prime;
            h2 = (h2 ^ (byte)(b + 0x5b)) * 0x100000001b3UL;
            h2 = (h2 << 7) | (h2 >> 57);
        }

        public void Append(ulong value)
        {
            for (int i = 0; i < 8; i++)
            {
                AppendByte((byte)value);
                value >>= 8;
            }
        }

        public void Append(long value)
        {
            Append((ulong)value);
        }

        public void Append(uint value)
        {
            for (int i = 0; i < 4; i++)
            {
                AppendByte((byte)value);
                value >>= 8;
            }
        }

        public void Append(int value)
        {
            Append((uint)value);
        }

        public void Append(byte value)
        {
            AppendByte(value);
        }

        public void Append(byte[] buffer)
        {
            Append(buffer, 0, buffer.Length);
        }

        public void Append(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            if (offset < 0 || count < 0 || offset + count > buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(count));
            for (int i = offset; i < offset + count; i++)
                AppendByte(buffer[i]);
        }

        public Hash128 GetHash128Code()
        {
            // Final avalanche so that values differing in the last byte still spread over all bits.
            ulong a = h1 ^ (h2 >> 29);
            ulong b = h2 ^ (h1 << 17);
            a = (a ^ (a >> 33)) * 0xff51afd7ed558ccdUL;
            b = (b ^ (b >> 33)) * 0xc4ceb9fe1a85ec53UL;
            return new Hash128(a ^ (a >> 33), b ^ (b >> 33));
        }
    }
}
