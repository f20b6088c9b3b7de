using System;
using System.Collections;
using System.Collections.Generic;

namespace GaltaVan.Collections
{
    /// <summary>
    /// Table of objects keyed by int; reading a key that holds nothing gives null.
    /// </summary>
    [Serializable()]
    public class IntHashtable
    {
        private readonly Dictionary<int, object> table = new Dictionary<int, object>();

        public object this[int key]
        {
            get
            {
                object value;
                return table.TryGetValue(key, out value) ? value : null;
            }
            set { table[key] = value; }
        }

        public ICollection Values
        {
            get { return table.Values; }
        }
    }
}
