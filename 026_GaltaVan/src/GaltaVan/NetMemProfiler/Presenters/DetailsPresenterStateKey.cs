using System;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Identifies one state of a details presenter in the details history: the title shown for it
    /// and, in derived keys, what is selected.
    /// </summary>
    public abstract class DetailsPresenterStateKey : IEquatable<DetailsPresenterStateKey>
    {
        protected DetailsPresenterStateKey(string name)
        {
            this.Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// True when the key stands for a placeholder view with nothing selected.
        /// </summary>
        public bool IsEmpty { get; protected set; }

        public abstract bool Equals(DetailsPresenterStateKey other);

        public override bool Equals(object obj)
        {
            return this.Equals(obj as DetailsPresenterStateKey);
        }

        public override int GetHashCode()
        {
            return this.Name?.GetHashCode() ?? 0;
        }
    }
}
