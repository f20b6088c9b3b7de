using System;

namespace GaltaVan.Util
{
    /// <summary>
    /// Event data carrying a single AbsTime, fixed at construction.
    /// </summary>
    [Serializable()]
    public class AbsTimeEventArgs : EventArgs
    {
		#region Data Fields

		AbsTime time;

		#endregion

		#region Constructor

		/// <summary>
		/// Creates a new AbsTimeEventArgs
		/// </summary>
		/// <param name="absTime">The time</param>
		public AbsTimeEventArgs(AbsTime absTime)
		{
			this.time = absTime;
		}

		#endregion
		#region Public Properties

		/// <summary>
		/// Event Time.
		/// </summary>
		public AbsTime Time
		{
			get { return this.time; }
		}

		#endregion
    }

	/// <summary>
	/// Thread-safe DelegateCollection for AbsTimeEventHandler.
	/// </summary>
	[Serializable()]
	public sealed class AbsTimeEventHandlerCollection : EventHandlerCollection<AbsTimeEventArgs>
	{
		internal AbsTimeEventHandlerCollection(AbsTimeEventDispatcher combiner)
			: base(combiner)
		{ }

		/// <summary>
		/// Adds a delegate to the collection.
		/// </summary>
		/// <param name="d">Delegate to add.</param>
		public void AddHandler(AbsTimeEventHandler d)
		{
			this.Add(new EventHandler<AbsTimeEventArgs>(d), true);
		}

		public void AddHandlerChecked(AbsTimeEventHandler d)
		{
			this.Remove(new EventHandler<AbsTimeEventArgs>(d));
		}

		/// <summary>
		/// Remove all delegates of the specified type from the collection.
		/// </summary>
		/// <param name="d">Delegate object specifying delegates to remove.</param>
		public void RemoveHandler(AbsTimeEventHandler d)
		{
			base.Remove(new EventHandler<AbsTimeEventArgs>(d));
		}

		/// <inheritdoc />
		protected sealed override Wrapper CreateWrapper()
		{
			return new AbsTimeEventWrapper();
		}

		/// <summary>
		/// Typed wrapper implementation.
		/// </summary>
		sealed class AbsTimeEventWrapper : Wrapper
		{
			/// <summary>
			/// Creates a new wrapper.
			/// </summary>
			internal AbsTimeEventWrapper()
			{
				InternalHandler = new EventHandler<AbsTimeEventArgs>(Dispatch);
			}

			/// <summary>
			/// Fully typed method invocation.
			/// </summary>
			public void Dispatch(object sender, AbsTimeEventArgs e)
			{
				// When the target needs marshalling, the encapsulating delegate is re-posted so
				// Dispatch runs again on the target's thread, where it takes the else branch.
				if ((SyncInvoke != null) && SyncInvoke.InvokeRequired)
				{
					// BeginInvoke returns without waiting for the handler, while Invoke blocks the
					// raising thread until the handler finishes.
					if (Asynchronous)
						SyncInvoke.BeginInvoke(InternalHandler, new object[] { sender, e });
					else
						SyncInvoke.Invoke(InternalHandler, new object[] { sender, e });
				}
				else
				{
					// A null cached delegate means no handler is attached, so the event is
					// dropped.
					EventHandler<AbsTimeEventArgs> d = (EventHandler<AbsTimeEventArgs>)DestHandler;
					if (d != null)
						d(sender, e);
				}
			}
		}
	}
}
