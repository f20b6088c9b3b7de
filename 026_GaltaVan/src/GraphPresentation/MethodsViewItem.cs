/*
 * A tree node for a methods view holds a kind, two names, an associated object, parent and child
 * links, and three allocation-count objects. Children are attached through AddChild, AddChildren
 * or ReplaceChildren, which set each child's parent and drop the cached read-only wrapper that
 * Children rebuilds on demand. ApplyAllocations makes the truncated and skipped-frame flags true
 * when the allocator reports them, and passes its three counts to the matching AllocationCounts
 * through QIQ. Equality and hashing branch on the kind with the O bit masked off.
 */
using GaltaVan.Collections;
using GaltaVan.Profiler.Memory;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
namespace GraphPresentation {
	public sealed class MethodsViewItem:IEquatable<MethodsViewItem> {
		private ItemKind kind;
		private string displayName, qualifiedName;
		private object item;
		private MethodsViewItem parent;
		private List<MethodsViewItem> children;
		private ReadOnlyCollection<MethodsViewItem> readOnlyChildren;
		private bool truncated, hasSkippedFrames, childrenLoaded=true, isExpanded=true;
		private AllocationCounts directAllocations=new AllocationCounts();
		private AllocationCounts indirectAllocations=new AllocationCounts();
		private AllocationCounts totalAllocations=new AllocationCounts();
		internal MethodsViewItem(ItemKind kind,string displayName,string qualifiedName,object item){
			this.kind=kind;
			// Each missing name falls back to the other. For example, displayName "Foo" with a
			// null qualifiedName gives "Foo" for both, and two null or empty names give "" for
			// both.
			if(string.IsNullOrEmpty(displayName)&&string.IsNullOrEmpty(qualifiedName)){
				this.displayName=this.qualifiedName="";
			}else{
				this.displayName=!string.IsNullOrEmpty(displayName)?displayName:qualifiedName;
				this.qualifiedName=!string.IsNullOrEmpty(qualifiedName)?qualifiedName:displayName;
			}
			this.item=item;
		}
		internal MethodsViewItem(ItemKind kind,string displayName):this(kind,displayName,null,null){}
		internal MethodsViewItem(ItemKind kind,string displayName,object item):this(kind,displayName,null,item){}
		public ItemKind Kind{
			get{
				return kind;
			}
		}
		public bool Truncated{
			get{
				return truncated;
			}
		}
		public object Item{
			get{
				return item;
			}
		}
		public string QualifiedName{
			get{
				return qualifiedName;
			}
			internal set{
				qualifiedName=value;
			}
		}
		public string DisplayName{
			get{
				return displayName;
			}
			internal set{
				displayName=value;
			}
		}
		public MethodsViewItem Parent{
			get{
				return parent;
			}
		}
		public ReadOnlyCollection<MethodsViewItem> Children{
			get{
				// The wrapper is cached until a child change sets it to null. With no list, it
				// wraps an empty array, so callers never get null.
				if(readOnlyChildren==null){
					if(children!=null)readOnlyChildren=new ReadOnlyCollection<MethodsViewItem>(children);
					else readOnlyChildren=new ReadOnlyCollection<MethodsViewItem>(ArrayUtilities<MethodsViewItem>.Empty);
				}
				return readOnlyChildren;
			}
		}
		public bool ChildrenLoaded{
			get{
				return childrenLoaded;
			}
			internal set{
				if(childrenLoaded!=value){
					childrenLoaded=value;
					// Setting this to false discards the child list, but setting it to true does
					// not create one.
					if(!childrenLoaded){
						children=null;
						readOnlyChildren=null;
					}
				}
			}
		}
		internal bool IsExpanded{
			get{
				return isExpanded;
			}
			set{
				if(isExpanded!=value){
					isExpanded=value;
				}
			}
		}
		public bool HasSkippedFrames{
			get{
				return hasSkippedFrames;
			}
		}
		public bool IsSelectable{
			get{
				// The node is not selectable when its kind is W or k, or has any c bit set.
				return kind!=ItemKind.W&&kind!=ItemKind.k&&(kind&ItemKind.c)==0;
			}
		}
		public AllocationCounts DirectAllocations{
			get{
				return directAllocations;
			}
		}
		public AllocationCounts IndirectAllocations{
			get{
				return indirectAllocations;
			}
		}
		public AllocationCounts TotalAllocations{
			get{
				return totalAllocations;
			}
		}
		internal void AddChild(MethodsViewItem child){
			// The cached wrapper is cleared first so the next read of Children wraps the current
			// list.
			child.parent=this;
			readOnlyChildren=null;
			if(children==null)children=new List<MethodsViewItem>();
			children.Add(child);
			childrenLoaded=true;
		}
		internal void RemoveChild(MethodsViewItem child){
			// At least one earlier AddChild is needed, since the list is used without a null
			// check. Removing the last child also makes ChildrenLoaded false.
			child.parent=null;
			readOnlyChildren=null;
			children.Remove(child);
			childrenLoaded=children.Count>0;
		}
		internal void AddChildren(ICollection<MethodsViewItem> newChildren){
			foreach(MethodsViewItem child in newChildren){
				AddChild(child);
			}
		}
		internal void ReplaceChildren(ICollection<MethodsViewItem> newChildren){
			children=null;
			readOnlyChildren=null;
			// AddChild sets ChildrenLoaded back to true only if newChildren has an element. An
			// empty collection leaves the node with no list and ChildrenLoaded false.
			childrenLoaded=false;
			AddChildren(newChildren);
		}
		internal void ApplyAllocations(ComparedAllocator allocator){
			// These flags are only ever set here and never cleared, so one truncated allocator
			// marks the node for good.
			if(allocator.Truncated){
				truncated=true;
			}
			if(allocator.HasSkippedFrames){
				hasSkippedFrames=true;
			}
			directAllocations.QIQ(allocator.DirectAllocations);
			indirectAllocations.QIQ(allocator.IndirectAllocations);
			totalAllocations.QIQ(allocator.DirectAndChildAllocations);
		}
		public bool Equals(MethodsViewItem other){
			if(other!=null&&kind==other.kind){
				switch((kind&~ItemKind.O)){
					case ItemKind.x:
					case ItemKind.A:
					case ItemKind.u:
					case ItemKind.n:
					case ItemKind.k:
					case ItemKind.W:
						return item==other.item;
					case ItemKind.j:
					case ItemKind.I:
						return item==other.item&&object.Equals(parent,other.parent);
					case ItemKind.F:
					case ItemKind.y:
						return displayName==other.displayName;
				}
			}
			return false;
		}
		public override bool Equals(object obj){
			return Equals(obj as MethodsViewItem);
		}
		public override int GetHashCode(){
			switch(Kind&~ItemKind.O){
				case ItemKind.x:
				case ItemKind.A:
				case ItemKind.u:
				case ItemKind.n:
				case ItemKind.j:
				case ItemKind.k:
				case ItemKind.I:
				case ItemKind.W:
					return kind.GetHashCode()+(item!=null?item.GetHashCode():0);
				case ItemKind.F:
				case ItemKind.y:
					return kind.GetHashCode()+(displayName!=null?displayName.GetHashCode():0);
				default:
				throw new InvalidOperationException("Unexpected MethodsViewItem type");
			}
		}
	}
}
