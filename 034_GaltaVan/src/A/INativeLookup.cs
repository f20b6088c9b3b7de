/*
 * COM interface derived only from IUnknown; its method order fixes the vtable slots, so keep it.
 */
using System;
using System.Runtime.InteropServices;

namespace A {
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("9613A0E7-5A68-11d3-8F84-00A0C9B4D50C")]
    internal interface INativeLookup {
        Z Lookup(QueryOption option);
        D GetItem(UInt32 index);
    }
}
