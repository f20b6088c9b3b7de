using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// Represents an edge in a <see cref="InstanceGraph"/>.    
    /// </summary>
    public class InstanceGraphEdgeData : GraphEdgeData<TypeInstanceId>
    {
        /// <summary>
        /// The edge starts with no common field, so CommonField and ReferencesCount both return
        /// null until Set or AddItem runs.
        /// </summary>
        internal InstanceGraphEdgeData( GraphElementType type, int version )
            : base( type, version )
        {
        }


        /// <summary>
        /// This copies every edge-specific field as well as the base data, so CopyData and
        /// CreateCopy give an independent edge that can be changed without touching this one.
        /// </summary>
        internal InstanceGraphEdgeData( InstanceGraphEdgeData data )
            : base( data )
        {
            _commonField = data._commonField;
            _commonFieldName = data._commonFieldName;
            _referencesCount = data._referencesCount;
            _hasReferencesCount = data._hasReferencesCount;
            _hasCommonField = data._hasCommonField;
            _edgeKind = data._edgeKind;
        }

        /// <summary>
        /// Gets the field containing all instances.
        /// </summary>
        /// <remarks>
        /// Relations between a pair of instances may be very complex. However in some situations
        /// it is sufficient to just describe them with a 'common field' with information about the relation. 
        /// This property contains such a common field. May return <code>null</code> if no common field has 
        /// been determined.
        /// </remarks>
        public StructuredField CommonField
        {
            get
            {
                // If no common field was ever set, this returns null even when _commonField holds
                // a stale reference.
                if( !_hasCommonField )
                    return null;

                return _commonField;
            }
        }

        /// <summary>
        /// Gets the name of the common field containing all instances (i.e. a string version of CommonField).
        /// </summary>
        /// <remarks>
        /// Relations between a pair of instances may be very complex. However in some situations
        /// it is sufficient to just describe them with a 'common field' with information about the relation. 
        /// This property contains such a common field. Returns <see cref="String.Empty"/> if no common field has 
        /// been determined.
        /// </remarks>
        public string CommonFieldName
        {
            get
            {
                // When the names of merged fields disagreed, the name is null, and callers get an
                // empty string instead.
                return _commonFieldName ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets a value indicating how many times the common field exists in the source instance.
        /// Will return a value even if <see cref="CommonField"/> returns null.
        /// </summary>
        public int? ReferencesCount
        {
            get
            {
                // The count is only reported while a common field exists. After a failed merge the
                // flag is cleared, so a stale _referencesCount is never exposed.
                if( _hasCommonField && _hasReferencesCount )
                    return _referencesCount;
                else
                    return null;
            }
        }


        internal RelationKind EdgeKind
        {
            get
            {
                return _edgeKind;
            }
        }


        internal void Set( StructuredField commonField, string commonFieldName, int? referencesCount, RelationKind edgeKind )
        {
            // Passing a null commonField still sets _hasCommonField, so the edge counts as having
            // a field of unknown identity. It differs from an edge where nothing was set.
            _hasCommonField = true;
            _commonField = commonField;
            // If referencesCount is null, the count is stored as 0 and _hasReferencesCount stays
            // false, so ReferencesCount returns null.
            _referencesCount = referencesCount ?? 0;
            _hasReferencesCount = referencesCount != null;
            _commonFieldName = commonFieldName;
            _edgeKind = edgeKind;
            // This runs last because it overwrites the commonFieldName argument whenever
            // commonField is not null. The supplied name only survives when commonField is null.
            FormatCommonField();
        }


        internal override GraphEdgeData<TypeInstanceId> CopyData()
        {
            return new InstanceGraphEdgeData( this );
        }


        /// <summary>
        /// This folds one more field occurrence into the edge. The common field only survives as
        /// the part that all occurrences share.
        /// </summary>
        internal void RemoveItem( StructuredField item )
        {
            if( _hasCommonField )
            {
                // A field that differs only by array index is generalised. For example, item[3]
                // and item[7] both reduce to the same index-free field, and anything else drops
                // the field to null.
                if( _commonField != null && !_commonField.Equals( item ) )
                {
                    // Check if the commonfield differs only by array indices

                    if( _commonField.EqualsIgnoreIndex( item ) )
                    {
                        // Commonfield differs only by array indices, remove those.
                        _commonField = _commonField.RemoveArrayIndices();
                    }
                    else
                    {
                        _commonField = null;
                    }
                }

                // A null item leaves the name unchanged. Otherwise the name is kept only if it
                // matches the item's C# full name exactly.
                if( item != null && !string.Equals( _commonFieldName, item.GetFullName( SyntaxLanguage.CSharp ) ) )
                {
                    _commonFieldName = null;
                }

                // The count grows by one per occurrence. It is never revived once
                // _hasReferencesCount has been cleared.
                if( _hasReferencesCount )
                    ++_referencesCount;
            }
            else
            {
                // Without a common field, a removal leaves the edge fully unknown instead of
                // starting a new field.
                _commonField = null;
                _commonFieldName = null;
                _hasReferencesCount = false;
                _hasCommonField = false;
            }
        }


        /// <summary>
        /// This merges another edge into this one. The common field, name and count survive only
        /// where both sides agree, and disagreements fall back to unknown.
        /// </summary>
        internal override void UnionItems( GraphEdgeData<TypeInstanceId> otherData )
        {
            base.UnionItems( otherData );

            // This cast throws if otherData is not an InstanceGraphEdgeData. Edges in this graph
            // are expected to share this type.
            InstanceGraphEdgeData other = (InstanceGraphEdgeData)otherData;

            if( _hasCommonField && other._hasCommonField )
            {
                // If either field is null, the existing _commonField is kept unchanged, so a null
                // on the other side does not clear it.
                if( _commonField != null && other._commonField != null )
                {
                    if( !_commonField.Equals( other._commonField ) )
                    {
                        // Check if the commonfield differs only by array indices

                        if( _commonField.EqualsIgnoreIndex( other._commonField ) )
                        {
                            // Commonfield differs only by array indices, remove those.
                            _commonField = _commonField.RemoveArrayIndices();
                        }
                        else
                        {
                            _commonField = null;
                        }
                    }
                }

                if( !string.Equals( _commonFieldName, other._commonFieldName ) )
                {
                    _commonFieldName = null;
                }

                // Counts add only when both sides know theirs. For example, 2 + 3 gives 5, but if
                // either side is unknown the result is unknown.
                if( _hasReferencesCount && other._hasReferencesCount )
                    _referencesCount += other._referencesCount;
                else
                    _hasReferencesCount = false;
            }
            else
            {
                _commonField = null;
                _commonFieldName = null;
                _hasReferencesCount = false;
                _hasCommonField = false;
            }

            if( _edgeKind != other._edgeKind )
            {
                // A merge of edges with different relation kinds gives Unkown instead of picking
                // one side.
                _edgeKind = RelationKind.Unkown;
            }
        }


        internal void AddItem( StructuredField field, RelationKind edgeKind )
        {
            _hasCommonField = true;
            _commonField = field;
            _hasReferencesCount = true;
            _referencesCount = 1;
            _edgeKind = edgeKind;
            FormatCommonField();
        }


        /// <summary>
        /// This returns null when nothing differs. Otherwise it returns a copy carrying the other
        /// edge's values for each field that differs.
        /// </summary>
        internal override GraphEdgeData<TypeInstanceId> BuildDiff( GraphEdgeData<TypeInstanceId> other, bool reverseDiff )
        {
            InstanceGraphEdgeData res = (InstanceGraphEdgeData)base.BuildDiff( other, reverseDiff );
            InstanceGraphEdgeData o = (InstanceGraphEdgeData)other;

            if( reverseDiff )
            {
                // In a reverse diff, any difference copies all common-field state from the other
                // edge. The field is compared by reference here, not by Equals.
                if( ( _hasCommonField != o._hasCommonField ) ||
                    ( _hasReferencesCount != o._hasReferencesCount ) ||
                    ( _referencesCount != o._referencesCount ) ||
                    ( !object.ReferenceEquals( _commonField, o._commonField ) ) ||
                    ( _commonFieldName != o._commonFieldName ) )
                {
                    res = res ?? (InstanceGraphEdgeData)CreateCopy();
                    res._hasCommonField = o._hasCommonField;
                    res._hasReferencesCount = o._hasReferencesCount;
                    res._referencesCount = o._referencesCount;
                    res._commonField = o._commonField;
                    res._commonFieldName = o._commonFieldName;
                }
            }
            else
            {
                // In a forward diff, fields are only taken from the other edge when both sides
                // have a common field. The other edge's count is adopted only if it is known.
                if( o._hasCommonField && _hasCommonField )
                {
                    if( !object.Equals( _commonField, o._commonField ) )
                    {
                        res = res ?? (InstanceGraphEdgeData)CreateCopy();
                        res._commonField = o._commonField;
                    }

                    if( !string.Equals( _commonFieldName, o._commonFieldName ) )
                    {
                        res = res ?? (InstanceGraphEdgeData)CreateCopy();
                        res._commonFieldName = o._commonFieldName;
                    }

                    if( o._hasReferencesCount )
                    {
                        if( ( !_hasReferencesCount ) || _referencesCount != o._referencesCount )
                        {
                            res = res ?? (InstanceGraphEdgeData)CreateCopy();
                            res._hasReferencesCount = true;
                            res._referencesCount = o._referencesCount;
                        }
                    }
                }
            }

            // The edge kind is compared in both directions, after the common-field checks.
            if( _edgeKind != o._edgeKind )
            {
                res = res ?? (InstanceGraphEdgeData)CreateCopy();
                res._edgeKind = o._edgeKind;
            }

            return res;
        }


        private void FormatCommonField()
        {
            // The name is always built from the index-free field, so edges that differ only by
            // index get equal names.
            if( _hasCommonField && _commonField != null )
                _commonFieldName = _commonField.RemoveArrayIndices().GetFullName( SyntaxLanguage.CSharp );
            else
                _commonFieldName = null;
        }


        private StructuredField _commonField;
        private string _commonFieldName;
        private bool _hasReferencesCount;
        private bool _hasCommonField;
        private int _referencesCount;
        private RelationKind _edgeKind;
    }
}
