using System;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// An item stored in a <see cref="CompressedBuffer{T}"/>. Consecutive reports holding equal
    /// items are stored once, so the item must be comparable.
    /// </summary>
    public interface ICompressedItem<T> : IEquatable<T>
    {
    }
}
