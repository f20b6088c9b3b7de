/*
 * Builds a tree of allocation nodes for the methods view and keeps allocation totals on each node.
 * AddChild, RemoveChild and SetChildren link nodes to their parent and keep a cached read-only
 * wrapper over the child list. ApplyStatistics adds an allocator's direct, indirect and combined
 * totals into three accumulators, and sets its truncation and skipped-frame flags once they are
 * seen. Equality and hashing take the kind with FlagCall masked off and use it to choose the
 * identity: event data, event data plus parent, or name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ProfilerUi
{
	/// <summary>
	/// Represents an item in the methods view.
	/// </summary>
	public sealed class AllocationNode : IEquatable<AllocationNode>
	{
		#region Private fields

		private readonly SnapshotOptions itemType;
		private string name;
		private string displayName;
		private readonly object eventData;

		private AllocationNode parent;
		private List<AllocationNode> children;
		private ReadOnlyCollection<AllocationNode> readOnlyChildren;

		private bool isTruncated;

		private bool hasSkippedFrames;

		private bool showAsExpandable = true;
		bool buildChildrenRequired = true;

		private readonly AllocationComparisonTotals directAllocations = new AllocationComparisonTotals();
		private readonly AllocationComparisonTotals indirectAllocations = new AllocationComparisonTotals();
		private readonly AllocationComparisonTotals combinedAllocations = new AllocationComparisonTotals();

		#endregion

		#region Construction

		internal AllocationNode( SnapshotOptions itemType, string name, string displayName, object eventData )
		{
			this.itemType = itemType;
			// When both strings are empty, both become "" so neither is null. Otherwise a missing
			// one copies the other: name "Foo" with a null displayName gives both "Foo".
			if( string.IsNullOrEmpty( name ) && string.IsNullOrEmpty( displayName ) )
			{
				this.name = this.displayName = "";
			}
			else
			{
				this.name = string.IsNullOrEmpty( name ) ? displayName : name;
				this.displayName = string.IsNullOrEmpty( displayName ) ? name : displayName;
			}
			this.eventData = eventData;
		}

		internal AllocationNode( SnapshotOptions itemType, string name )
			: this( itemType, name, null, null )
		{
		}

		internal AllocationNode( SnapshotOptions itemType, string name, object eventData )
			: this( itemType, name, null, eventData )
		{
		}

		#endregion

		#region Internal interface

		#region Public members

		public SnapshotOptions Kind
		{
			get { return itemType; }
		}

		public bool Truncated
		{
			get { return isTruncated; }
		}

		public object Value
		{
			get { return eventData; }
		}

		public string DisplayName
		{
			get { return displayName; }
			internal set { displayName = value; }
		}

		public string Name
		{
			get { return name; }
			internal set { name = value; }
		}

		public AllocationNode Parent
		{
			get { return parent; }
		}

		public ReadOnlyCollection<AllocationNode> Children
		{
			get
			{
				// The wrapper is built once and cached. AddChild, RemoveChild and SetChildren
				// clear it so that the next read wraps the current list. With no list, it wraps a
				// shared empty array.
				if( readOnlyChildren == null )
				{
					if( children != null )
						readOnlyChildren = children.AsReadOnly();
					else
						readOnlyChildren = new ReadOnlyCollection<AllocationNode>( GaltaVan.Collections.ArrayUtilities<AllocationNode>.Empty );
				}
				return readOnlyChildren;
			}
		}

		public bool ShowAsExpandable
		{
			get { return showAsExpandable; }
			internal set
			{
				if( showAsExpandable != value )
				{
					showAsExpandable = value;
					// Turning expansion off throws away the child list. Turning it back on does
					// not bring that list back.
					if( !showAsExpandable )
					{
						children = null;
					}
				}
			}
		}

		internal bool Visible
		{
			get
			{
				return buildChildrenRequired;
			}
			set
			{
				if( buildChildrenRequired != value )
				{
					buildChildrenRequired = value;
				}
			}
		}

		/// <summary>
		/// Whether the method trace had skipped frames
		/// </summary>
		public bool HasSkippedFrames
		{
			get { return hasSkippedFrames; }
		}

		public bool IsExpandable
		{
			get
			{
				// Finalizers and Strings are matched exactly, so only those plain values are
				// blocked. Any kind with the Hidden bit set is not expandable.
				return itemType != SnapshotOptions.Finalizers && itemType != SnapshotOptions.Strings && ( itemType & SnapshotOptions.Hidden ) == 0;
			}
		}

		public AllocationComparisonTotals Own
		{
			get { return directAllocations; }
		}

		public AllocationComparisonTotals Indirect
		{
			get { return indirectAllocations; }
		}


		public AllocationComparisonTotals Total
		{
			get { return combinedAllocations; }
		}

		#endregion


		internal void AddChild( AllocationNode item )
		{
			item.parent = this;

			// Clearing the cached wrapper makes Children wrap the list again on its next read.
			readOnlyChildren = null;
			if( children == null )
				children = new List<AllocationNode>();
			children.Add( item );
			showAsExpandable = true;
		}

		internal void RemoveChild( AllocationNode item )
		{
			item.parent = null;

			readOnlyChildren = null;
			// This expects a child list to exist. Afterwards, expandability depends on whether any
			// children remain.
			children.Remove( item );
			showAsExpandable = children.Count > 0;
		}

		internal void AddChildren( ICollection<AllocationNode> items )
		{
			foreach( AllocationNode item in items )
				AddChild( item );
		}

		internal void SetChildren( ICollection<AllocationNode> items )
		{
			// An empty collection leaves the node with no list and not expandable. Old children
			// keep their parent links.
			children = null;
			readOnlyChildren = null;
			showAsExpandable = false;
			AddChildren( items );
		}

		internal void ApplyStatistics( GaltaVan.Profiler.Memory.ComparedAllocator allocator )
		{
			// Both flags can only be switched on; a later allocator never clears them. Totals only
			// add up, so applying the same allocator twice counts it twice.
			if( allocator.Truncated )
				this.isTruncated = true;

			if( allocator.HasSkippedFrames )
				hasSkippedFrames = true;

			directAllocations.Accumulate( allocator.DirectAllocations );
			indirectAllocations.Accumulate( allocator.IndirectAllocations );
			combinedAllocations.Accumulate( allocator.DirectAndChildAllocations );
		}


		#endregion

		#region IEquatable<AllocationNode> Members

		public bool Equals( AllocationNode other )
		{
			// The kinds must match exactly, including FlagCall. The switch then masks FlagCall off
			// to choose how identity is compared. Event data is compared by reference.
			if( other == null || this.itemType != other.itemType ) return false;

			switch( itemType & ~SnapshotOptions.FlagCall )
			{
			case SnapshotOptions.None:
			case SnapshotOptions.Fields:
			case SnapshotOptions.Properties:
			case SnapshotOptions.Values:
			case SnapshotOptions.Strings:
			case SnapshotOptions.Finalizers:
				return eventData == other.eventData;
			case SnapshotOptions.Arrays:
			case SnapshotOptions.Handles:
				// Parents are compared through Equals, so for nested Arrays or Handles nodes the
				// comparison keeps climbing the parent chain.
				return eventData == other.eventData && object.Equals( this.parent, other.parent );
			case SnapshotOptions.References:
			case SnapshotOptions.CallStacks:
				return this.name == other.name;
			default:
				return false;
			}
		}

		public override bool Equals( object obj )
		{
			return Equals( obj as AllocationNode );
		}

		public override int GetHashCode()
		{
			// The Arrays and Handles hash leaves out the parent. This stays consistent with
			// Equals, because equal nodes share event data. Unknown kinds throw here, while Equals
			// just returns false for them.
			switch( Kind & ~SnapshotOptions.FlagCall )
			{
			case SnapshotOptions.None:
			case SnapshotOptions.Fields:
			case SnapshotOptions.Properties:
			case SnapshotOptions.Values:
			case SnapshotOptions.Arrays:
			case SnapshotOptions.Strings:
			case SnapshotOptions.Handles:
			case SnapshotOptions.Finalizers:
				return itemType.GetHashCode() + (eventData != null ? eventData.GetHashCode() : 0);
			case SnapshotOptions.References:
			case SnapshotOptions.CallStacks:
				return itemType.GetHashCode() + (name != null ? name.GetHashCode() : 0);
			default:
				throw new InvalidOperationException( "Unexpected MethodsViewItem type" );
			}
		}

		#endregion
	}
}
