/*
 * Holds the observable state of a reference tree view over nodes of type TNode: the top node, the
 * root list, the expanded nodes, a saved tree view state and the selected node. The class does no
 * tree work itself; other code assigns these values and reads them back. Each setter stores the
 * value and raises a change notification only when the new value differs from the stored one.
 */
using DevExpress.Mvvm.POCO;
using System.Collections;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.ViewModels
{
    public class RefsViewModel<TNode> : GaltaVan.NetMemProfiler.ViewModels.ProfilerViewModelBase
        where TNode : NetMemProfiler.ViewModels.RefsNodeBase<TNode>
    {
        private TNode topNode;

        /// <summary>
        /// Starts as the shared empty collection rather than null, so readers of RootNodes get an
        /// empty list until roots are assigned.
        /// </summary>
        private IList<TNode> rootNodes = GaltaVan.Collections.ArrayUtilities<TNode>.EmptyCollection;
        private TNode selectedNode;

        /// <summary>
        /// A non-generic list that stays null until something assigns it.
        /// </summary>
        private IList expandedNodes;

        private NetMemProfiler.ViewModels.TreeViewState viewState;

        public RefsViewModel() : base()
        {
        }

        public TNode TopNode
        {
            get => this.topNode;

            set
            {
                // Assigning the same instance again does not raise a notification, so bound views
                // do not refresh needlessly.
                if (this.topNode != value)
                {
                    this.topNode = value;
                    this.RaisePropertyChanged(nameof(this.TopNode));
                }
            }
        }

        public IList<TNode> RootNodes
        {
            get => this.rootNodes;
            set
            {
                if (this.rootNodes != value)
                {
                    this.rootNodes = value;
                    this.RaisePropertyChanged(nameof(this.RootNodes));
                }
            }
        }

        public IList ExpandedNodes
        {
            get => this.expandedNodes;
            set
            {
                if (this.expandedNodes != value)
                {
                    this.expandedNodes = value;
                    this.RaisePropertyChanged(nameof(this.ExpandedNodes));
                }
            }
        }

        public NetMemProfiler.ViewModels.TreeViewState ViewState
        {
            get => this.viewState;
            set
            {
                if (this.viewState != value)
                {
                    this.viewState = value;
                    this.RaisePropertyChanged(nameof(this.ViewState));
                }
            }
        }

        public TNode SelectedNode
        {
            get => this.selectedNode;
            set
            {
                if (this.selectedNode != value)
                {
                    this.selectedNode = value;
                    this.RaisePropertyChanged(nameof(this.SelectedNode));
                }
            }
        }
    }
}
