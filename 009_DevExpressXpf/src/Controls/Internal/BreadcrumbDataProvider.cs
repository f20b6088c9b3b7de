/*
 * Data providers turn the controller's source collection into breadcrumb roots, children and item
 * paths. The base class wraps the source as an IBindingList and forwards item-level list changes
 * to the controller's RefreshData, and Destroy unsubscribes. The self-referencing provider links
 * items through key and parent member values, rebuilds parent and children maps on each refresh,
 * then picks one root for each group of linked items.
 */
using DevExpress.Mvvm.Native;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DevExpress.Xpf.Controls.Internal {
    public abstract class BreadcrumbBaseDataProvider : IBreadcrumbDataProvider {
        /// <summary>
        /// Schema changes, as opposed to item changes, do not trigger a refresh.
        /// </summary>
        private static ListChangedType[] IgnoredChangedTypes = new[] { ListChangedType.PropertyDescriptorAdded, ListChangedType.PropertyDescriptorDeleted, ListChangedType.PropertyDescriptorChanged };

        IEnumerable<object> originSource;
        public abstract IEnumerable<object> Roots { get; }
        protected BreadcrumbDataController Controller { get; }
        public IEnumerable<object> OriginSource {
            get { return originSource; }
            set {
                // A null source is stored as an empty array.
                SetPropertyHelper.Set(ref originSource, value ?? EmptyArray<object>.Instance, () => OnOriginSourceChanged());
            }
        }
        IBindingList SourceList { get; set; }

        public BreadcrumbBaseDataProvider(BreadcrumbDataController controller) {
            Controller = controller;
        }
        void OnOriginSourceChanged() {
            // Detaching from the old list before replacing it keeps a discarded source from
            // triggering refreshes.
            DetachSourceListChanged();
            SourceList = BreadcrumbDataController.ExtractListSource(OriginSource);
            AttachSourceListChanged();
            OnOriginSourceChangedOverride();
        }

        private void AttachSourceListChanged() {
            if (SourceList != null)
                SourceList.ListChanged += OnOriginListChanged;
        }

        private void DetachSourceListChanged() {
            if (SourceList != null)
                SourceList.ListChanged -= OnOriginListChanged;
        }

        protected virtual void OnOriginSourceChangedOverride() {
            RefreshData();
        }

        void OnOriginListChanged(object sender, ListChangedEventArgs e) {
            if (IgnoredChangedTypes.Contains(e.ListChangedType))
                return;
            OnOriginListChangedOverride();
        }

        protected virtual void OnOriginListChangedOverride() {
            // Routed through the controller so the refresh goes through its locker and node update
            // rather than only rebuilding provider data.
            Controller.RefreshData();
        }

        public virtual void RefreshData() { }

        public abstract IEnumerable<object> FindPath(object item);

        public abstract IEnumerable<object> GetChildren(object item);
        public void Destroy() {
            DetachSourceListChanged();
        }
    }

    public class BreadcrumbSelfReferenceDataProvider : BreadcrumbBaseDataProvider {
        
        /// <summary>
        /// Keyed by parent item; each entry lists that item's child items.
        /// </summary>
        Dictionary<object, List<object>> ChildrenMap;
        /// <summary>
        /// Each item mapped to its parent item, or to null when it has none.
        /// </summary>
        Dictionary<object, object> ParentMap;

        string KeyMember { get; }
        string ParentMember { get; }

        object[] RootsCollection { get; set; }
        public override IEnumerable<object> Roots {
            get { return RootsCollection; }
        }
        public BreadcrumbSelfReferenceDataProvider(BreadcrumbDataController controller, string keyMember, string parentMember) : base(controller) {
            KeyMember = keyMember;
            ParentMember = parentMember;
            ChildrenMap = new Dictionary<object, List<object>>();
            ParentMap = new Dictionary<object, object>();
            // Assigned last, after the maps exist, because the setter can refresh data, which
            // fills those maps.
            OriginSource = controller.Source;
        }
        public override void RefreshData() {
            RefreshHierarchy();
            UpdateRoot();
        }
        void RefreshHierarchy() {
            ChildrenMap.Clear();
            ParentMap.Clear();
            // accessor maps an item to its parent item itself, not to the parent's key.
            var accessor = GetSelfReferenceAccessor(OriginSource, KeyMember, ParentMember);
            foreach (var item in OriginSource) {
                var key = accessor(item);
                if (key != null)
                    ChildrenMap.GetOrAdd(key, () => new List<object>()).Add(item);
                ParentMap[item] = key;
            }
        }

        private static Func<object, object> GetSelfReferenceAccessor(IEnumerable<object> source, string keyMemberPath, string parentMemberPath) {
            // Items whose key member can't be read or is null use themselves as key; two items
            // with equal keys make ToDictionary throw.
            var keysMap = source.Select(x => Tuple.Create(GetKey(x, keyMemberPath), x)).ToDictionary(x => x.Item1, x => x.Item2);
            // Null when the parent member is missing or null, or when no item has that key.
            return item => GetParentKey(item, parentMemberPath).With(x => keysMap.GetValueOrDefault(x));
        }
        static object GetKey(object item, string keyMember) {
            var value = PropertyDescriptorHelper.TryGetMemberValue(item, keyMember);
            return value.Match(x => x, item) ?? item;
        }
        static object GetParentKey(object item, string parentMember) {
            return PropertyDescriptorHelper.TryGetMemberValue(item, parentMember).GetValueOrDefault(null);
        }
        void UpdateRoot() {
            RootsCollection = ChooseRoots(OriginSource, x => ParentMap[x], x => GetChildrenList(x));
        }
        static object[] ChooseRoots(IEnumerable<object> source, Func<object, object> getParent, Func<object, List<object>> getChildren) {
            HashSet<object> currectSet = new HashSet<object>(source);
            List<object> roots = new List<object>();
            while (currectSet.Any()) {
                // Any parentless item outranks every item with a parent, because int.MaxValue is
                // added to its score; ties break on child count. E.g. a parentless item with 2
                // children scores 2147483649, while an item with a parent and 1 child scores 1.
                var max = currectSet.MaxBy(x => getParent(x) == null ? (long)int.MaxValue + getChildren(x).Count : getChildren(x).Count);
                roots.Add(max);
                // The chosen item is always among those removed, so each pass shrinks the set and
                // the loop ends.
                currectSet.ExceptWith(ExtractConnectedElements(max, getParent, getChildren));
            }
            return roots.ToArray();
        }
        /// <summary>
        /// Depth-first walk from root through getChildren, skipping items already seen; returns
        /// every item reached, root included.
        /// </summary>
        static IEnumerable<object> ExtractConnectedElements(object root, Func<object, object> getParent, Func<object, IEnumerable<object>> getChildren) {
            Stack<object> stack = new Stack<object>();
            HashSet<object> viewedElements = new HashSet<object>();
            stack.Push(root);
            while (stack.Any()) {
                var current = stack.Pop();
                if (!viewedElements.Contains(current))
                    viewedElements.Add(current);
                var parent = getParent(current);
                if (parent != null && !viewedElements.Contains(current))
                    stack.Push(parent);
                getChildren(current).Where(x => !viewedElements.Contains(x)).ForEach(stack.Push);
            }
            return viewedElements.ToArray();
        }
        
        /// <summary>
        /// Builds the chain top first by walking ParentMap upward, stopping at a root, a null
        /// parent or a repeated item; e.g. C→B→A with A a root gives [A, B, C]. Items unknown to
        /// ParentMap give null.
        /// </summary>
        public override IEnumerable<object> FindPath(object item) {
            if (!ParentMap.ContainsKey(item))
                return null;
            List<object> ret = new List<object>(); ;
            var currentItem = item;
            while (currentItem != null && !ret.Contains(currentItem)) {
                ret.Insert(0, currentItem);
                if (Roots.Contains(currentItem))
                    break;
                currentItem = ParentMap[currentItem];
            }
            return ret;
        }
        public override IEnumerable<object> GetChildren(object item) {
            return GetChildrenList(item);
        }
        List<object> GetChildrenList(object item) {
            // Items without children get a fresh empty list.
            return ChildrenMap.GetValueOrDefault(item) ?? new List<object>();
        }
    }
}
