/*
 * Generic collection of storable items that can be assigned from another storage or cloned;
 * Changed reports edits, and SuspendChange and ResumeChange form a pair around them.
 */
using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler
{
    public interface ISessionStorage<TStorable> where TStorable : ISessionStorableItem
    {
        void Assign(ISessionStorage<TStorable> other);

        ISessionStorage<TStorable> Clone();

        event EventHandler Changed;

        void SuspendChange();

        void ResumeChange();

        ICollection<TStorable> Collection { get; }
    }
}
