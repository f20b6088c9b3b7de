using System.Runtime.InteropServices;

namespace A
{
    /// <summary>
    /// The 32-bit native memory region layout that MemoryBasicInformation.CopyFrom reads: base
    /// address, allocation base, allocation protection, region size, state, protection, type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct BW
    {
        internal uint Q;
        internal uint R;
        internal uint J;
        internal uint P;
        internal uint K;
        internal uint W;
        internal uint D;
    }
}
