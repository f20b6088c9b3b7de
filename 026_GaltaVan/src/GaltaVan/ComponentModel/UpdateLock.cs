/*
 * Counts nested update scopes; IsUpdating stays true while any scope is open. BeginUpdate raises
 * the count through the UpdateHandle it returns, and the count is lowered by disposing that handle
 * or by calling EndUpdate.
 */
using System;

namespace GaltaVan.ComponentModel
{
    /// <summary>
    /// Used to temporarilly deactivate property changed notifications.
    /// </summary>
    public sealed class UpdateLock
    {
        public UpdateLock()
        {
        }

        public UpdateHandle BeginUpdate()
        {
            return new UpdateHandle(this);
        }

        /// <summary>
        /// Lowers the same counter that disposing an UpdateHandle lowers. Each BeginUpdate should
        /// be closed by one of the two, not both, or the count ends up below zero.
        /// </summary>
        public void EndUpdate()
        {
            this.DecreaseCounter();
        }

        public bool IsUpdating
        {
            get { return this.m_updateCount > 0; }
        }

        internal void IncreaseCounter() => this.m_updateCount++;

        internal void DecreaseCounter() => this.m_updateCount--;

        private int m_updateCount;
    }

    /// <summary>
    /// A struct, so copies share one owner: disposing two copies of the same handle lowers the
    /// count twice.
    /// </summary>
    public struct UpdateHandle : IDisposable
    {
        internal UpdateHandle(UpdateLock owner)
        {
            this.m_owner = owner;
            this.m_owner.IncreaseCounter();
        }

        public void Dispose()
        {
            this.m_owner.DecreaseCounter();
        }

        private UpdateLock m_owner;
    }
}
