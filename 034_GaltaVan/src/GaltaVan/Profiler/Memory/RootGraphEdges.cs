using System;
using System.ComponentModel;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;

using GaltaVan.Profiler.Memory.Graph;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Represents data associated with a single edge in a root graph.
    /// Not normally used outside GaltaVan.Profiler.Memory for NetMemProfiler .NET libraries.
    /// </summary>
    [EditorBrowsable( EditorBrowsableState.Never )]
    public class GraphEdgeData<T>
        : IEquatable<GraphEdgeData<T>>
        where T : IEquatable<T>
    {
        private GraphElementType edgeType;
        private int nonShortestPathLevel;
        private int hotReferenceLevel;

        internal GraphEdgeData( GraphElementType edgeType, int nonShortestPathLevel )
        {
            this.edgeType = edgeType;
            this.nonShortestPathLevel = nonShortestPathLevel;

            // int.MaxValue means no hot level is known; Combine and UpdateInternal treat it as
            // "unset" and never take a minimum against it.
            this.hotReferenceLevel = int.MaxValue;
        }

        internal GraphEdgeData( GraphEdgeData<T> other )
        {
            this.edgeType = other.edgeType;
            this.nonShortestPathLevel = other.nonShortestPathLevel;
            this.hotReferenceLevel = other.hotReferenceLevel;
        }

        internal virtual GraphEdgeData<T> Clone()
        {
            return new GraphEdgeData<T>( this );
        }

        /// <summary>
        /// Gets the type of the edge.
        /// </summary>
        /// <value>The type of the edge.</value>
        public GraphElementType EdgeType
        {
            get { return this.edgeType; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a any root path edge.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is any root path edge; otherwise, <c>false</c>.
        /// </value>
        public bool IsAnyRootPathEdge
        {
            get { return (this.edgeType & GraphElementType.AnyRootPath) != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a shortest root path edge.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is a shortest root path edge; otherwise, <c>false</c>.
        /// </value>
        public bool IsShortestRootPathEdge
        {
            get { return (this.edgeType & GraphElementType.ShortestPath) != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a non-shortest root path edge.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is a non-shortest root path edge; otherwise, <c>false</c>.
        /// </value>
        public bool IsNonShortestRootPathEdge
        {
            get { return (this.edgeType & GraphElementType.NonShortestPath) != 0; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is part of the hot path.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is part of the hot path; otherwise, <c>false</c>.
        /// </value>
        public bool IsHotPathEdge
        {
            get { return (this.edgeType & GraphElementType.HotPath) != 0; }
        }

        /// <summary>
        /// Merges another edge's data into this one, for example when the same edge is reached
        /// twice. Levels keep the smaller known value, with int.MaxValue as unset: combining 3 with
        /// 5 gives 3, and MaxValue with 5 gives 5.
        /// </summary>
        internal virtual void Combine( GraphEdgeData<T> other )
        {
            if( other.hotReferenceLevel != int.MaxValue )
            {
                if( this.hotReferenceLevel != int.MaxValue )
                    this.hotReferenceLevel = Math.Min( this.hotReferenceLevel, other.hotReferenceLevel );
                else
                    this.hotReferenceLevel = other.hotReferenceLevel;
            }


            // A shortest-path edge has no non-shortest level, so merging in a shortest edge clears
            // it; this has to come before the next step, which then skips shortest edges.
            if( (other.edgeType & GraphElementType.ShortestPath) != 0 )
            {
                this.nonShortestPathLevel = int.MaxValue;
            }
            
            // Uses this.edgeType from before the type recalculation at the end, so a shortest flag
            // arriving in other is handled by the step above.
            if( other.nonShortestPathLevel != int.MaxValue && !this.IsShortestRootPathEdge )
            {
                if (this.nonShortestPathLevel != int.MaxValue)
                    this.nonShortestPathLevel = Math.Min(this.nonShortestPathLevel, other.nonShortestPathLevel);
                else
                    this.nonShortestPathLevel = other.nonShortestPathLevel;
            }
            
             this.edgeType = RootGraphBase<T>.GetMergedContents( this.edgeType, other.EdgeType );
        }

        /// <summary>
        /// Like Combine, but returns true only if some value really changed, so callers can tell
        /// whether the update has to be propagated.
        /// </summary>
        internal virtual bool UpdateInternal( GraphEdgeData<T> newData )
        {
            bool retValue = false;
            if( newData.hotReferenceLevel != int.MaxValue && newData.hotReferenceLevel < this.hotReferenceLevel )
            {
                retValue = true;
                this.hotReferenceLevel = newData.hotReferenceLevel;
            }

            // Clearing the non-shortest level counts as a change only when a level was set.
            if( (newData.edgeType & GraphElementType.ShortestPath) != 0 && this.nonShortestPathLevel != int.MaxValue )
            {
                retValue = true;
                this.nonShortestPathLevel = int.MaxValue;
            }

            if( ( newData.nonShortestPathLevel != int.MaxValue && !this.IsShortestRootPathEdge ) )
            {
                int minNonShortestPathLevel;
                if (this.nonShortestPathLevel != int.MaxValue)
                    minNonShortestPathLevel = Math.Min(this.nonShortestPathLevel, newData.nonShortestPathLevel);
                else
                    minNonShortestPathLevel = newData.nonShortestPathLevel;

                if (this.nonShortestPathLevel != minNonShortestPathLevel)
                {
                    retValue = true;
                    this.nonShortestPathLevel = minNonShortestPathLevel;
                }
            }

            GraphElementType newType = RootGraphBase<T>.GetMergedContents( this.edgeType, newData.EdgeType );
            if( newType != this.edgeType )
            {
                retValue = true;
                this.edgeType = newType;
            }

            return retValue;
        }

        /// <summary>
        /// Merges a type into the edge; turning the edge into a shortest-path edge drops its
        /// non-shortest level, as in Combine.
        /// </summary>
        internal void AdjustToType( GraphElementType graphElementType )
        {
            this.edgeType = RootGraphBase<T>.GetMergedContents( this.edgeType, graphElementType );

            if( ( graphElementType & GraphElementType.ShortestPath ) != 0 )
            {
                this.nonShortestPathLevel = int.MaxValue;
            }
        }

        /// <summary>
        /// Gets the non-shortest path level of the associated node. 
        /// </summary>
        /// <value>
        /// The non shortest path rooted node level.
        /// </value>
        public int NonShortestPathLevel
        {
            get { return this.nonShortestPathLevel; }
        }

        /// <summary>
        /// Gets the hot reference level.
        /// </summary>
        /// <value>
        /// The hot reference level.
        /// </value>
        public int HotReferenceLevel
        {
            get { return this.hotReferenceLevel; }
            internal set { this.hotReferenceLevel = value; }
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other"/> parameter.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals( GraphEdgeData<T> other )
        {
            return ( other != null
                && this.edgeType == other.edgeType
                && this.nonShortestPathLevel == other.nonShortestPathLevel
                && this.hotReferenceLevel == other.hotReferenceLevel );
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals( object obj )
        {
            return this.Equals( obj as GraphEdgeData<T> );
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Sums the hash parts, so overflow just wraps in unchecked arithmetic; two unset
            // levels add up to a wrapped negative value.
            return this.edgeType.GetHashCode()
                + this.nonShortestPathLevel + this.hotReferenceLevel;
        }
    }

    /// <summary>
    /// Represents data associated with an edge between type instances in a root graph.
    /// </summary>
    public class InstanceGraphEdgeData : GraphEdgeData<TypeInstanceId>
    {
        private StructuredField commonField;
        private int referencesCount;
        private bool hasCount;
        private bool hasCommonField;
        private string commonFieldName;
        private BackReferenceType backReferenceType;

        internal InstanceGraphEdgeData(GraphElementType edgeType, int nonShortestPathLevel)
            : base(edgeType, nonShortestPathLevel)
        {
        }

        internal InstanceGraphEdgeData( InstanceGraphEdgeData other)
            : base( other )
        {
            this.commonField = other.commonField;
            this.referencesCount = other.referencesCount;
            this.hasCount = other.hasCount;
            this.hasCommonField = other.hasCommonField;
            this.commonFieldName = other.commonFieldName;
            this.backReferenceType = other.backReferenceType;
        }

        internal override GraphEdgeData<TypeInstanceId> Clone()
        {
            return new InstanceGraphEdgeData( this );
        }

        /// <summary>
        /// Keeps a common field only while every merged edge shares it. Fields that differ only by
        /// array index collapse to the field without indices, and any other mismatch gives null.
        /// Counts add up, so 2 references merged with 3 give 5, and become unknown once either side
        /// has no count.
        /// </summary>
        internal override void Combine(GraphEdgeData<TypeInstanceId> other)
        {
            base.Combine(other);

            // The cast holds because InstanceRootGraph creates only InstanceGraphEdgeData.
            var otherData = (InstanceGraphEdgeData)other;

            // If either side lacks field data, the merged edge has none, so it reports neither a
            // field nor a count.
            if( otherData.hasCommonField && this.hasCommonField )
            {
                if (this.commonField != null && otherData.commonField != null)
                {
                    if (this.commonField.Equals(otherData.commonField))
                    {
                        // All is fine
                    }
                    else if (this.commonField.EqualsIgnoreIndex(otherData.commonField))
                    {
                        this.commonField = this.commonField.RemoveArrayIndices();
                    }
                    else
                    {
                        this.commonField = null;
                    }

                    if (!string.Equals(this.commonFieldName, otherData.commonFieldName))
                        this.commonFieldName = null;

                    if (this.hasCount && otherData.hasCount)
                    {
                        this.referencesCount += otherData.referencesCount;
                    }
                    else
                    {
                        this.hasCount = false;
                    }
                }
            }
            else
            {
                this.commonField = null;
                this.commonFieldName = null;
                this.hasCount = false;
                this.hasCommonField = false;
            }

            if (this.backReferenceType != otherData.backReferenceType)
                this.backReferenceType = BackReferenceType.Unknown;
        }

        /// <summary>
        /// Field data is replaced rather than merged, and only when both sides have it; a missing
        /// count in newData keeps the current count.
        /// </summary>
        internal override bool UpdateInternal(GraphEdgeData<TypeInstanceId> newData)
        {
            bool retValue = base.UpdateInternal(newData);

            var otherData = (InstanceGraphEdgeData)newData;

            if( otherData.hasCommonField && this.hasCommonField )
            {
                if( !object.Equals( this.commonField, otherData.commonField ) || this.commonFieldName != otherData.commonFieldName )
                {
                    this.commonField = otherData.commonField;
                    this.commonFieldName = otherData.commonFieldName;
                    retValue = true;
                }

                if( otherData.hasCount )
                {
                    if( !this.hasCount || this.referencesCount != otherData.referencesCount )
                    {
                        this.hasCount = true;
                        this.referencesCount = otherData.referencesCount;
                        retValue = true;
                    }
                }
            }

            if( this.backReferenceType != otherData.backReferenceType )
            {
                this.backReferenceType = otherData.backReferenceType;
                retValue = true;
            }

            return retValue;
        }

        internal void SetCommonField( StructuredField structuredField )
        {
            this.hasCommonField = true;
            this.commonField = structuredField;
            this.hasCount = true;
            this.referencesCount = 1;
        }

        internal void SetCommonField(StructuredField structuredField, int? referencesCount)
        {
            this.hasCommonField = true;
            this.commonField = structuredField;
            // The stored 0 has no meaning while hasCount is false, since ReferencesCount then
            // returns null.
            this.referencesCount = referencesCount ?? 0;
            this.hasCount = referencesCount != null;
        }

        internal void Add( StructuredField structuredField, BackReferenceType referenceType )
        {
            SetCommonField( structuredField );
            this.commonFieldName = structuredField?.RemoveArrayIndices().GetFullName( SyntaxLanguage.CSharp );
            this.backReferenceType = referenceType;
        }

        internal void Add( StructuredField structuredField, string fieldName, int? referencesCount, BackReferenceType referenceType )
        {
            SetCommonField( structuredField, referencesCount );
            this.commonFieldName = fieldName;
            this.backReferenceType = referenceType;
        }

        /// <summary>
        /// Gets the name of the common field, or null when the merged edges disagree on it.
        /// </summary>
        public string CommonFieldName
        {
            get { return this.hasCommonField ? this.commonFieldName : null; }
        }

        /// <summary>
        /// Gets how the edge holds its target; merged edges of different kinds give Unknown.
        /// </summary>
        public BackReferenceType BackReferenceType
        {
            get { return this.backReferenceType; }
        }

        /// <summary>
        /// Gets the number of references through the associated common field. 
        /// </summary>
        /// <value>
        /// The references count.
        /// </value>
        public int? ReferencesCount
        {
            get { return (this.hasCount && this.hasCommonField) ? this.referencesCount : (int?)null; }
        }

        /// <summary>
        /// Gets the common field.
        /// </summary>
        /// <value>
        /// The common field.
        /// </value>
        public StructuredField CommonField
        {
            get { return this.hasCommonField ? this.commonField : null; }
        }
    }
}
