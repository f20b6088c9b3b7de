using System.Runtime.InteropServices;

namespace A
{
    /// <summary>
    /// The 64-bit native memory region layout that MemoryBasicInformation.CopyFrom reads: base
    /// address, allocation base, allocation protection, region size, state, protection, type.
    /// Sequential layout aligns the 64-bit fields as the native structure does.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct UY
    {
        internal ulong Q;
        internal ulong R;
        internal uint J;
        internal ulong K;
        internal uint W;
        internal uint D;
        internal uint C;
    }
}
