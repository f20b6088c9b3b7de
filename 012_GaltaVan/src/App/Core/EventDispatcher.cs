namespace App.Core{
using System;
using GaltaVan.Util;

/// <summary>
/// Dispatches EventHandler events to the registered listeners.
/// </summary>
public sealed class EventDispatcher : DelegateDispatcher {

	/// <summary>
	/// The list of event listeners for this component
	/// </summary>
    private EventHandlerCollection wrappers;

	public EventDispatcher()
		:base(false) {	
	}


    public EventDispatcher(bool useWrappers)
		:base(useWrappers) {
	}

	/// <summary>
	/// Retrieves the list of event listeners for this component
	/// </summary>
	public EventHandlerCollection Handlers {
		get {
            // Lazily created under the instance lock so concurrent first calls share one
            // collection.
            lock (this) {
                if (wrappers == null)
                    wrappers = new EventHandlerCollection(this);

                return wrappers;
            }
		}
	}

	/// <summary>
	/// Performs the dispatch. 
	/// </summary>
	public void Raise(object sender, EventArgs e) {
        // Read into a local once, so a handler removed during the call cannot turn it null before
        // the invoke.
        EventHandler regDelegateHandler = (EventHandler)F;
        if (regDelegateHandler != null) {
            regDelegateHandler(sender, e);
        }

        // Direct handlers always run first, synchronously; the second stage only runs when d is
        // set.
        if (d) {
            z(new object[] { sender, e });
        }
    }

 	/// <summary>
	/// Begins an async-call to a delegate, cast to the
	/// appropriate type.
	/// </summary>
	protected override IAsyncResult BeginDelegateInvoke(Delegate d, object[] args, AsyncCallback cb, object state) {
		// Arguments arrive as sender at 0 and EventArgs at 1, matching the array built in Raise.
		return ((EventHandler)d).BeginInvoke((object)args[0] ,(EventArgs)args[1] , cb, state);
	}

	/// <summary>
	/// Performs the ending-phase of an async-call to a delegate, cast to the
	/// appropriate type.
	/// </summary>
	protected override void EndDelegateInvoke(Delegate d, IAsyncResult iar)
	{
		((EventHandler)d).EndInvoke(iar);
	}
		
	
}
}
