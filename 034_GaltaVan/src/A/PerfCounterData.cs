/*
 * Defines a read-only header that pairs a type code with a data size; both values are fixed by the
 * constructor and can only be read afterwards.
 */
namespace A
{ internal struct PerfCounterDataHeader
    {
        internal const uint NoData = 0x0;
        private readonly uint m_Type;
        private readonly uint m_Size;
        internal PerfCounterDataHeader(uint type, uint dataSize)
        {
            this.m_Type = type;
            this.m_Size = dataSize;
        }
        internal uint Type
        {
            get
            {
                return m_Type;
            }
        }
        internal uint Size
        {
            get
            {
                return m_Size;
            }
        }
    }
}
