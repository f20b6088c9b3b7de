/*
 * Keeps the breadcrumb's selection, navigation and history in step with a source collection read
 * through an IBreadcrumbDataAdapter. The adapter's child and parent settings pick one of three
 * data providers, which turn Source into roots, children and item paths; nodes are built from the
 * item chains a provider or the adapter returns. Adapter property changes, Source changes and
 * RefreshData each pass through UpdateLocker and then UpdateNodes, which may clear history,
 * rebuilds root children and re-resolves the selection. Selected nodes are appended to
 * HistoryNodes only when AllowFillHistory is on and no HistoryChanging handler cancels.
 */
using DevExpress.Data.Helpers;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace DevExpress.Xpf.Controls.Internal {
    public class BreadcrumbDataController {
        /// <summary>
        /// Raised before history is cleared or a node is added; setting Cancel leaves history
        /// unchanged. Node is null for the Clear reason.
        /// </summary>
        public class HistoryChangingEventArgs : CancelEventArgs {
            public BreadcrumbHistoryNode Node { get;}
            public BreadcrumbHistoryChangingReason Reason { get; }

            internal HistoryChangingEventArgs(object source, BreadcrumbHistoryNode node, BreadcrumbHistoryChangingReason reason) {
                Node = node;
                Reason = reason;
            }
        }
        /// <summary>
        /// Records how the selection was made so RestoreSelection can rebuild it the same way: Item
        /// re-finds one item through the data provider, Items replays the item chain of the old
        /// node path.
        /// </summary>
        enum SelectionChangedKind { Item, Items }
        internal enum UpdateNodeProperty { Text, Image, HasChildren, Children }

        private string pathSeparator;
        private bool allowFillHistory;
        private IEnumerable<object> source;
        private string emptyItemText;
        /// <summary>
        /// Built in the constructor; each runs its change and then UpdateNodes.
        /// </summary>
        private BreadcrumbLockerAction DataAdapterPropertyChangedAction;
        private BreadcrumbLockerAction SourceChangedAction;
        private BreadcrumbLockerAction RefreshDataAction;

        public IBreadcrumbDataAdapter DataAdapter { get; }
        public IBreadcrumbDataProvider DataProvider { get; private set; }
        public string PathSeparator {
            get { return pathSeparator; }
            set {
                SetPropertyHelper.Set(ref pathSeparator, value, (oldValue, newValue) => OnPathSeparatorChanged(oldValue));
            }
        }
        public bool AllowFillHistory {
            get { return allowFillHistory; }
            set {
                SetPropertyHelper.Set(ref allowFillHistory, value, OnAllowFillHistoryChanged);
            }
        }
        public IEnumerable<object> Source {
            get { return source; }
            set {
                SetPropertyHelper.Set(ref source, value, OnSourceChanged);
            }
        }
        public BreadcrumbRootNode RootNode { get; }
        public BreadcrumbHistoryNodeCollection HistoryNodes;
        public BreadcrumbNode SelectedNode { get; private set; }
        public BreadcrumbNode NavigatedNode { get; set; }
        SelectionChangedKind SelectionKind { get; set; }
        public string EmptySelectionText {
            get { return emptyItemText; }
            set { SetPropertyHelper.Set(ref emptyItemText, value, OnEmptyItemTextChanged); }
        }
        /// <summary>
        /// The root node stands for "nothing selected": UpdateSelection substitutes it for a null
        /// node.
        /// </summary>
        public bool IsEmptySelection { get { return SelectedNode is BreadcrumbRootNode; } }
        BreadcrumbLocker UpdateLocker { get; }

        public event EventHandler<HistoryChangingEventArgs> HistoryChanging;

        public BreadcrumbDataController(IBreadcrumbDataAdapter dataAdapter, string separator, bool allowFillHistory) {
            // HistoryNodes must exist before AllowFillHistory and PathSeparator are set, because
            // their change handlers clear or rewrite history.
            HistoryNodes = new BreadcrumbHistoryNodeCollection();
            AllowFillHistory = allowFillHistory;
            PathSeparator = separator;
            DataAdapter = dataAdapter;
            DataAdapter.PropertyChanged += OnDataAdapterPropertyChanged;
            UpdateLocker = new BreadcrumbLocker();
            DataAdapterPropertyChangedAction = CreateUpdateAction(UpdateDataProvider, 2);
            SourceChangedAction = CreateUpdateAction(() => { DataProvider.OriginSource = Source; }, 1);
            RefreshDataAction = CreateUpdateAction(() => { DataProvider.RefreshData(); }, 0);
            // The provider is created directly rather than through an update action, because
            // UpdateNodes needs RootNode, which is built only afterwards; RootNode in turn must
            // exist before SelectEmptyNode selects it.
            UpdateDataProvider();
            RootNode = new BreadcrumbRootNode(this);
            SelectEmptyNode();
        }

        /// <summary>
        /// Wraps a data change so that it is always followed by UpdateNodes; weight is passed to
        /// the locker unchanged.
        /// </summary>
        private BreadcrumbLockerAction CreateUpdateAction(Action action, int weight) {
            return new BreadcrumbLockerAction(() => {
                action();
                UpdateNodes();
            }, weight);
        }
        /// <summary>
        /// Turning history off empties it at once.
        /// </summary>
        private void OnAllowFillHistoryChanged() {
            if (!AllowFillHistory)
                ClearHistory();
        }
        /// <summary>
        /// Existing history paths are rewritten from the old separator to the new one.
        /// </summary>
        private void OnPathSeparatorChanged(string oldSeparator) {
            UpdateHistory(oldSeparator);
        }
        private void OnDataAdapterPropertyChanged(object sender, PropertyChangedEventArgs e) {
            UpdateLocker.DoOrPostpone(DataAdapterPropertyChangedAction);
        }
        void OnSourceChanged() {
            UpdateLocker.DoOrPostpone(SourceChangedAction);
        }
        void OnEmptyItemTextChanged() {
            if (IsEmptySelection)
                SelectedNode.UpdateProperty(UpdateNodeProperty.Text);
        }
        /// <summary>
        /// Old nodes hold stale items after a data change, so history may be cleared (subject to
        /// HistoryChanging), the root's children are rebuilt, the selection is resolved again, and
        /// NavigatedNode is dropped so the next Navigate resolves it from the new data.
        /// </summary>
        void UpdateNodes() {
            TryClearHistory();
            RootNode.UpdateProperty(UpdateNodeProperty.Children);
            RestoreSelection();
            NavigatedNode = null;
        }
        void RestoreSelection() {
            if (IsEmptySelection) {
                SelectEmptyNode();
                return;
            }
            // Item re-finds the selected item through DataProvider.FindPath; Items rebuilds a node
            // chain from the items along the old node path, top ancestor first.
            switch (SelectionKind) {
                case SelectionChangedKind.Item:
                    SelectItem(SelectedNode.Item);
                    break;
                case SelectionChangedKind.Items:
                    SelectItems(GetNodesPath(SelectedNode).Select(x => x.Item));
                    break;
                default:
                    throw new Exception("SelectionChangedKind");
            }

        }

        /// <summary>
        /// Locks UpdateLocker, which DoOrPostpone consults before running an update action; pair
        /// each call with EndDataInit.
        /// </summary>
        public void BeginDataInit() {
            UpdateLocker.Lock();
        }

        public void EndDataInit() {
            UpdateLocker.Unlock();
        }

        public void RefreshData() {
            UpdateLocker.DoOrPostpone(RefreshDataAction);
        }

        void UpdateDataProvider() {
            // The old provider is destroyed first so it unsubscribes from its source list's
            // ListChanged event before being replaced.
            DataProvider?.Destroy();
            DataProvider = CreateDataProvider();
        }

        IBreadcrumbDataProvider CreateDataProvider() {
            // ChildSelector or ChildMember selects a hierarchical provider; otherwise ParentMember
            // selects a self-referencing one built from key and parent members; otherwise the
            // source is treated as a flat list.
            if (DataAdapter.ChildSelector != null || DataAdapter.ChildMember != null)
                return new BreadcrumbHierarchyDataProvider(this, DataAdapter.ParentMember, DataAdapter.GetHierarchyChildrenAccessor());
            if (DataAdapter.ParentMember != null)
                return new BreadcrumbSelfReferenceDataProvider(this, DataAdapter.KeyMember, DataAdapter.ParentMember);
            return new BreadcrumbPlainListDataProvider(this);
        }




        public void SelectItem(object item) {
            UpdateSelection(FindItem(item), SelectionChangedKind.Item, BreadcrumbHistoryChangingReason.SelectItem);
        }
        public void SelectNode(BreadcrumbNode node, BreadcrumbHistoryChangingReason reason = BreadcrumbHistoryChangingReason.SelectNode)
        {
            UpdateSelection(node, SelectionChangedKind.Item, reason);
        }
        public void SelectItems(IEnumerable<object> items) {
            UpdateSelection(FindItems(items), SelectionChangedKind.Items, BreadcrumbHistoryChangingReason.SelectItems);
        }
        /// <summary>
        /// One trailing separator is dropped, e.g. "A/B/" with "/" becomes [A, B]. The adapter's
        /// QueryPath is tried first and yields an item chain (kind Items); otherwise child nodes
        /// are matched by text from the root down (kind Item).
        /// </summary>
        public void SelectPath(string path) {
            var splintedPath = SplitPath(path, PathSeparator, true);
            var node = QueryPath(splintedPath);
            if (node != null) {
                UpdateSelection(node, SelectionChangedKind.Items, BreadcrumbHistoryChangingReason.SelectPath);
                return;
            }
            UpdateSelection(FindNode(splintedPath), SelectionChangedKind.Item, BreadcrumbHistoryChangingReason.SelectPath);
        }

        private void SelectEmptyNode() {
            UpdateSelection(null, SelectionChangedKind.Item, BreadcrumbHistoryChangingReason.SelectNode);
        }

        void UpdateSelection(BreadcrumbNode selectedNode, SelectionChangedKind kind, BreadcrumbHistoryChangingReason reason) {
            // A null node, as from a failed lookup, falls back to the root node, which makes
            // IsEmptySelection true.
            SelectedNode = selectedNode ?? GetEmptySelectionNode();
            SelectionKind = kind;
            AddSelectedNodeToHistory(reason);
        }





        public ReadOnlyCollection<BreadcrumbPathNode> Navigate(string path) {
            // The last segment is a prefix filter, not a node: with "/" as separator, "A/B/c"
            // gives innerPath [A, B] and filter "c", while "A/B/" gives filter "" and lists every
            // child of B. A null or empty path leaves innerPath empty, so the root's children are
            // listed.
            var splintedPath = SplitPath(path, PathSeparator, false);
            var innerPath = splintedPath.Take(splintedPath.Length - 1).ToArray();
            var filtrationString = splintedPath.LastOrDefault() ?? string.Empty;
            // A previously navigated node is reused while its text path matches innerPath
            // case-insensitively; otherwise innerPath is resolved through the adapter query, then
            // by node text.
            if (NavigatedNode == null || ShouldUpdateNavigatedNode(GetPath(NavigatedNode).ToArray(), innerPath)) {
                var node = QueryPath(innerPath) ?? FindNode(innerPath);
                // An unresolved non-empty path leaves NavigatedNode null, so Navigate returns
                // null; only an empty innerPath falls back to the root.
                if (node == null) {
                    node = innerPath.Any() ? null : RootNode as BreadcrumbNode;
                }
                NavigatedNode = node;
            }

            Func<BreadcrumbNode, bool> condition = (node) => {
                return node.Text.StartsWith(filtrationString, StringComparison.InvariantCultureIgnoreCase);
            };

            return NavigatedNode?.ChildNodes
                .Where(x => condition(x))
                .Select(x => ConvertToPathNode(x))
                .ToReadOnlyCollection();
        }
        /// <summary>
        /// True when the paths differ in length or in any segment, compared case-insensitively.
        /// </summary>
        private static bool ShouldUpdateNavigatedNode(string[] oldPath, string[] newPath) {
            if (oldPath.Length != newPath.Length)
                return true;
            for (int i = 0; i < newPath.Length; i++) {
                if (!CompareString(oldPath[i], newPath[i]))
                    return true;
            }
            return false;
        }
        BreadcrumbPathNode ConvertToPathNode(BreadcrumbNode node) {
            return new BreadcrumbPathNode(node.Item, string.Join(PathSeparator, GetPath(node)), node.Image, node.Text);
        }
        BreadcrumbHistoryNode ConvertToHistoryNode(BreadcrumbNode node) {
            var path = ConvertToPathNode(node);
            return new BreadcrumbHistoryNode(path.Item, path.Path, path.Image, path.Text);
        }


        public BreadcrumbNode FindItem(object item) {
            if (item == null)
                return null;
            // DataProvider.FindPath gives the item's ancestor chain, top first, from which GetNode
            // builds a linked chain of new nodes; a null item or null chain gives null.
            return GetNode(DataProvider.FindPath(item));
        }
        public BreadcrumbNode FindItems(IEnumerable<object> items) {
            return GetNode(items);
        }
        public BreadcrumbNode FindPath(string path) {
            var splintedPath = SplitPath(path, PathSeparator, true);
            return QueryPath(splintedPath) ?? FindNode(splintedPath);
        }

        BreadcrumbNode QueryPath(IEnumerable<string> path) {
            return DataAdapter.QueryPath(path).With(x => FindItems(x));
        }
        /// <summary>
        /// Walks down from RootNode matching each segment against child node text
        /// case-insensitively; the first match at each level is taken, and a miss or an empty path
        /// gives null.
        /// </summary>
        BreadcrumbNode FindNode(IEnumerable<string> path) {
            if (path == null || !path.Any())
                return null;
            BreadcrumbNode currentNode = RootNode;
            foreach (var node in path) {
                var nodes = currentNode.ChildNodes.Where(n => CompareString(n.Text, node)).ToArray();
                if (!nodes.Any())
                    return null;
                currentNode = nodes[0];
            }
            return currentNode;
        }
        /// <summary>
        /// Each item becomes a child of the node made from the previous item, so the last node is
        /// the deepest and is the one returned; an empty sequence gives null.
        /// </summary>
        BreadcrumbNode GetNode(IEnumerable<object> hierarchy) {
            if (hierarchy == null) return null;
            BreadcrumbNode result = null;
            foreach (var item in hierarchy) {
                result = CreateNode(result, item);
            }
            return result;
        }
        public BreadcrumbNode CreateNode(BreadcrumbNode parentNode, object item) {
            return new BreadcrumbNode(parentNode, item, this);
        }
        /// <summary>
        /// Maps a changed item property to the node update it affects, comparing names
        /// case-insensitively; a change to the child, parent or key member reshapes the hierarchy
        /// and triggers a full refresh.
        /// </summary>
        internal void NotifyItemPropertyChanged(BreadcrumbNode node, string propertyName) {
            if (CompareString(propertyName, DataAdapter.DisplayMember))
                node.UpdateProperty(UpdateNodeProperty.Text);
            else if (CompareString(propertyName, DataAdapter.ImageMember))
                node.UpdateProperty(UpdateNodeProperty.Image);
            else if (CompareString(propertyName, DataAdapter.HasChildMember))
                node.UpdateProperty(UpdateNodeProperty.HasChildren);
            else if (CompareString(propertyName, DataAdapter.ChildMember) || CompareString(propertyName, DataAdapter.ParentMember) || CompareString(propertyName, DataAdapter.KeyMember))
                RefreshData();
        }
        private void AddSelectedNodeToHistory(BreadcrumbHistoryChangingReason reason) {
            var node = ConvertToHistoryNode(SelectedNode);
            // The event is raised only when history is enabled and the selection is not empty; a
            // cancelled event adds nothing.
            if (AllowFillHistory && !IsEmptySelection && ShouldChangingHistory(node, reason))
                HistoryNodes.Add(node);
        }
        private void TryClearHistory() {
            if (HistoryNodes.Any() && ShouldChangingHistory(null, BreadcrumbHistoryChangingReason.Clear))
                ClearHistory();
        }
        public void ClearHistory() {
            HistoryNodes.Clear();
        }
        private void UpdateHistory(string oldSeparator) {
            HistoryNodes.UpdatePaths(oldSeparator, PathSeparator);
        }
        private bool ShouldChangingHistory(BreadcrumbHistoryNode node, BreadcrumbHistoryChangingReason reason) {
            HistoryChangingEventArgs e = new HistoryChangingEventArgs(this, node, reason);
            HistoryChanging?.Invoke(this, e);
            return !e.Cancel;
        }
        BreadcrumbRootNode GetRootNode() {
            return new BreadcrumbRootNode(this);
        }
        BreadcrumbNode GetEmptySelectionNode() {
            return RootNode;
        }
        static string[] SplitPath(string path, string separator, bool ignoreLastSeparator) {
            if (path == null)
                return EmptyArray<string>.Instance;
            // With ignoreLastSeparator one trailing separator is removed before splitting;
            // StringSplitOptions.None keeps empty segments, so "A//B" yields [A, "", B].
            if (ignoreLastSeparator && path.EndsWith(separator))
                path = path.Substring(0, path.Length - separator.Length);
            return path.Split(separator.YieldIfNotNullToArray(), StringSplitOptions.None);
        }
        public static IEnumerable<BreadcrumbNode> GetNodesPath(BreadcrumbNode node) {
            if (node == null) return null;
            // Follows ParentNode links until null and reverses, giving the chain from the top
            // ancestor down to node.
            return node.Unfold(x => x.ParentNode, x => x == null).Reverse();
        }
        public static string GetPath(BreadcrumbNode node, string separator) {
            return string.Join(separator, GetPath(node));
        }
        static IEnumerable<string> GetPath(BreadcrumbNode node) {
            return GetNodesPath(node)?.Select(x => x.Text);
        }
        internal static bool CompareString(string a, string b) {
            return string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// Returns a list that raises ListChanged: an IList is used as is, any other enumerable is
        /// wrapped first, and a list that is not already an IBindingList is adapted.
        /// </summary>
        internal static IBindingList ExtractListSource(IEnumerable source) {
            if (source == null)
                return null;
            IList sourceList = source as IList;
            if (sourceList == null)
                sourceList = new EnumerableObservableWrapper<object>(source);
            if (sourceList is IBindingList)
                return (IBindingList)sourceList;
            return BindingListAdapterBase.CreateFromList(sourceList, ItemPropertyNotificationMode.Undefined);
        }
        internal static bool IsEmptyCollection(IEnumerable<object> collection) {
            return collection == null || !collection.Any();
        }
    }
}
