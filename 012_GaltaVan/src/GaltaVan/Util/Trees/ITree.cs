/*
 * Declares a tree with a root, indexed child lookup and flush, plus an abstract base that delivers
 * TreeEvents to ITreeListeners through EventMulticaster.
 */
using System;
using GaltaVan.Util.Event;

namespace GaltaVan.Util.Trees
{
	public interface ITree {
		ITreeNode getRoot();
		ITreeNode getChildAt(int treeIndex);
		void flush();
	}

	/// <summary>
	/// A tree that multicasts its node events to the registered tree listeners.
	/// </summary>
	abstract public class MulticastingTree : EventMulticaster, ITree {
		abstract public ITreeNode getRoot();
		abstract public ITreeNode getChildAt(int treeIndex);
		abstract public void flush();

		protected override object callListener(IEventListener listener, Object _object) {
			ITreeListener treeListener = (ITreeListener)listener;
			TreeEvent treeEvent = (TreeEvent)_object;
			
			// idEvent selects the callback: 0 created, 1 changed, 2 moved, 3 removed, with the
			// last two also passing parentNode. Any other id calls nothing.
			switch (treeEvent.idEvent) {
				case 0 :
					treeListener.nodeCreated(treeEvent.node);
					break;
				case 1 :
					treeListener.nodeChanged(treeEvent.node);
					break;
				case 2 :
					treeListener.nodeMoved(treeEvent.node, treeEvent.parentNode);
					break;
				case 3 :
					treeListener.nodeRemoved(treeEvent.node, treeEvent.parentNode);
					break;
			}
			return null;
		}
	}
}
