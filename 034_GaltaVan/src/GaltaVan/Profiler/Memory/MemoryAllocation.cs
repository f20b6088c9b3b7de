/*
 * Records one memory range of a profiled process: its share and type, a start address and size, an
 * attached object and a shared-resource flag, all fixed at construction. The attached object is
 * untyped. Three properties read it as a name string, an UnmanagedResource or a boxed managed
 * thread id, and each returns null or 0 when the object is of another type. EndAddress is computed
 * rather than stored, and the debugger display shows share, type, range and size on one line.
 */
using System.Diagnostics;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.Memory
{
    [DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
    internal sealed class MemoryAllocation
    {
        private MemoryType _type;
        private MemoryShare _share;
        private ulong _address;
        private ulong _size;
        private object _obj;
        private bool _sharedResource;

        internal MemoryAllocation(MemoryShare share, MemoryType memoryType,
            ulong address, ulong size, object obj, bool sharedResource)
        {
            // Both pinned types call Debug.BreakFunc before any field is set; the object is still
            // built normally afterwards.
            if (memoryType == MemoryType.PinnedReachable
                || memoryType == MemoryType.PinnedUnreachable)
            {
                GaltaVan.Diagnostics.Debug.BreakFunc();
            }

            _share = share;
            _type = memoryType;
            _address = address;
            _size = size;
            _obj = obj;
            _sharedResource = sharedResource;
        }

        internal MemoryShare Share
        {
            get { return _share; }
        }

        internal MemoryType Type
        {
            get { return _type; }
        }

        internal ulong Address
        {
            get { return _address; }
        }

        internal ulong EndAddress
        {
            // The end is exclusive: address 0x1000 with size 0x200 gives 0x1200, the first byte
            // past the range.
            get { return _address + _size; }
        }

        internal ulong Size
        {
            get { return _size; }
        }

        internal object Object
        {
            get { return _obj; }
        }

        internal string ObjectName
        {
            get { return _obj as string; }
        }

        internal UnmanagedResource ObjectToManage
        {
            get { return _obj as UnmanagedResource; }
        }

        internal int ManagedThreadId {
            get
            {
                // Only a boxed int counts here; a uint or long stored as the object also yields 0.
                if (_obj is int)
                    return (int)_obj;
                return 0;
            }
        }

        internal bool SharedResource
        {
            get { return _sharedResource; }
        }

        private string GetDebuggerDisplay()
        {
            return string.Format("{0} {1}: {2}-{3} ({4})", _share, _type, this.Address, this.EndAddress, this.Size);
        }
    }
}
