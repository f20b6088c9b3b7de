using System;
using System.ComponentModel;

namespace GaltaVan.Util
{
    /// <summary>
	/// Utility class for creating thread-safe event which are cross-AppDomain
	/// calls safe (CrossAppDomainCall safe).
	/// This is done by requiring all events to have a class derived from the EventArgs class to
	/// specify the parameters that should be passed with the event. This effectivly encapsulates all
	/// parameters in a single object that can handle the synchronizing to the thread this object was
	/// listening to it self.
	/// </summary>
    public class EventDispatcher<T> : DelegateDispatcher where T : EventArgs {
		private EventHandlerCollection<T> collection;

		public EventDispatcher() : base(false) {}
		public EventDispatcher(bool allowSynchronous) : base(allowSynchronous) {}

		public EventHandlerCollection<T> Collection {
			get {
				// Creation is lazy and locked, so threads racing here all get the same collection.
				lock( this ) {
					if( collection==null ) collection = CreateCollection();
					return collection;
				}
			}
		}

		protected virtual EventHandlerCollection<T> CreateCollection() {
			return new EventHandlerCollection<T>(this);
		}


		public void Invoke(object sender, T e) {
			// The cast throws InvalidCastException if LocalHandlers holds a delegate of another
			// type.
			EventHandler<T> localHandler = (EventHandler<T>) LocalHandlers;
			if( localHandler!=null)
				localHandler(sender, e);
			if( HasRemoteHandlers ) 
				InvokeRemoteHandlers(new object[] {sender, e});
		}

		protected override IAsyncResult DoBeginInvoke(Delegate d, object[] args, AsyncCallback ac, object state) {
			// args must hold the sender at index 0 and the event args at index 1, in the same
			// order Invoke builds them.
			return ((EventHandler<T>) d).BeginInvoke(args[0], (T)(args[1]), ac, state);
		}

		protected override void DoEndInvoke(Delegate d, IAsyncResult ar) {
			((EventHandler<T>) d).EndInvoke(ar);
		}
	}

	[Serializable()]
    public class EventHandlerCollection<T> : DelegateCollection where T : EventArgs {
		protected internal EventHandlerCollection(EventDispatcher<T> dispatcher) : base(dispatcher) {}

		protected override DelegateCollection.Wrapper CreateWrapper()
		{
			return new EventHandlerCollection<T>.Wrapper();
		}

		public void Add(EventHandler<T> eventHandler) {
			Add(eventHandler, true);
		}

		public void Add(EventHandler<T> eventHandler, ISynchronizeInvoke syncInvoke) {
			Add(eventHandler, syncInvoke, true);
		}

		public void AddMainThread(EventHandler<T> eventHandler) {
			AddMainThread(eventHandler, true);
		}


		public void Remove(EventHandler<T> eventHandler) {
			base.Remove(eventHandler);
		}

		private sealed class Wrapper : DelegateCollection.Wrapper {
			internal Wrapper() {
				InternalHandler = new EventHandler<T>(InternalEventInvoked);
			}

			public void InternalEventInvoked(object source, T e) {
				// When the target needs marshalling, InternalHandler is sent again on the target
				// thread, where InvokeRequired is false and DestHandler is called.
				if(SyncInvoke!=null && SyncInvoke.InvokeRequired) {
					if(Asynchronous) 
						SyncInvoke.BeginInvoke(InternalHandler, new object[] {source, e});
					else
						SyncInvoke.Invoke(InternalHandler, new object[] {source, e});
				} else {
					EventHandler<T> handler = (EventHandler<T>) DestHandler;
					if(handler!=null)
						handler(source, e);
				}
			}
		}
	}
 }
