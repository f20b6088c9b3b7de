/*
 * Tree contract giving the root, a node by tree index, and flush.
 */
namespace GaltaVan.Util.Trees {
	public interface ITree {
	
		ITreeNode getRoot();
	
		ITreeNode getChildAt( int treeIndex);
		
		void flush();
	}
} // GaltaVan.Util.Trees
