/*
 * A serializable list of integers; each constructor passes straight to the matching List<int>
 * constructor.
 */
using System;
using System.Collections.Generic;

namespace GaltaVan.Collections
{
    [Serializable()]
    public class IntVector : List<int>
    {
        public IntVector() : base() { }

        public IntVector(int capacity) : base(capacity) { }

        public IntVector(IEnumerable<int> collection) : base(collection) { }
    }
}
