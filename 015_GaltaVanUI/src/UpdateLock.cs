/*
 * Counts nested update sections. BeginUpdate raises the counter and returns an UpdateHandle;
 * disposing that handle or calling EndUpdate lowers it, so each section must be closed exactly
 * once. IsUpdating is true while the count is positive.
 */
using System;

namespace GaltaVan.UI {
    public sealed class UpdateLock {
        private int m_updateCount;

        public UpdateLock() {
        }

        public UpdateHandle BeginUpdate() {
            return new UpdateHandle( this );
        }

        public void EndUpdate() {
            DecreaseCounter();
        }

        public bool IsUpdating {
            get {
                return m_updateCount > 0;
            }
        }

        internal void IncreaseCounter() {
            ++m_updateCount;
        }

        internal void DecreaseCounter() {
            --m_updateCount;
        }
    }

    public struct UpdateHandle : IDisposable {
        private UpdateLock m_owner;

        internal UpdateHandle( UpdateLock owner ) {
            m_owner = owner;
            m_owner.IncreaseCounter();
        }

        public void Dispose() {
            m_owner.DecreaseCounter();
        }
    }
}
