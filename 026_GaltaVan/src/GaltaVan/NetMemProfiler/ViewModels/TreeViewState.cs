using System.Collections;
using System.Linq;

using GaltaVan.Collections;

using GaltaVan.Mvvm;
using GaltaVan.ComponentModel;
using GaltaVan.NetMemProfiler.Mvvm;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// Class for managing the state of a TreeView-based user interface.
    /// </summary>
    public class TreeViewState
    {
        private object[] expandedNodes;
        private object[] selectedNodes;
        private object topNode;

        /// <summary>
        /// Null sequences are allowed, and ExpandedNodes and SelectedNodes then return an empty
        /// list instead of null.
        /// </summary>
        public TreeViewState(IEnumerable expandedNodes = null, IEnumerable selectedNodes = null, object topNode = null)
        {
            this.expandedNodes = ArrayUtilities.ToArray<object>(expandedNodes);
            this.selectedNodes = ArrayUtilities.ToArray<object>(selectedNodes);
            this.topNode = topNode;
        }

        /// <summary>
        /// Copies the current nodes into new arrays, so changes to this state's lists later do not
        /// affect the copy. The node objects themselves are shared.
        /// </summary>
        public TreeViewState CreateSnapshot()
        {
            return new TreeViewState(this.ExpandedNodes, this.SelectedNodes, this.TopNode);
        }

        /// <summary>
        /// A list of the expanded node that the viewmodel can use to restore the UI state.
        /// </summary>
        public virtual IList ExpandedNodes { get { return this.expandedNodes ?? GaltaVan.Collections.ArrayUtilities<object>.Empty; } }

        /// <summary>
        /// Like ExpandedNodes, this never returns null.
        /// </summary>
        public virtual IList SelectedNodes { get { return this.selectedNodes ?? GaltaVan.Collections.ArrayUtilities<object>.Empty; } }

        public virtual object TopNode
        {
            get { return this.topNode; }
        }
    }
}
