namespace GaltaVan.Util.Trees {
	using System;
	using GaltaVan;
	
	/// <summary> Part of the implementation of a workbench tree. This interface
	/// defines a node capable of supporting a tree as using in the 
	/// treeworkbench view.
	/// </summary>
	public interface ITreeNode : IStorable {    
		/// <summary>
		/// Returns the user object this node holds.
		/// </summary>
		object getObject();
		
		/// <summary>
		/// Enumerates only the direct children, in index order; deeper nodes need a walk through
		/// each child's own enumeration.
		/// </summary>
		IEnumeration getChildren();
		
		/// <summary>
		/// Implementations may ignore this call; the simple node leaves its children unchanged.
		/// </summary>
		void  putChildrenEnumeration(IEnumeration enumeration);
		
		/// <summary>
		/// Null for the root and for a node that has already been removed.
		/// </summary>
		ITreeNode getParent();
		
		/// <summary>
		/// Root of the whole tree the node belongs to, for every node in that tree.
		/// </summary>
		ITreeNode getRoot();
		
		/// <summary>
		/// Position of a direct child of this node, matched by reference, or -1 when the node is
		/// not one of its children.
		/// </summary>
		int getIndexOf(ITreeNode node);
		
		/// <summary> Returns the index of the node within the node's parent.
		/// It's often useful to know the node index of a tree
		/// node -- e.g. to set up the selected node in a
		/// jTreeContainer.
		/// </summary>
		int getTreeIndex();
		
		/// <summary> Returns the index of a node within the whole tree.
		/// </summary>
		int getTreeIndexOf(ITreeNode node);
		
		/// <summary> Returns a count of children in this node.
		/// </summary>
		int getNumChildren();
		
		/// <summary> Returns the "ith" child of this node.
		/// </summary>
		ITreeNode getChildAt(int index);
		
		/// <summary> Indicates that the object associated with this node has
		/// changed. Used to keep UI synchronized.
		/// </summary>
		void  changed();
		
		/// <summary> Creates a new child node that will hold the given object instance.
		/// It is important that all node creation take place via a node's
		/// <code>createChild()</code> method. This is how the tree is able to
		/// track node and tree events. Push-down and replace methods do
		/// comply with this requirement -- see "Extending the Interface".
		/// 
		/// </summary>
		/// <param name="object">Reference to the object for this node.
		/// </param>
		/// <returns> New node instance.
		/// </returns>
		ITreeNode createChild(object obj);
		
		/// <summary> Creates a new child node that will hold the given object instance.
		/// It is important that all node creation take place via a node's
		/// <code>createChild()</code> method. This is how the tree is able to
		/// track node and tree events. Push-down and replace methods do
		/// comply with this requirement -- see "Extending the Interface".
		/// 
		/// </summary>
		/// <param name="index">Index position where this node should be inserted.
		/// </param>
		/// <param name="object">Reference to the object for this node.
		/// </param>
		/// <returns> New node instance.
		/// </returns>
		ITreeNode createChildAt(int index, object obj);
		
		/// <summary> Moves this node to a new parent, at a given index. It is important
		/// that all moving of nodes take place via <code>moveTo()</code>, to keep
		/// UI synchronized to the model.
		/// </summary>
		bool moveTo(ITreeNode destParent, int index);
		
		/// <summary> Moves this node to a new parent, appended on the end of the
		/// parent's children.
		/// </summary>
		/// <seealso cref="#moveTo(GaltaVan.Util.ITreeNode,int)">
		/// </seealso>
		bool moveTo(ITreeNode destParent);
		
		/// <summary> Moves this node (without changing its parent node) to a new
		/// index within its parent.
		/// </summary>
		/// <seealso cref="#moveTo(GaltaVan.Util.ITreeNode,int)">
		/// </seealso>
		bool moveTo(int index);
		
		/// <summary> Removes a node. It is important that all node removal take place
		/// via the node's <code>removeNode()</code>, if UI synchronization is
		/// important.
		/// </summary>
		/// <seealso cref="GaltaVan.Util.ITreeNode#moveTo">
		/// </seealso>
		bool removeNode();
	}
}
