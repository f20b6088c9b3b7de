namespace GaltaVan.Util.Trees {
	/// <summary>
	/// A node wraps one object and knows its parent, its root and its children.
	/// </summary>
	public interface ITreeNode {
		
		/// <returns> the object associated with this node
		/// </returns>
		object getObject();

		/// <returns> The list of all children of this object as a GaltaVan.Util.IEnumeration
		/// </returns>
		IEnumeration getChildren();

		/// <summary>adds an enumeration of children to this node</summary>
		/// <param name="enumeration">enumerationof children of this node
		/// </param>
		void putChildrenEnumeration( IEnumeration enumeration);

		/// <returns>
		/// the node object that is the parent to this node
		/// returns null if the object is the root node.
		/// </returns>
		ITreeNode getParent();

		/// <returns>
		///   the root of this node if it has one, else returns itself.
		/// </returns>
		ITreeNode getRoot();

		/// <returns>
		///  the number of nodes from root to here
		/// </returns>
		int getIndex(); 
		
		/// <returns>
		///  the number of nodes from root to here ( -1 if node wasn't found)
		/// </returns>
		int getIndexOf( ITreeNode node); 

		/// <returns>
		///  the mapped tree index for this node
		/// </returns>
		int getTreeIndex(); 

		/// <returns>
		///  the mapped tree index for given node ( -1 if node wasn't found)
		/// </returns>
		int getTreeIndexOf( ITreeNode node); 

		/// <returns>
		///  the number of children under this node
		/// </returns>
		int getNumChildren(); 

		/// <returns>
		///  the node at the given tree index.
		/// </returns>
		ITreeNode getChildAt( int index);

		/// <summary>
		/// informs the tree that this node has changed possibly causing
		/// the view of the node to change.
		/// </summary>
		void changed();

		/// <param name="_object">
		///  the object to be wrapped by this node
		/// </param>
		/// <returns>
		///  the created node with the given object and appends it to 
		///  the end of this node
		/// </returns>
		ITreeNode createChild( object _object);
		
		/// <param name="index">
		///  the index at which to create the node
		/// </param>
		/// <param name="_object">
		///  the object to be wrapped by this node
		/// </param>
		/// <returns>
		///  the created node with the given object at the given index
		/// </returns>
		ITreeNode createChildAt( int index, object _object);

		/// <param name="destParent">
		///  the parent to move to.
		/// </param>
		/// <param name="index">
		///  the index at which in the destination to move this node
		/// </param>
		/// <returns>
		///  <item>true</item>if move occured
		///  <item>false</item>if the operation wasn't performed
		/// </returns>
		bool moveTo( ITreeNode destParent, int index); 

		/// <param name="destParent">
		///  the parent to move to or the node to move the parent to
		/// </param>
		/// <returns>
		///  <item>true</item>if move occured
		///  <item>false</item>if the operation wasn't performed
		/// </returns>
		bool moveTo( ITreeNode destParent); 

		/// <param name="index">
		///  the index at which in the destination to move this node
		/// </param>
		/// <returns>
		///  <item>true</item>if move occured
		///  <item>false</item>if the operation wasn't performed
		/// </returns>
		bool moveTo( int index); 

		/// <returns>
		///  <item>true</item>if node is removed
		///  <item>false</item>if the operation wasn't performed
		/// </returns>
		bool removeNode(); 

	} // ITreeNode
}
