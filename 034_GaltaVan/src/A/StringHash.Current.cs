namespace A
{
    // https://tools.ietf.org/html/draft-eastlake-fnv-06

    internal sealed class StringHash
    {
        // FNV1a hash. A non-crypto hash that is widely used because it is fast and has a low collision rate

        //      hash = offset_basis
        //      for each byte_of_data to be hashed do
        //          hash = hash xor byte_of_data
        //          hash = hash * FNV_prime
        //      return hash

        // offset_basis = 2166136261
        // FNV_prime = 16777619

        internal static uint Compute(string s)
        {
            // Overflow in the multiply is intended and wraps modulo 2^32, so unchecked keeps a
            // checked build from throwing.
            unchecked
            {
                uint hashcode = 0;
                // Null gives 0, while an empty string gives the offset basis, so the two hash
                // differently.
                if (s != null)
                {
                    hashcode = 2166136261;
                    for (int i = 0; i < s.Length; i++)
                    {
                        // Each UTF-16 char is mixed in as one 16-bit value, not split into bytes.
                        hashcode = ((uint)s[i] ^ hashcode) * 16777619;
                    }
                }
                return hashcode;
            }
        }
    }
}
