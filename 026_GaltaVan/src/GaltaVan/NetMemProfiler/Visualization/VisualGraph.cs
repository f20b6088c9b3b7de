/*
 * Base for a drawable graph. It keeps visual nodes, edges and groups in dictionaries and leaves
 * creating, destroying and hiding them to subclasses. Nodes are keyed by GraphNodeId, groups by a
 * caller key, and edges by their ordered pair of visual nodes. Each Add method calls the matching
 * Create factory and then stores the result; each Remove method drops the entry and then calls a
 * Destroy or Hide hook. Lookups return null on a miss, and an edge can be found by ids only once
 * both its nodes are registered.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract class VisualGraph
    {
        private readonly object data;
        /// <summary>
        /// Holds at most one edge per ordered node pair; A to B and B to A are separate entries.
        /// </summary>
        private readonly Dictionary<VisualEdgeKey, VisualEdge> edgesDictionary
            = new Dictionary<VisualEdgeKey, VisualEdge>();

        private readonly Dictionary<object, VisualGroup> groups = new Dictionary<object, VisualGroup>();

        private readonly Dictionary<GraphNodeId, VisualNode> nodesDictionary
            = new Dictionary<GraphNodeId, VisualNode>();

        protected VisualGraph(object data)
        {
            this.data = data;
        }

        public IEnumerable<VisualEdge> Edges
        {
            get { return edgesDictionary.Values; }
        }

        public IEnumerable<VisualGroup> Groups
        {
            get { return groups.Values; }
        }

        public IEnumerable<VisualNode> Nodes
        {
            get { return nodesDictionary.Values; }
        }

        public object Data
        {
            get { return data; }
        }

        public VisualEdge AddVisualEdge(VisualNode fromNode, VisualNode toNode, object edgeData, SizeD labelSize)
        {
            VisualEdge newEdge = CreateVisualEdge(fromNode, toNode, edgeData, labelSize);

            // Dictionary.Add throws on a pair that already exists, and by then CreateVisualEdge
            // has already run.
            edgesDictionary.Add(new VisualEdgeKey(fromNode, toNode), newEdge);
            return newEdge;
        }


        public VisualGroup AddVisualGroup(object groupKey)
        {
            // A null key is replaced by a new object, so each null request makes a separate group.
            // GetVisualGroup cannot look it up; it is reachable only through the returned value or
            // through Groups.
            object key = groupKey ?? new object();

            VisualGroup newGroup = CreateVisualGroup(key);
            groups.Add(key, newGroup);
            return newGroup;
        }

        public VisualGroup GetVisualGroup(object groupKey)
        {
            VisualGroup group;

            // A missing key leaves group null. A null groupKey throws, because Dictionary keys
            // cannot be null.
            groups.TryGetValue(groupKey, out group);

            return group;
        }

        public VisualNode AddVisualNode(GraphNodeId nodeId, object nodeData, PointD? location, SizeD size)
        {
            VisualNode newNode = CreateVisualNode(nodeData, location, size);
            // A repeated nodeId throws from Dictionary.Add after CreateVisualNode has run.
            nodesDictionary.Add(nodeId, newNode);
            return newNode;
        }

        public VisualEdge GetVisualEdge(GraphNodeId fromNodeData, GraphNodeId toNodeData)
        {
            // Ids are mapped to visual nodes first. If either one is unregistered, the method
            // returns null without building a key.
            VisualNode fromNode = GetVisualNode(fromNodeData);
            VisualNode toNode = GetVisualNode(toNodeData);
            if (fromNode != null && toNode != null)
            {
                VisualEdge edgeData;
                edgesDictionary.TryGetValue(new VisualEdgeKey(fromNode, toNode), out edgeData);

                return edgeData;
            }
            return null;
        }

        public VisualEdge GetVisualEdge(VisualNode fromNode, VisualNode toNode)
        {
            if (fromNode != null && toNode != null)
            {
                VisualEdge edgeData;
                edgesDictionary.TryGetValue(new VisualEdgeKey(fromNode, toNode), out edgeData);

                return edgeData;
            }
            return null;
        }

        public void RemoveVisualEdge(VisualEdge visualEdge)
        {
            // The key is rebuilt from the edge's own endpoints, so the edge must report the same
            // nodes it was added with.
            edgesDictionary.Remove(new VisualEdgeKey(visualEdge.FromNode, visualEdge.ToNode));

            DestroyVisualEdge(visualEdge);
        }

        public VisualNode GetVisualNode(GraphNodeId nodeId)
        {
            VisualNode nodeData;

            nodesDictionary.TryGetValue(nodeId, out nodeData);

            return nodeData;
        }

        public void RemoveVisualGroup(VisualGroup group)
        {
            // Removes by group.Data, so the entry is found only when Data equals the key the group
            // was added under.
            groups.Remove(group.Data);

            DestroyVisualGroup(group);
        }

        public void RemoveVisualNode(GraphNodeId nodeId)
        {
            // For an unknown id, GetVisualNode gives null, Remove does nothing, and HideVisualNode
            // receives null. Edges that touch the node are not removed here.
            VisualNode data = GetVisualNode(nodeId);
            nodesDictionary.Remove(nodeId);

            HideVisualNode(data);
        }

        public abstract IEnumerable<VisualNode> GetNodeNeighbours(VisualNode node);

        protected abstract VisualEdge CreateVisualEdge(VisualNode fromNode, VisualNode toNode, object edgeData, SizeD labelSize);

        protected abstract VisualGroup CreateVisualGroup(object groupData);

        protected abstract VisualNode CreateVisualNode(object nodeData, PointD? location, SizeD size);

        protected abstract void DestroyVisualEdge(VisualEdge edge);

        protected abstract void DestroyVisualGroup(VisualGroup group);

        protected abstract void DestroyVisualNode(VisualNode node);

        protected abstract void HideVisualEdge(VisualEdge edge);

        protected abstract void HideVisualNode(VisualNode node);

        /// <summary>
        /// Directed pair key. Equality compares node references, and Dictionary uses it through
        /// IEquatable.
        /// </summary>
        private struct VisualEdgeKey : IEquatable<VisualEdgeKey>
        {
            private readonly VisualNode fromNode;

            private readonly VisualNode toNode;

            internal VisualEdgeKey(VisualNode fromNode, VisualNode toNode)
            {
                this.fromNode = fromNode;
                this.toNode = toNode;
            }

            public bool Equals(VisualEdgeKey other)
            {
                return other.toNode == toNode && other.fromNode == fromNode;
            }

            public override int GetHashCode()
            {
                // Adding the two hashes makes A to B and B to A hash alike, while Equals still
                // tells them apart. Both nodes must be non-null, or this throws.
                return fromNode.GetHashCode() + toNode.GetHashCode();
            }
        }
    }
}
