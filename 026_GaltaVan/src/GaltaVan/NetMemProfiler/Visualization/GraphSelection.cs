using System.Collections.Generic;
using System.Linq;

using GaltaVan.Collections;
using GaltaVan.Profiler.Memory.Graph;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// An immutable implementation of a selection of one or more nodes in a <see cref="YGraphControl"/>.
    /// </summary>
    public class GraphSelection
    {
        private readonly HashSet<GraphNodeId> primary;
        private readonly HashSet<GraphNodeId> secondary;

        /// <summary>
        /// Gets an empty <see cref="GraphSelection"/>.
        /// </summary>
        public static readonly GraphSelection Empty = new GraphSelection();

        /// <summary>
        /// Creates empty, writable sets that the public constructor fills before the instance is
        /// handed out. Alignment keeps its default value.
        /// </summary>
        internal GraphSelection()
        {
            this.primary = new HashSet<GraphNodeId>();
            this.secondary = new HashSet<GraphNodeId>();
        }

        /// <summary>
        /// Takes ownership of the given sets without copying them, so callers must pass sets that
        /// nothing else will modify afterwards.
        /// </summary>
        private GraphSelection(HashSet<GraphNodeId> selection, HashSet<GraphNodeId> secondarySelection,
            BoundsAlignment alignment)
        {
            this.primary = selection;
            this.secondary = secondarySelection;
            this.Alignment = alignment;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphSelection"/> class..
        /// </summary>
        /// <param name="selection">The selection.</param>
        /// <param name="alignment">The bounds alignment.</param>
        public GraphSelection(IEnumerable<GraphNodeId> selection, BoundsAlignment alignment = BoundsAlignment.None)
            : this(selection, null, alignment)
        {
            // Do nothing else.
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphSelection"/> class..
        /// </summary>
        /// <param name="selection">The selection.</param>
        /// <param name="secondarySelection">The secondary selection.</param>
        /// <param name="alignment">The bounds alignment.</param>
        public GraphSelection(IEnumerable<GraphNodeId> selection, IEnumerable<GraphNodeId> secondarySelection, BoundsAlignment alignment = BoundsAlignment.None)
            : this()
        {
            // A null primary or secondary sequence is treated as empty. Duplicates in either
            // sequence are collapsed by the set.
            if (selection != null)
            {
                foreach (GraphNodeId id in selection)
                {
                    this.primary.Add(id);
                }
            }

            // A node may be in both primary and secondary at once; nothing here keeps the two sets
            // disjoint.
            if (secondarySelection != null)
            {
                foreach (GraphNodeId id in secondarySelection)
                {
                    this.secondary.Add(id);
                }
            }

            this.Alignment = alignment;
        }

        /// <summary>
        /// Gets how the selection is aligned (centered) in the graph.
        /// </summary>
        public BoundsAlignment Alignment { get; }

        /// <summary>
        /// Gets a value indicating whether the selection is non-empty.
        /// </summary>
        public bool HasSelection => this.primary.Count > 0 || this.secondary.Count > 0;

        /// <summary>
        /// Gets a read-only view of the primary selection.
        /// </summary>
        /// <value>
        /// A read-only view of the primary selection.
        /// </value>
        public ReadOnlyCollectionAdapter<GraphNodeId> Primary
        {
            get
            {
                // Wraps the live set rather than a copy, so each call allocates only the adapter.
                return new ReadOnlyCollectionAdapter<GraphNodeId>(this.primary);
            }
        }

        /// <summary>
        /// Gets a read-only view of the secondary selection.
        /// </summary>
        /// <value>
        /// A read-only view of the secondary selection.
        /// </value>
        public ReadOnlyCollectionAdapter<GraphNodeId> Secondary
        {
            get
            {
                return new ReadOnlyCollectionAdapter<GraphNodeId>(this.secondary);
            }
        }

        /// <summary>
        /// Determines whether the specified node is selected in the primary selection or not.
        /// </summary>
        /// <param name="nodeId">The ID of the node to check.</param>
        /// <returns> <c>true</c> if the node is part of the primary selection; otherwise, <c>false</c>.</returns>
        public bool IsSelected(GraphNodeId nodeId)
        {
            // Checks the primary set only; use IsSecondarySelected for the other set.
            return this.primary.Contains(nodeId);
        }

        /// <summary>
        /// Determines whether the specified node is selected in the secondary selection or not.
        /// </summary>
        /// <param name="nodeId">The ID of the node to check.</param>
        /// <returns> <c>true</c> if the node is part of the secondary selection; otherwise, <c>false</c>.</returns>
        public bool IsSecondarySelected(GraphNodeId nodeId)
        {
            return this.secondary.Contains(nodeId);
        }

        /// <summary>
        /// Adds a new node to the primary selection.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>Returns this selection if is already in the selection; otherwise a new selection.</returns>
        public GraphSelection Add(GraphNodeId id)
        {
            // The copy is made before Add, so this instance's set is never mutated; the new
            // instance shares the untouched secondary set, which is only safe while no member
            // writes to the sets after construction.
            var newSelection = new HashSet<GraphNodeId>(this.primary);
            if (newSelection.Add(id))
            {
                return new GraphSelection(newSelection, this.secondary, this.Alignment);
            }
            // Returning the same instance lets callers detect a no-op by reference comparison.
            return this;
        }

        /// <summary>
        /// Removes the specified node from the primary selection.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>Returns a new selection if the node is removed; otherwise this selection.</returns>
        public GraphSelection Remove(GraphNodeId id)
        {
            // Removing a node that is not present returns this same instance.
            var newSelection = new HashSet<GraphNodeId>(this.primary);
            if (newSelection.Remove(id))
            {
                return new GraphSelection(newSelection, this.secondary, this.Alignment);
            }
            return this;
        }

        /// <summary>
        /// Adds a new node to the secondary selection.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>Returns this selection if is already in the selection; otherwise a new selection.</returns>
        public GraphSelection AddSecondary(GraphNodeId id)
        {
            // Copies only the secondary set; the primary set is shared with the new instance.
            var newSelection = new HashSet<GraphNodeId>(this.secondary);
            if (newSelection.Add(id))
            {
                return new GraphSelection(this.primary, newSelection, this.Alignment);
            }
            return this;
        }

        /// <summary>
        /// Removes the specified node from the secondary selection.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>Returns a new selection if the node is removed; otherwise this selection.</returns>
        public GraphSelection RemoveSecondary(GraphNodeId id)
        {
            var newSelection = new HashSet<GraphNodeId>(this.secondary);
            if (newSelection.Remove(id))
            {
                return new GraphSelection(this.primary, newSelection, this.Alignment);
            }
            return this;
        }

        /// <summary>
        /// Returns the symmetric difference of each pair of sets, merged into one set. A node that
        /// moved from primary to secondary differs in both pairs and appears once. Alignment is not
        /// compared, so two selections that differ only in alignment give an empty result.
        /// </summary>
        internal HashSet<GraphNodeId> GetChangedNodes(GraphSelection other)
        {
            HashSet<GraphNodeId> changedNodes = new HashSet<GraphNodeId>();

            this.AddChangedNodes(this.primary, other.primary, changedNodes);
            this.AddChangedNodes(this.secondary, other.secondary, changedNodes);

            return changedNodes;
        }

        /// <summary>
        /// Remaps both sets through mapper; ids the mapper maps to GraphNodeId.Empty are dropped,
        /// and ids that map to the same new id collapse into one entry, so the new selection can be
        /// smaller than this one. Alignment is carried over unchanged.
        /// </summary>
        internal GraphSelection CreateNewSelection(NodeIdMapper mapper)
        {
            HashSet<GraphNodeId> newSelection = UpdateSelection(this.primary, mapper);
            HashSet<GraphNodeId> newSecondarySelection = UpdateSelection(this.secondary, mapper);

            return new GraphSelection(newSelection, newSecondarySelection, this.Alignment);
        }

        private static HashSet<GraphNodeId> UpdateSelection(HashSet<GraphNodeId> selection, NodeIdMapper mapper)
        {
            var updatedSelection = new HashSet<GraphNodeId>();
            foreach (GraphNodeId id in selection)
            {
                var newId = mapper(id);
                // GraphNodeId.Empty from the mapper means the node has no counterpart, so it is
                // left out rather than kept as an empty id.
                if (newId != GraphNodeId.Empty)
                {
                    updatedSelection.Add(newId);
                }
            }

            return updatedSelection;
        }

        /// <summary>
        /// Checks both directions, because a one-sided pass would miss nodes present only in
        /// second. Example: first {A, B}, second {B, C} adds A and C.
        /// </summary>
        private void AddChangedNodes(HashSet<GraphNodeId> first, HashSet<GraphNodeId> second, HashSet<GraphNodeId> changedNodes)
        {
            foreach (var id in first)
            {
                if (!second.Contains(id))
                {
                    changedNodes.Add(id);
                }
            }
            foreach (var id in second)
            {
                if (!first.Contains(id))
                {
                    changedNodes.Add(id);
                }
            }
        }
    }
}
