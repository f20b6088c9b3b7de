using System;

namespace d
{
    /// <summary>
    /// Represents a base clas for definning a set of visual properties
    /// </summary>
    public abstract class CanvasAppearance : ICloneable
    {
        private bool isFrozen;
        /// <summary>
        /// Clones
        /// </summary>
        /// <returns>A simple Clone</returns>
        public abstract CanvasAppearance Clone();
       

        /// <summary>
        /// Throws an exception if the instance is frozen.
        /// </summary>
        protected void CheckIfFrozen()
        {
            // Subclass setters call this before assigning, so once an instance is frozen every
            // guarded setter throws.
            if (isFrozen)
                throw new InvalidOperationException("Cannot modify a frozen CanvasAppearance instance");
        }

        /// <summary>
        /// Make the visual properties immutable.
        /// </summary>
        protected virtual void FreezeInternal()
        {
        }

        

        /// <summary>
        /// Gets whether this instance is read-only or modifiable
        /// </summary>
        public bool IsFrozen
        {
            get { return this.isFrozen; }
        }

        /// <summary>
        /// Freezes the instance and sets the its 
        /// <see cref="IsFrozen"/> property to <see langword="true"/>.
        /// </summary>
        /// <returns></returns>
        public CanvasAppearance Freeze()
        {
            // Freezing is one-way and idempotent. FreezeInternal runs only on the first call, so
            // subclasses can freeze nested properties without repeating the work.
            if (!isFrozen)
            {
                isFrozen = true;
                FreezeInternal();
            }
            return this;
        }


        #region ICloneable Members

        object ICloneable.Clone()
        {
            // The explicit interface member forwards to the typed Clone, so both paths produce the
            // same copy.
            return this.Clone();
        }

        #endregion
    }
}
