/*
 * Mutable holder for one region of a process's virtual memory. BitSizeHelperProxy.VirtualQueryEx
 * fills it field by field, or CopyFrom copies it from a BW or UY value. The two overloads map
 * differently named source fields onto the same seven fields, so each overload must be kept in
 * step with its own source type.
 */
using System;

namespace A
{
    internal class MemoryBasicInformation
    {
        internal ulong BaseAddress;
        internal ulong AllocationBase;
        internal uint AllocationProtect;
        internal ulong RegionSize;
        internal uint State;
        internal uint Protect;
        internal uint Type;

        public MemoryBasicInformation()
        {
        }

        internal void CopyFrom(BW info)
        {
            this.BaseAddress = info.Q;
            this.AllocationBase = info.R;
            this.AllocationProtect = info.J;
            this.RegionSize = info.P;
            this.State = info.K;
            this.Protect = info.W;
            this.Type = info.D;
        }

        internal void CopyFrom(UY info)
        {
            this.BaseAddress = info.Q;
            this.AllocationBase = info.R;
            this.AllocationProtect = info.J;
            this.RegionSize = info.K;
            this.State = info.W;
            this.Protect = info.D;
            this.Type = info.C;
        }
    }
}
