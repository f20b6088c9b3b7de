/*
 * Holds a target of type T without keeping it from garbage collection, forwarding each member to a
 * wrapped WeakReference and casting reads to T.
 */
using System;

namespace GaltaVan.Util
{
    public class GenWeakReference<T>
    {
        private readonly WeakReference m_weakRef;

        public GenWeakReference(T target)
        {
            m_weakRef = new WeakReference(target);
        }

        public GenWeakReference(T target, bool trackResurrection)
        {
            m_weakRef = new WeakReference(target, trackResurrection);
        }

        public bool IsAlive
        {
            get { return m_weakRef.IsAlive; }
        }

        public T Target
        {
            // After collection the underlying Target is null, which this cast returns as null for
            // a reference type T but cannot turn into a value-type T.
            get { return (T)m_weakRef.Target; }
            set { m_weakRef.Target = value; }
        }

        public bool TrackResurrection
        {
            get { return m_weakRef.TrackResurrection; }
        }
    }    
}
