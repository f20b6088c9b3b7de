using System.Collections.Generic;

namespace GaltaVan.Collections
{
    /// <summary>
    /// A stack kept as a list: items are added on top (at the end) and read by index or enumerated
    /// from the bottom (the first item added).
    /// </summary>
    public class ListStack<T> : List<T>
    {
    }
}
