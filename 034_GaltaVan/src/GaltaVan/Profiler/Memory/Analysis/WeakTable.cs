using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// A table of values looked up by a small non-negative index (such as a dependency property
    /// index). An index that has not been set gives the default value. When the table is weak, the
    /// values are held through weak references and a collected value reads as the default.
    /// </summary>
    internal class WeakTable<T> where T : class
    {
        private readonly bool m_weak;
        private object[] m_items = new object[16];

        internal WeakTable(bool weak)
        {
            m_weak = weak;
        }

        internal T this[int index]
        {
            get
            {
                if (index < 0 || index >= m_items.Length)
                    return null;

                object item = m_items[index];
                WeakReference weakItem = item as WeakReference;
                return weakItem != null ? (T)weakItem.Target : (T)item;
            }
            set
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException(nameof(index));

                if (index >= m_items.Length)
                    Array.Resize(ref m_items, Math.Max(index + 1, m_items.Length * 2));

                m_items[index] = m_weak && value != null ? new WeakReference(value) : (object)value;
            }
        }
    }
}
