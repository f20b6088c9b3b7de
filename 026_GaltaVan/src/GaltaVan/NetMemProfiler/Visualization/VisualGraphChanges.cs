/*
 * Collects the visual elements touched by one graph update: those affected in place and those to
 * fade in or out, split by edge, node and group. Each set is a HashSet exposed as ICollection, so
 * callers add to it directly, and adding the same element twice keeps one entry. SameAsPrevious is
 * a plain flag that starts false.
 */
using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class VisualGraphChanges
    {
        public VisualGraphChanges()
        {
        }
        public bool SameAsPrevious { get; set; }

        public ICollection<VisualEdge> AffectedEdges
        {
            get { return affectedEdges; }
        }

        public ICollection<VisualNode> AffectedNodes
        {
            get { return affectedNodes; }
        }

        public ICollection<VisualEdge> FadeInEdges
        {
            get { return fadeInEdges; }
        }

        public ICollection<VisualGroup> FadeInGroups
        {
            get { return fadeInGroups; }
        }

        public ICollection<VisualNode> FadeInNodes
        {
            get { return fadeInNodes; }
        }

        public ICollection<VisualEdge> FadeOutEdges
        {
            get { return fadeOutEdges; }
        }

        public ICollection<VisualGroup> FadeOutGroups
        {
            get { return fadeOutGroups; }
        }

        public ICollection<VisualNode> FadeOutNodes
        {
            get { return fadeOutNodes; }
        }

        /// <summary>
        /// VisualGraphElement does not override Equals, so membership in these sets is by reference
        /// unless a subclass overrides it.
        /// </summary>
        private HashSet<VisualEdge> affectedEdges = new HashSet<VisualEdge>();

        private HashSet<VisualNode> affectedNodes = new HashSet<VisualNode>();

        private HashSet<VisualEdge> fadeInEdges = new HashSet<VisualEdge>();

        private HashSet<VisualGroup> fadeInGroups = new HashSet<VisualGroup>();

        private HashSet<VisualNode> fadeInNodes = new HashSet<VisualNode>();

        private HashSet<VisualEdge> fadeOutEdges = new HashSet<VisualEdge>();

        private HashSet<VisualGroup> fadeOutGroups = new HashSet<VisualGroup>();

        private HashSet<VisualNode> fadeOutNodes = new HashSet<VisualNode>();
    }
}
