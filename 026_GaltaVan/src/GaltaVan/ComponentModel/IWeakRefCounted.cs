using System;

namespace GaltaVan.ComponentModel
{
    /// <summary>
    /// A reference counted object that may be held weakly: a new reference is taken only while
    /// the object still has one.
    /// </summary>
    public interface IWeakRefCounted : IRefCounted, IDisposable
    {
        bool HasReference { get; }

        bool TryAddRef();
    }
}
