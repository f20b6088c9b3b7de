using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GaltaVan.Collections;
using GaltaVan.Profiler.Memory;

namespace ProfilerView.App
{
  /// <summary>
  /// Represents an item in the main method tree view.
  /// </summary>
  public sealed class CompareMethodsViewItem : IEquatable<CompareMethodsViewItem>
  {
    private MethodsViewItemType type;
    private string name;
    private string longName;
    private object data;
    private CompareMethodsViewItem parent;
    private List<CompareMethodsViewItem> children;
    private ReadOnlyCollection<CompareMethodsViewItem> readOnlyChildren;
    private bool isTruncated;
    private bool hasSkippedFrames;
    /// <summary>
    /// This starts true, so an item counts as expandable until it is told otherwise or its children
    /// are set.
    /// </summary>
    private bool hasChildren = true;
    private bool isIncluded = true;
    private CompareAllocationData directAllocations = new CompareAllocationData();
    private CompareAllocationData indirectAllocations = new CompareAllocationData();
    private CompareAllocationData totalAllocations = new CompareAllocationData();

    internal CompareMethodsViewItem( MethodsViewItemType type, string name, string longName, object data ) {
      this.type = type;
      // A null or empty name falls back to the other one. For example, (null, "A.B.M") gives Name
      // and LongName both "A.B.M". Only when both are missing do both become "", so neither
      // property is ever null after construction.
      if( string.IsNullOrEmpty( name ) && string.IsNullOrEmpty( longName ) ) {
        this.name = this.longName = "";
      } else {
        this.name = !string.IsNullOrEmpty( name ) ? name : longName;
        this.longName = !string.IsNullOrEmpty( longName ) ? longName : name;
      }
      this.data = data;
    }

    /// <summary>
    /// The single name goes in as the short name. The main constructor then copies it into
    /// LongName, so both are equal.
    /// </summary>
    internal CompareMethodsViewItem( MethodsViewItemType type, string longName )
      : this( type, longName, null, null ) {
    }

    internal CompareMethodsViewItem( MethodsViewItemType type, string longName, object data )
      : this( type, longName, null, data ) {
    }

    /// <summary>
    /// Gets this item's type.
    /// </summary>
    public MethodsViewItemType Type {
      get {
        return type;
      }
    }

    /// <summary>
    /// Gets whether one or more child items are missing as a result of the comparison truncating the data.
    /// </summary>
    public bool IsTruncated {
      get {
        return isTruncated;
      }
    }

    /// <summary>
    /// Gets this item's data.
    /// </summary>
    public object Data {
      get {
        return data;
      }
    }

    /// <summary>
    /// Gets the long name of this item (usually the full type/method name).
    /// </summary>
    public string LongName {
      get {
        return longName;
      }

      internal set {
        longName = value;
      }
    }

    /// <summary>
    /// Gets the short name of this item (usually the type/method name without namespace/type name)
    /// </summary>
    public string Name {
      get {
        return name;
      }

      internal set {
        name = value;
      }
    }

    /// <summary>
    /// Gets the parent item, or <c>null</c> if this is a root item.
    /// </summary>
    public CompareMethodsViewItem Parent {
      get {
        return parent;
      }
    }

    /// <summary>
    /// Gets a read-only collection of child items of this item.
    /// </summary>
    public ReadOnlyCollection<CompareMethodsViewItem> Children {
      get {
        // The wrapper is cached. Every method that changes children clears it so the next read
        // builds a new one. Without that, an item first read with no children would keep its empty
        // wrapper after children are added.
        if( this.readOnlyChildren == null ) {
          if( children != null ) {
            this.readOnlyChildren = new ReadOnlyCollection<CompareMethodsViewItem>( children );
          } else {
            this.readOnlyChildren = new ReadOnlyCollection<CompareMethodsViewItem>( ArrayUtilities<CompareMethodsViewItem>.Empty );
          }
        }

        return this.readOnlyChildren;
      }
    }

    /// <summary>
    /// Gets or sets whether this tree item has child items.
    /// </summary>
    public bool HasChildren {
      get {
        return hasChildren;
      }

      internal set {
        if( hasChildren != value ) {
          hasChildren = value;
          if( !hasChildren ) {
            children = null;
          }
        }
      }
    }

    internal bool IsIncluded {
      get {
        return isIncluded;
      }

      set {
        if( isIncluded != value ) {
          isIncluded = value;
        }
      }
    }

    /// <summary>
    /// Gets wether the sample has skipped frame.
    /// </summary>
    /// <remarks>
    /// A method may no longer be on the stack when control returns to the profiler, which results in one or more method calls being skipped.
    /// </remarks>
    public bool HasSkippedFrames {
      get {
        return hasSkippedFrames;
      }
    }

    /// <summary>
    /// Gets whether the item's line numbers can be obtained via the <see cref="Data"/> property.
    /// </summary>
    public bool HasLineNumbers {
      get {
        // Reversed is a flag bit. Any reversed item reports no line numbers, whatever its base
        // type.
        return type != MethodsViewItemType.Module && type != MethodsViewItemType.Type && ( type & MethodsViewItemType.Reversed ) == 0;
      }
    }

    /// <summary>
    /// Gets the allocations directly made in this item (in bytes).
    /// </summary>
    public CompareAllocationData DirectAllocations {
      get {
        return directAllocations;
      }
    }

    /// <summary>
    /// Gets the allocations indirectly through child items in bytes.
    /// </summary>
    public CompareAllocationData IndirectAllocations {
      get {
        return indirectAllocations;
      }
    }

    /// <summary>
    /// Gets the total allocations (directly and indirectly through child items).
    /// </summary>
    public CompareAllocationData TotalAllocations {
      get {
        return totalAllocations;
      }
    }

    internal void AddChild( CompareMethodsViewItem child ) {
      child.parent = this;
      this.readOnlyChildren = null;
      if( children == null ) {
        children = new List<CompareMethodsViewItem>();
      }

      children.Add( child );
      this.hasChildren = true;
    }

    internal void RemoveChild( CompareMethodsViewItem child ) {
      child.parent = null;
      this.readOnlyChildren = null;
      // This requires a prior AddChild. With no children list, it throws. Removing the last child
      // clears HasChildren.
      this.children.Remove( child );
      this.hasChildren = this.children.Count > 0;
    }

    internal void AddChildren( ICollection<CompareMethodsViewItem> items ) {
      foreach( CompareMethodsViewItem child in items ) {
        this.AddChild( child );
      }
    }

    internal void SetChildren( ICollection<CompareMethodsViewItem> items ) {
      // This resets first so the items replace the old children instead of appending. An empty
      // collection leaves HasChildren false.
      this.children = null;
      this.readOnlyChildren = null;
      this.hasChildren = false;
      this.AddChildren( items );
    }

    internal void AddAllocator( ComparedAllocator allocator ) {
      // The flags are only ever set, never cleared, so one truncated or skipped-frame allocator
      // marks the item for good.
      if( allocator.Truncated ) {
        isTruncated = true;
      }
      if( allocator.HasSkippedFrames ) {
        hasSkippedFrames = true;
      }
      // Each call accumulates into the running figures, so several allocators can sum into one
      // item.
      directAllocations.Add( allocator.DirectAllocations );
      indirectAllocations.Add( allocator.IndirectAllocations );
      totalAllocations.Add( allocator.DirectAndChildAllocations );
    }

    /// <summary>
    /// Indicates whether a specified instance is equal to this instance.
    /// </summary>
    /// <param name="item">The <see cref="T:CompareMethodsViewItem"/>  object to compare to this instance.</param>
    public bool Equals( CompareMethodsViewItem item ) {
      if( item != null && this.type == item.type ) {
        // Reversed is masked off so reversed and plain variants share one case. The exact type
        // check above still keeps a reversed item from equalling a plain one. Any type not listed
        // falls through to false.
        switch( this.type & ~MethodsViewItemType.Reversed ) {
          case MethodsViewItemType.Method:
          case MethodsViewItemType.Allocator:
          case MethodsViewItemType.AllocationStack:
          case MethodsViewItemType.Frame:
          case MethodsViewItemType.Type:
          case MethodsViewItemType.Module:
            // Data is compared by reference, not with Equals.
            return this.data == item.data;
          case MethodsViewItemType.Caller:
          case MethodsViewItemType.Callee:
            // For these types the parent is compared with Equals too, which recurses up the parent
            // chain. Identical data under different parents stays distinct.
            return this.data == item.data && object.Equals( this.parent, item.parent );
          case MethodsViewItemType.Namespace:
          case MethodsViewItemType.Group:
            return this.name == item.name;
        }
      }

      return false;
    }

    /// <summary>
    /// Indicates whether this instance and a specified object are equal.
    /// </summary>
    /// <param name="obj">The <see cref="T:CompareMethodsViewItem"/> to compare with this instance.</param>
    /// <returns>A value indicating whether the specified object is equal to this instance.</returns>
    public override bool Equals( object obj ) {
      return this.Equals( obj as CompareMethodsViewItem );
    }

    public override int GetHashCode() {
      switch( ( Type ) & ~MethodsViewItemType.Reversed ) {
        case MethodsViewItemType.Method:
        case MethodsViewItemType.Allocator:
        case MethodsViewItemType.AllocationStack:
        case MethodsViewItemType.Frame:
        case MethodsViewItemType.Caller:
        case MethodsViewItemType.Type:
        case MethodsViewItemType.Callee:
        case MethodsViewItemType.Module:
          // The parent is left out for Caller and Callee. Items that are equal share the same data
          // reference, so their hashes still match.
          return type.GetHashCode() + ( data != null ? data.GetHashCode() : 0 );
        case MethodsViewItemType.Namespace:
        case MethodsViewItemType.Group:
          return type.GetHashCode() + ( name != null ? name.GetHashCode() : 0 );
        default:
          // Types that Equals does not list throw here, so such items cannot be used as hash keys.
          throw new InvalidOperationException( "Unexpected MethodsViewItem type" );
      }
    }
  }
}
