/*
 * Freezable base for appearance objects. Subclass setters call CheckFrozen, which throws once
 * Freeze has run, and OnFrozen lets subclasses freeze nested appearances. AsFrozen returns an
 * instance that cannot be changed; it clones first, so an unfrozen original stays editable.
 */
using System;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract class CanvasAppearanceBase : ICloneable
    {
        private bool m_frozen;

        protected CanvasAppearanceBase()
        {
        }

        public bool IsFrozen
        {
            get { return m_frozen; }
        }

        public CanvasAppearanceBase AsFrozen()
        {
            if (!this.IsFrozen)
                return this.Clone().Freeze();
            else
                return this;
        }

        /// <summary>
        /// Calling it again does nothing more: OnFrozen runs only on the first call. The flag is
        /// set before OnFrozen runs.
        /// </summary>
        public CanvasAppearanceBase Freeze()
        {
            if (!m_frozen)
            {
                m_frozen = true;
                OnFrozen();
            }

            return this;
        }

        public abstract CanvasAppearanceBase Clone();

        /// <summary>
        /// Throws InvalidOperationException on any change after freezing. No shown code clears the
        /// flag, so an edit requires a Clone.
        /// </summary>
        protected void CheckFrozen()
        {
            if (m_frozen)
                throw new InvalidOperationException("Cannot modify a frozen CanvasAppearance instance");
        }

        protected virtual void OnFrozen()
        {
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
