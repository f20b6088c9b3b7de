/*
 * Source of raw bytes, per-id Int32 values, the set of ids, and an id-based string resolver.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace A {
    internal interface INativeDataSource {
        byte[] GetData();
        Int32 GetValue(UInt32 id);
        ICollection<UInt32> GetIds();
        int Resolve(UInt32 id, string first, string second, out string result);
    }
}
