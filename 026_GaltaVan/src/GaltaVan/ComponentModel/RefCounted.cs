#region Using Directives

using System;
using System.ComponentModel;

#endregion Using Directives

namespace GaltaVan.ComponentModel
{
    /// <summary>
    /// This is a base class that can be used to ensure that the complex components are initialized only once.
    /// and released.
    /// </summary>
    /// <threadsafety instance="true"/>
    /// <remarks>
    /// <para>This base class is an anti-pattern compared to the standard Dispose pattern, in that it calls the
    /// virtual OnReleased (i.e. the Dispose override) when the last reference is released from the object. Hence,
    /// this is class is most suited when the object should be released as soon as possible, ohterwise the 
    /// standard dispose pattern should be used instead.
    /// </para>
    /// </remarks>
    public class RefCounted : IWeakRefCounted
    {
        /// <summary>
        /// A struct held in a field so that Interlocked works on this object's own counter. Copying
        /// it would split the count.
        /// </summary>
        private RefCountImpl refCountImpl;

        /// <summary>
        /// Initializes a new instance of the <see cref="RefCounted"/> class.
        /// </summary>
        public RefCounted()
        {
            // The object starts with one reference held by its creator.
            this.refCountImpl.Init();
        }

        public bool HasReference
        {
            get => this.refCountImpl.HasReference;
        }

        public void AddRef()
        {
            this.refCountImpl.AddRef();
        }

        /// <summary>
        /// Tries to increase the reference count by one. This will fail if the reference
        /// count has already been decreased to zero.
        /// </summary>
        /// <returns>True if the count was increased.</returns>
        public bool TryAddRef()
        {
            return this.refCountImpl.TryAddRef();
        }

        /// <summary>
        /// Decreases the reference count by one. When the reference count reached zero,
        /// this method calls <see cref="OnReleased()"/> and returns true.
        /// </summary>
        /// <returns>True if the reference count was zero after the reference count was decreased.</returns>
        public bool Release()
        {
            // Only the call that takes the count to zero runs OnReleased, so it runs once.
            if (this.refCountImpl.Release())
            {
                this.OnReleased();
                return true;
            }

            return false;
        }

        protected virtual void OnReleased()
        {
        }

        /// <summary>
        /// Dispose drops one reference; it does not free the object unless that was the last one.
        /// </summary>
        void IDisposable.Dispose() => this.Release();
    }

    public class RefCountedObservable : RefCounted, INotifyPropertyChanged
    {
        public RefCountedObservable()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler Released;
        protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string memberName = "")
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(memberName));
        }

        /// <summary>
        /// Subscribers hear of the release after the derived cleanup has run.
        /// </summary>
        protected override void OnReleased()
        {
            base.OnReleased();
            this.Released?.Invoke(this, EventArgs.Empty);
        }
    }
}
