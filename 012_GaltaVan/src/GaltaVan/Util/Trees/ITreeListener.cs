/*
 * Listener contract for node creation and change, and for removal or move with the previous
 * parent.
 */
namespace GaltaVan.Util.Trees {
	
	public interface ITreeListener: IEventListener {
		
		void nodeCreated( ITreeNode node);

		void nodeRemoved( ITreeNode node, ITreeNode fromParent);

		void nodeMoved( ITreeNode node, ITreeNode fromParent);

		void nodeChanged( ITreeNode node);
	}
}
