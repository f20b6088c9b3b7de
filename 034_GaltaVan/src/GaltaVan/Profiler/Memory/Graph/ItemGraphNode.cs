using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// Represents an item node in the graph, i.e. a node representing an instance of a named object, such as an object type.
    /// </summary>
    /// <typeparam name="T">The item identifier type.</typeparam>
    public abstract class ItemGraphNode<T> : SingleGraphNode<T>
        where T : IEquatable<T>
    {
        /// <summary>
        /// Initializes a new ItemGraphNode instance that is a copy of the specified instance.
        /// </summary>
        /// <param name="other">The ItemGraphNode instance to copy.</param>
        protected ItemGraphNode( ItemGraphNode<T> other )
            : base( other.Id, other.NodeType, other.NonShortestRootPathLevel )
        {
            // The reference lists are copied into new ArrayLists, so changing the copy's links
            // does not change the source node.
            _outside = other._outside;
            _maxShortestDistance = other._maxShortestDistance;
            _shortestDistance = other._shortestDistance;
            _itemId = other._itemId;
            _references = new ArrayList<GraphNodeId>( other._references );
            _referencesBy = new ArrayList<GraphNodeId>( other._referencesBy );
        }


        /// <summary>
        /// This constructor gives a node with no root-path level (int.MaxValue) and equal shortest
        /// and max distances.
        /// </summary>
        internal ItemGraphNode( GraphNodeId id, GraphElementType type, T item, int maxShortestDistance )
            : base( id, type, int.MaxValue )
        {
            _itemId = item;
            _shortestDistance = _maxShortestDistance = maxShortestDistance;
        }


        internal ItemGraphNode( GraphNodeId id, GraphElementType type, T item, int shortestDistance,
            int maxShortestDistance, int nonShortestRootPathLevel )
            : base( id, type, nonShortestRootPathLevel )
        {
            _itemId = item;
            _shortestDistance = shortestDistance;
            _maxShortestDistance = maxShortestDistance;

            // A root node with any unknown distance (int.MaxValue) is marked outside, and IsInside
            // is false.
            if( ( type & GraphElementType.RootReferrer ) != 0 )
            {
                if( shortestDistance == int.MaxValue || maxShortestDistance == int.MaxValue )
                    _outside = true;
            }
        }


        internal bool IsInside
        {
            get { return !_outside; }
        }


        #region IGraphNode Members


        /// <summary>
        /// Gets the maximum shortest distance of all instances in the graph that are referred to be this node,
        /// or <code>Int32.MaxValue</code> if unknown.
        /// For instances this value will equal <see cref="ShortestDistance"/>.
        /// </summary>
        public override int MaxShortestDistance
        {
            get { return _maxShortestDistance; }
        }


        /// <summary>
        /// Gets the item identifier for the node.
        /// </summary>
        public T ItemId
        {
            get { return _itemId; }
        }


        /// <summary>
        /// Gets a unique object that identify the node. The objects are either TypeInstanceId instances
        /// or AssemblyInfo instances.
        /// </summary>
        public override object NodeKey
        {
            get { return _itemId; }
        }


        /// <summary>
        /// Gets a list of the <see cref="Id"/> of the nodes refered to be this node.
        /// </summary>
        public override IList<GraphNodeId> References
        {
            get { return _references.List; }
            internal set
            {
                OnCacheInvalidate();
                _references = new ArrayList<GraphNodeId>( value );
            }
        }


        /// <summary>
        /// Gets a list of the <see cref="Id"/> of the nodes refering to this node.
        /// </summary>
        public override IList<GraphNodeId> Referrers
        {
            get { return _referencesBy.List; }
            internal set
            {
                OnCacheInvalidate();
                _referencesBy = new ArrayList<GraphNodeId>( value );
            }
        }


        internal ArrayList<GraphNodeId> ReferrersList
        {
            get { return _referencesBy; }
        }


        /// <summary>
        /// Gets the shortest distance to this node.
        /// </summary>
        public override int ShortestDistance
        {
            get { return _shortestDistance; }
        }


        /// <summary>
        /// Returns a string representation of the instance graph node.
        /// </summary>
        /// <returns>A string representing the instance graph node.</returns>
        public override string ToString()
        {
            // This throws if ItemId is null, for example when T is a reference type.
            return "NodeId = " + ItemId.ToString();
        }


        #endregion


        internal override void AddReference( ItemGraphNode<T> reference )
        {
            OnCacheInvalidate();
            _references.Add( reference.Id );
        }


        internal void AddReferenceBy( SingleGraphNode<T> reference )
        {
            OnCacheInvalidate();
            _referencesBy.Add( reference.Id );
        }


        /// <summary>
        /// This returns null when the union changes nothing. Otherwise it returns a copy, possibly
        /// the one UnionNodes already made, that carries the new distances.
        /// </summary>
        internal ItemGraphNode<T> UnionWith( GraphElementType newType, int newShortestDistance, int newMaxShortestDistance, int newNonShortestRootPathLevel )
        {
            GraphElementType thisType = NodeType;
            ItemGraphNode<T> res = (ItemGraphNode<T>)CloneIfModified( newType, newNonShortestRootPathLevel );

            // For a node without a fixed type, distances only change when the new type is a root.
            // If either new distance is unknown, both are set to unknown and the node is marked
            // outside.
            if( ( thisType & ( GraphElementType.Origin | GraphElementType.RootReferrer ) ) == 0 )
            {
                if( ( newType & GraphElementType.RootReferrer ) != 0 )
                {
                    if( newShortestDistance == int.MaxValue ||
                        newMaxShortestDistance == int.MaxValue )
                    {
                        newShortestDistance = int.MaxValue;
                        newMaxShortestDistance = int.MaxValue;
                        if( !_outside )
                        {
                            res = res ?? (ItemGraphNode<T>)Clone();
                            res._outside = true;
                        }
                    }

                    if( _shortestDistance != newShortestDistance )
                    {
                        res = res ?? (ItemGraphNode<T>)Clone();
                        res._shortestDistance = newShortestDistance;
                    }

                    if( _maxShortestDistance != newMaxShortestDistance )
                    {
                        res = res ?? (ItemGraphNode<T>)Clone();
                        res._maxShortestDistance = newMaxShortestDistance;
                    }
                }
            }
            else if( ( newType & ( GraphElementType.Origin | GraphElementType.RootReferrer ) ) != 0 )
            {
                if( _shortestDistance != newShortestDistance || _maxShortestDistance != newMaxShortestDistance )
                {
                    res = res ?? (ItemGraphNode<T>)Clone();
                    res._shortestDistance = newShortestDistance;
                    res._maxShortestDistance = newMaxShortestDistance;
                }
            }

            return res;
        }


        internal override void RemoveReference( ItemGraphNode<T> reference )
        {
            OnCacheInvalidate();
            _references.Remove( reference.Id );
        }


        internal void RemoveReferenceBy( SingleGraphNode<T> reference )
        {
            // This skips OnCacheInvalidate, unlike RemoveReference, so referrers can be removed
            // even from a frozen node.
            _referencesBy.Remove( reference.Id );
        }


        /// <summary>
        /// Setting a distance always moves the node back inside, even if the values are
        /// int.MaxValue.
        /// </summary>
        internal void SetDistance( int shortestDistance, int maxShortestDistance )
        {
            OnCacheInvalidate();
            _outside = false;
            _shortestDistance = shortestDistance;
            _maxShortestDistance = maxShortestDistance;
        }


        private bool _outside;
        private int _maxShortestDistance;
        private int _shortestDistance;


        private ArrayList<GraphNodeId> _references;
        private ArrayList<GraphNodeId> _referencesBy;
        private readonly T _itemId;
    }
}
