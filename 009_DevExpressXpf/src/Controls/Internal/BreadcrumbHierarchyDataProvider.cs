/*
 * Supplies breadcrumb data from a hierarchy. Roots are copied from the controller's source, and
 * children come from a supplied accessor delegate. FindPath returns the chain from a root down to
 * a given item. With a parent member name, it builds that chain by reading the parent property
 * upward. Without one, it searches level by level over lazily built TreeItem wrappers that
 * remember their parent, so a match can be traced back to its root. The plain-list subclass gives
 * every item no children, so only roots can be found.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm.Native;

namespace DevExpress.Xpf.Controls.Internal {
    public class BreadcrumbHierarchyDataProvider : BreadcrumbBaseDataProvider {
        string ParentMember { get; }
        HierarchyChildrenAccessor ChildrenAccessor { get; }
        Collection<object> RootsCollection { get; }
        public override IEnumerable<object> Roots {
            get {
                return RootsCollection;
            }
        }
        TreeItem[] RootItems { get; set; }
        public BreadcrumbHierarchyDataProvider(BreadcrumbDataController controller, string parentMember, HierarchyChildrenAccessor childrenAccessor)
            : base(controller)
        {
            ParentMember = parentMember;
            ChildrenAccessor = childrenAccessor;
            RootsCollection = new Collection<object>();
            // Roots stays empty until RefreshData copies the source into it.
            OriginSource = controller.Source;
        }
        public override void RefreshData() {
            RootsCollection.Clear();
            OriginSource.ForEach(root => RootsCollection.Add(root));
            // New root wrappers replace the old ones, so children built before a refresh are not
            // reused.
            RootItems = RootsCollection.Select(x => new TreeItem(null, x)).ToArray();
        }
        public override IEnumerable<object> FindPath(object item) {
            if (ParentMember != null)
                return item.Unfold(x => PropertyDescriptorHelper.TryGetMemberValue(x, ParentMember).GetValueOrDefault(), x => x == null).Reverse();
            IEnumerable<TreeItem> currentNodesToCheck = GetRootItems();
            // TreeItem does not override equality, so the set compares wrappers by reference.
            HashSet<TreeItem> cache = new HashSet<TreeItem>();
            while (currentNodesToCheck.Any()) {
                foreach (TreeItem x in currentNodesToCheck) {
                    // object.Equals lets items that override Equals match by value; the search
                    // runs level by level, so a match at the shallowest depth is returned.
                    if(object.Equals(item, x.Item)) {
                        return x.Unfold(y => y.Parent, y => y == null)
                            .Select(y => y.Item)
                            .Reverse();
                    }
                    // Children are fetched once per wrapper and kept for later searches.
                    if (x.IsChildItemsCreated == false)
                        x.CreateChildItems(GetChildren(x.Item));
                    cache.Add(x);
                }
                // ToArray fixes the next level before the loop inspects it, instead of evaluating
                // the query again on each pass.
                currentNodesToCheck = currentNodesToCheck.SelectMany(current => current.ChildItems.Where(childItem => !cache.Contains(childItem))).ToArray();
            }
            // An item that is not found gives null, not an empty sequence.
            return null;
        }
        IEnumerable<TreeItem> GetRootItems() {
            // This builds the wrappers when FindPath runs before any RefreshData.
            if (RootItems == null)
                RootItems = RootsCollection.Select(x => new TreeItem(null, x)).ToArray();
            return RootItems;
        }
        public override IEnumerable<object> GetChildren(object item) {
            return ChildrenAccessor(item);
        }
        class TreeItem {
            public TreeItem Parent { get; }
            public object Item { get; }
            public bool IsChildItemsCreated { get; private set; }
            public TreeItem[] ChildItems { get; private set; }
            public TreeItem(TreeItem parent, object item) {
                Parent = parent;
                Item = item;
                IsChildItemsCreated = false;
            }
            public void CreateChildItems(IEnumerable<object> childItems) {
                ChildItems = childItems.Select(x => new TreeItem(this, x)).ToArray();
                IsChildItemsCreated = true;
            }
        }
    }
    public class BreadcrumbPlainListDataProvider : BreadcrumbHierarchyDataProvider {
        /// <summary>
        /// The accessor ignores its argument and returns an empty array, so no item has children.
        /// </summary>
        public BreadcrumbPlainListDataProvider(BreadcrumbDataController controller) : base(controller, null, _ => EmptyArray<object>.Instance) {
        }
    }
}
